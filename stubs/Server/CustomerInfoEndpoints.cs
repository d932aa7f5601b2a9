// Stand-in for the customer-info API: the signed-in user's sites and accounts, and the changes the app sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenraZo.Customer.Info.Nswag.Client.V4;

namespace TalveTro.StandIn.Server
{
    public static class CustomerInfoEndpoints
    {
        private const string UserKey = "user";

        public static void Map(WebApplication app, ServerState state)
        {
            var api = app.MapGroup("/customer-info");
            api.AddEndpointFilter(async (context, next) =>
            {
                var http = context.HttpContext;
                if (!state.Data.CustomerInfoVersions.Contains(http.Request.Headers["Api-Version"].ToString()))
                    return Results.BadRequest("unsupported version");
                var user = state.UserBySub(state.Tokens.UserOfAccessToken(SignInEndpoints.BearerToken(http.Request)));
                if (user == null) return ServerState.Json(new { error = "invalid_token" }, 401);
                http.Items[UserKey] = user;
                return await next(context);
            });

            api.MapGet("/sites", (HttpContext http) => Answer(state, http, false, (user, _) =>
                user.SitesError is int status ? ServerState.Json(new { error = "sites are not available" }, status) : user.Sites));

            api.MapGet("/alerts", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                user.Alerts.Where(a => a.Accounts != null && a.Accounts.Any(accounts.Contains)).ToList()));

            api.MapGet("/payment-setup", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                accounts.Select(user.FindAccount).Where(a => a.PaymentSetup != null)
                    .Select(a => Stamp(user, a, a.PaymentSetup, (x, no, type) => { x.AccountNo = no; x.ServiceType = type; })).ToList()));

            api.MapGet("/direct-debit-review/eligibility", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                ReviewEligibility(user.FindAccount(accounts[0]))));

            api.MapGet("/direct-debit-review", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                (object)user.FindAccount(accounts[0]).DirectDebitReview ?? Results.NotFound("no direct debit review for this account")));

            api.MapGet("/meter-details", (HttpContext http) => Answer(state, http, true, (user, accounts) => MeterDetails(user, accounts, http.Request.Query)));

            api.MapGet("/meter-metadata", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                accounts.Select(user.FindAccount).SelectMany(a => a.Meters
                    .Select(m => Stamp(user, a, m, (x, no, type) => { x.AccountNo = no; x.ServiceType = type; }))).ToList()));

            api.MapGet("/login-details", (HttpContext http) => Answer(state, http, false, (user, _) =>
                new LoginDetails { EmailAddress = user.Email, Password = "********" }));

            api.MapGet("/migration-status", (HttpContext http) => Answer(state, http, false, (user, _) =>
                user.Sites.SelectMany(s => s.Accounts).Select(s => user.FindAccount(s.AccountNo)).Select(a => new AccountMigrationStatus
                {
                    AccountNo = a.AccountNo,
                    Status = a.MigrationStatus ?? "no-status",
                    ActivationStatus = a.ActivationStatus
                }).ToList()));

            api.MapGet("/payment-history", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
            {
                if (!Enum.TryParse<HistoryToShow2>(http.Request.Query["historyToShow"], out var months))
                    return Results.BadRequest("historyToShow is not known");
                var since = DateTimeOffset.UtcNow.AddMonths(-(int)months);
                return accounts.Select(user.FindAccount).SelectMany(a => a.Payments
                        .Where(p => p.PaymentDate >= since)
                        .Select(p => Stamp(user, a, p, (x, no, type) => { x.AccountNo = no; x.ServiceType = type; })))
                    .OrderByDescending(p => p.PaymentDate).ToList();
            }));

            api.MapGet("/bills", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                accounts.Select(user.FindAccount).SelectMany(a => a.Bills.Select(b => Stamp(user, a, b, (x, no, _) => x.AccountNo = no)))
                    .OrderByDescending(b => b.BillDate).ToList()));

            api.MapGet("/bills/{accountId}/{billId}", (HttpContext http, string accountId, string billId) =>
            {
                var user = (UserData)http.Items[UserKey];
                lock (state.Sync)
                {
                    if (user.FindSiteAccount(accountId) == null) return ServerState.Json(new { error = "not your account" }, 403);
                    var account = user.FindAccount(accountId);
                    return account.Bills.Any(b => b.DocumentId == billId) && account.Documents.TryGetValue(billId, out var pdf)
                        ? Results.File(Convert.FromBase64String(pdf), "application/pdf", billId + ".pdf")
                        : Results.NotFound();
                }
            });

            api.MapGet("/tariff-details", (HttpContext http) => Answer(state, http, true, (user, accounts) =>
                user.TariffsError is int status ? (object)ServerState.Json(new { error = "tariffs are not available" }, status)
                : accounts.Select(user.FindAccount).Where(a => a.Tariff != null)
                    .Select(a => Stamp(user, a, a.Tariff, (x, no, type) => { x.AccountNo = no; x.ServiceType = type; })).ToList()));

            api.MapPost("/meter-readings", async (HttpContext http) =>
            {
                var submission = await ReadBody<MeterReadingSubmission>(http.Request);
                return Answer(state, http, false, (user, _) => ProfileChanges.SubmitReadings(user, submission));
            });

            api.MapPost("/password/validate", async (HttpContext http) =>
            {
                var body = await ReadBody<JObject>(http.Request);
                return Answer(state, http, false, (user, _) => ProfileChanges.ValidatePassword(user, body?.Value<string>("password")));
            });

            api.MapPost("/password", async (HttpContext http) =>
            {
                var body = await ReadBody<JObject>(http.Request);
                return Answer(state, http, false, (user, _) => ProfileChanges.UpdatePassword(user, body?.Value<string>("password")));
            });

            api.MapPost("/email-address", async (HttpContext http) =>
            {
                var request = await ReadBody<UserRequest>(http.Request);
                return Answer(state, http, false, (user, _) => ProfileChanges.UpdateEmail(state.Data, user, request));
            });
        }

        // Runs a handler under the data lock for the signed-in user and, when asked, the accountIds
        // of the query, which must all be the user's own.
        private static IResult Answer(ServerState state, HttpContext http, bool needsAccounts, Func<UserData, List<string>, object> handler)
        {
            var user = (UserData)http.Items[UserKey];
            var accounts = http.Request.Query["accountIds"].SelectMany(v => v.Split(',')).Where(v => v.Length > 0).Distinct().ToList();
            lock (state.Sync)
            {
                if (needsAccounts && accounts.Count == 0) return Results.BadRequest("accountIds is required");
                var foreign = accounts.FirstOrDefault(a => user.FindSiteAccount(a) == null);
                if (foreign != null) return ServerState.Json(new { error = $"account {foreign} is not one of the user's" }, 403);
                var result = handler(user, accounts);
                return result as IResult ?? ServerState.Json(result);
            }
        }

        private static T Stamp<T>(UserData user, AccountData account, T item, Action<T, string, ServiceType?> set)
        {
            set(item, account.AccountNo, user.FindSiteAccount(account.AccountNo)?.ServiceType);
            return item;
        }

        private static async Task<T> ReadBody<T>(HttpRequest request) where T : class
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return JsonConvert.DeserializeObject<T>(text, StandInData.Json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string ReviewEligibility(AccountData account)
        {
            if (account.PaymentSetup?.PaymentMethod != "DirectDebitBudget") return "NotOnDirectDebitBudget";
            if (account.Meters.Sum(m => m.Registers?.Count ?? 0) > 2) return "MoreThanTwoRegisters";
            return account.BillingException ? "BillingExceptionValidateRule" : "IsEligible";
        }

        // Without a granularity: the reading history between the dates. With one: the usage per
        // period, summed from the smart meter's half-hours. Comparison reaches a year further back.
        private static object MeterDetails(UserData user, List<string> accounts, IQueryCollection query)
        {
            if (!TryDate(query["dateFrom"], out var from) || !TryDate(query["dateTo"], out var to))
                return Results.BadRequest("dateFrom and dateTo must be yyyy-MM-ddTHH:mm:ss");
            if (query["comparison"] == "true") from = from.AddYears(-1);
            Granularity? granularity = null;
            if (!string.IsNullOrEmpty(query["granularity"]))
            {
                if (!Enum.TryParse<Granularity>(query["granularity"], out var g)) return Results.BadRequest("granularity is not known");
                granularity = g;
            }

            if (granularity != null && accounts.Any(a => user.FindAccount(a)?.Usage?.Unavailable == true))
                return ServerState.Json(new { error = "smart usage is unavailable" }, 503);
            string meter = query["meterSerialNumber"];
            return accounts.Select(user.FindAccount).Select(a =>
            {
                var site = user.FindSiteAccount(a.AccountNo);
                return new AccountMeters
                {
                    AccountNo = a.AccountNo,
                    ServiceType = site.ServiceType,
                    ReadingFrequency = site.ReadingFrequency,
                    Readings = granularity != null ? null : a.Readings
                        .Where(r => r.ReadingDate >= from && r.ReadingDate <= to && (meter == null || r.MeterSerialNumber == meter))
                        .OrderByDescending(r => r.ReadingDate).ToList(),
                    Usage = granularity == null ? null
                        : a.Usage == null ? new List<EnergyUsage>() : Usage(a.Usage, granularity.Value, from, to)
                };
            }).ToList();
        }

        private static List<EnergyUsage> Usage(UsageProfile profile, Granularity granularity, DateTime from, DateTime to)
        {
            var start = Max(from, profile.StartDate.UtcDateTime.Date);
            var end = Min(Min(to, DateTime.UtcNow.Date), profile.EndDate?.UtcDateTime.Date ?? DateTime.MaxValue);
            var periods = new SortedDictionary<DateTime, EnergyUsage>();
            for (var slot = start.Date.AddMinutes(start.Minute / 30 * 30 + start.Hour * 60); slot < end; slot = slot.AddMinutes(30))
            {
                var key = granularity == Granularity.HalfHourly ? slot
                    : granularity == Granularity.Day ? slot.Date
                    : new DateTime(slot.Year, slot.Month, 1);
                if (!periods.TryGetValue(key, out var period))
                    periods[key] = period = new EnergyUsage { ReadingDate = new DateTimeOffset(key, TimeSpan.Zero), UnitRate = profile.UnitRate };
                var kwh = profile.HalfHourKwh(slot);
                period.Consumption += kwh;
                period.Cost += (kwh * profile.UnitRate + profile.StandingCharge / 48) / 100;
            }

            foreach (var period in periods.Values)
            {
                period.Consumption = Math.Round(period.Consumption, 3);
                period.Cost = Math.Round(period.Cost, 2);
            }

            return periods.Values.ToList();
        }

        private static bool TryDate(string text, out DateTime date) =>
            DateTime.TryParseExact(text, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);

        private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;
        private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    }
}
