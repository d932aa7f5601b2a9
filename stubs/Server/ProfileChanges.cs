// Stand-in for the back end's checks on what the app sends: meter readings, email and password changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace TalveTro.StandIn.Server
{
    public static class ProfileChanges
    {
        private const int AllowedPasswordFailures = 3;

        // Each register's reading must be a number no lower than that register's last reading.
        public static object SubmitReadings(UserData user, MeterReadingSubmission submission)
        {
            var attempts = (submission?.SubmissionAttempts ?? 0) + 1;
            var account = submission?.AccountNo == null ? null : user.FindAccount(submission.AccountNo);
            var meter = account?.Meters.FirstOrDefault(m => m.MeterSerialNumber == submission.MeterNumber);
            if (meter == null)
                return Rejected(400, attempts, "We couldn't find that meter on your account.", "UnknownMeter", new List<RegisterValidationFailure>());

            var readings = submission.MeterReadings ?? new List<RegisterReading>();
            var accepted = new List<MeterReadingHistory>();
            var failures = new List<RegisterValidationFailure>();
            var date = submission.ReadingSubmissionDate ?? DateTimeOffset.UtcNow;
            foreach (var register in meter.Registers ?? new List<MeterRegister>())
            {
                var reading = readings.FirstOrDefault(r => r.Description == register.Description)?.Reading?.Trim();
                var last = account.Readings
                    .Where(r => r.MeterSerialNumber == meter.MeterSerialNumber && r.RegisterId == register.RegisterId)
                    .OrderByDescending(r => r.ReadingDate).FirstOrDefault();
                string error = null;
                if (string.IsNullOrEmpty(reading))
                    error = "Please enter a reading for this register.";
                else if (!double.TryParse(reading, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
                    error = "The reading must be a number.";
                else if (last != null && value < last.Reading)
                    error = $"The reading is lower than the last reading of {last.Reading.ToString(CultureInfo.InvariantCulture)}.";
                else
                    accepted.Add(new MeterReadingHistory
                    {
                        MeterSerialNumber = meter.MeterSerialNumber,
                        RegisterId = register.RegisterId,
                        Description = register.Description,
                        ReadingDate = date,
                        Reading = value,
                        IsEstimated = submission.Estimated ?? false
                    });

                if (error != null) failures.Add(new RegisterValidationFailure { Description = register.Description, ErrorMessage = error });
            }

            if (failures.Count > 0)
                return Rejected(422, attempts, "Please check the highlighted readings.", "RegisterValidation", failures);

            account.Readings.AddRange(accepted);
            user.Alerts.RemoveAll(a => a.AlertType == AlertType.MeterReminder && a.Accounts != null && a.Accounts.Contains(account.AccountNo));
            return new MeterReadingResponse
            {
                Message = "Thanks, we've got your meter reading.",
                SubmissionAttempts = 0,
                MeterReadingResult = new MeterReadingResult
                {
                    RegisterValidationErrors = new List<RegisterValidationFailure>(),
                    ValidationError = false,
                    ErrorContext = "None"
                }
            };
        }

        public static string UpdateEmail(StandInData data, UserData user, UserRequest request)
        {
            if (request == null) return "InvalidRequest";
            var check = CheckPassword(user, request.CurrentPassword);
            if (check != null) return check;
            if (!string.Equals(request.OldEmailValue?.Trim(), user.Email, StringComparison.OrdinalIgnoreCase)) return "EmailAddressDoesNotMatch";
            var email = request.NewEmailValue?.Trim();
            if (string.IsNullOrEmpty(email) || email.IndexOf('@') < 1 || email.Contains(' ')) return "InvalidEmailAddress";
            var owner = data.FindUserByEmail(email);
            if (owner != null && owner != user) return "ProfileExists";
            user.Email = email;
            return "EmailAddressUpdatedThankYou";
        }

        // Confirms the current password; a new password is taken within 15 minutes of this.
        public static string ValidatePassword(UserData user, string password)
        {
            var check = CheckPassword(user, password);
            if (check != null) return check;
            user.PasswordConfirmedUntil = DateTimeOffset.UtcNow.AddMinutes(15);
            return "PasswordValid";
        }

        // The rules the change-password page shows: 7-14 characters, no spaces, upper and lower case
        // letters, and a number or one of @ # -.
        public static string UpdatePassword(UserData user, string password)
        {
            if (user.FailedPasswordAttempts >= AllowedPasswordFailures) return "AccountLocked";
            if (user.PasswordConfirmedUntil < DateTimeOffset.UtcNow) return "CurrentPasswordNotConfirmed";
            if (password == null || password.Length < 7 || password.Length > 14 || password.Any(char.IsWhiteSpace)
                || !password.Any(char.IsUpper) || !password.Any(char.IsLower) || !password.Any(c => char.IsDigit(c) || "@#-".Contains(c)))
                return "PasswordRequirementsNotMet";
            if (password == user.Password) return "PasswordSameAsCurrent";
            user.Password = password;
            user.PasswordConfirmedUntil = DateTimeOffset.MinValue;
            return "PasswordUpdatedThankYou";
        }

        // Three wrong passwords in a row lock the profile for changes.
        private static string CheckPassword(UserData user, string password)
        {
            if (user.FailedPasswordAttempts >= AllowedPasswordFailures) return "AccountLocked";
            if (password == user.Password)
            {
                user.FailedPasswordAttempts = 0;
                return null;
            }

            user.FailedPasswordAttempts++;
            return user.FailedPasswordAttempts >= AllowedPasswordFailures ? "AccountLocked" : "InvalidLoginPassword";
        }

        private static object Rejected(int status, int attempts, string message, string context, List<RegisterValidationFailure> failures) =>
            ServerState.Json(new MeterReadingResponse
            {
                Message = message,
                SubmissionAttempts = attempts,
                MeterReadingResult = new MeterReadingResult { RegisterValidationErrors = failures, ValidationError = true, ErrorContext = context }
            }, status);
    }
}
