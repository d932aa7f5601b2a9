// Stand-in for the data types of the generated customer-info REST client (written from the app's use of them).
using System;
using System.Collections.Generic;

namespace RenraZo.Customer.Info.Nswag.Client.V4
{
    // The app's files name the same fuel several ways; the aliases share the value of the first name.
    public enum ServiceType
    {
        Unknown = 0,
        Gas = 1,
        Electricity = 2,
        Both = 3,
        All = 4,
        GAS = Gas,
        ELEC = Electricity,
        Power = Electricity
    }

    public enum AlertType { MeterReminder, Billing, Payment, BalanceReminder, StatementsAlert, DirectDebitAmount, Tariff }

    public enum AlertIcon { Information, Warning }

    public enum PaymentMethod { DdManual, DdDirect, Card }

    public enum AccountStatus { Active, MoveOficialDate, Inactive }

    public enum SmartStatus { Smart, Projected, FullSmart, SmartEligible }

    public enum AccountMaximumReadingFrequency { Monthly, Variable, Hh }

    public enum Granularity { Month, Day, HalfHourly }

    public enum HistoryToShow2 { Twelve = 12 }

    public enum BalanceType { Credit, Debit }

    public class Site
    {
        public string SiteId { get; set; }
        public string FullAddress { get; set; }
        public string DisplayAddress { get; set; }
        public string DisplayPostcode { get; set; }
        public ICollection<SiteAccount> Accounts { get; set; }
    }

    public class SiteAccount
    {
        public string AccountNo { get; set; }
        public ServiceType? ServiceType { get; set; }
        public AccountStatus? AccountStatus { get; set; }
        public SmartStatus? SmartStatus { get; set; }
        public bool? SmartEligible { get; set; }
        public AccountMaximumReadingFrequency? ReadingFrequency { get; set; }
        public Balance Balance { get; set; }
    }

    public class Balance
    {
        public string AccountNo { get; set; }
        public ServiceType? ServiceType { get; set; }
        public double? BalanceAmount { get; set; }
        public BalanceType? BalanceType { get; set; }
        public DateTimeOffset? BalanceDate { get; set; }
    }

    public class Alert
    {
        public AlertType? AlertType { get; set; }
        public string Message { get; set; }
        public bool? CallToActionEnabled { get; set; }
        public ICollection<string> Accounts { get; set; }
        public AlertIcon? AlertIcon { get; set; }
    }

    public class AccountMigrationStatus
    {
        public string AccountNo { get; set; }
        public string Status { get; set; }
        public bool? ActivationStatus { get; set; }
    }

    public class PaymentMethodAccountSetup
    {
        public string AccountNo { get; set; }
        public ServiceType? ServiceType { get; set; }
        public string PaymentMethod { get; set; }
        public double? DirectDebitAmount { get; set; }
        public int? PaymentDay { get; set; }
    }

    public class ReviewAmountView
    {
        public string Header { get; set; }
        public string SubHeaderFuelType { get; set; }
        public string FirstParagraph { get; set; }
        public string SubHeaderDdAmount { get; set; }
        public string SecondParagraph { get; set; }
        public string SubHeaderRecommendedPayment { get; set; }
        public bool? CanAmendAmount { get; set; }
        public ReviewAmountBreakDown ReviewAmountBreakDown { get; set; }
    }

    public class ReviewAmountBreakDown
    {
        public string PredictedUsage { get; set; }
        public string PredictedUsageValue { get; set; }
        public string OwedAmount { get; set; }
        public string OwedAmountValue { get; set; }
        public string RemainingPayments { get; set; }
        public string RemainingPaymentsValue { get; set; }
        public bool? ShowOldAmount { get; set; }
        public string OldAmount { get; set; }
        public string OldAmountValue { get; set; }
        public string DirectDebitPayment { get; set; }
        public string BreakdownAmount { get; set; }
    }

    public class AccountMeters
    {
        public string AccountNo { get; set; }
        public ServiceType? ServiceType { get; set; }
        public AccountMaximumReadingFrequency? ReadingFrequency { get; set; }
        public ICollection<MeterReadingHistory> Readings { get; set; }
        public ICollection<EnergyUsage> Usage { get; set; }
    }

    public class MeterReadingHistory
    {
        public string MeterSerialNumber { get; set; }
        public string RegisterId { get; set; }
        public string Description { get; set; }
        public DateTimeOffset ReadingDate { get; set; }
        public double Reading { get; set; }
        public bool IsEstimated { get; set; }
    }

    // One period of consumption: kWh used, its cost in pounds and the unit rate in pence per kWh.
    public class EnergyUsage
    {
        public DateTimeOffset ReadingDate { get; set; }
        public double Consumption { get; set; }
        public double Cost { get; set; }
        public double UnitRate { get; set; }
    }

    public class MeterMetaData
    {
        public string AccountNo { get; set; }
        public ServiceType? ServiceType { get; set; }
        public string MeterSerialNumber { get; set; }
        public ICollection<MeterRegister> Registers { get; set; }
    }

    public class MeterRegister
    {
        public string RegisterId { get; set; }
        public string Description { get; set; }
        public int NumberOfDigits { get; set; }
    }

    public class PaymentHistory
    {
        public string AccountNo { get; set; }
        public double? PaymentAmount { get; set; }
        public DateTimeOffset? PaymentDate { get; set; }
        public string PaymentMedium { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public ServiceType? ServiceType { get; set; }
    }

    public class Bill
    {
        public string AccountNo { get; set; }
        public DateTimeOffset BillDate { get; set; }
        public string DocumentId { get; set; }
        public bool IsAnnualSummary { get; set; }
    }

    public class TaiffDetailSetup
    {
        public string AccountNo { get; set; }
        public string TariffName { get; set; }
        public string TariffEndDate { get; set; }
        public string PaymentMethod { get; set; }
        public string BillingMethod { get; set; }
        public bool? CanRenewTariff { get; set; }
        public ServiceType? ServiceType { get; set; }
    }

    public class LoginDetails
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }
    }

    public class UserRequest
    {
        public string OldEmailValue { get; set; }
        public string NewEmailValue { get; set; }
        public string CurrentPassword { get; set; }
    }

    public class MeterReadingSubmission
    {
        public string MeterNumber { get; set; }
        public string AccountNo { get; set; }
        public string SiteId { get; set; }
        public DateTimeOffset? ReadingSubmissionDate { get; set; }
        public bool? Estimated { get; set; }
        public ICollection<RegisterReading> MeterReadings { get; set; }
        public int? SubmissionAttempts { get; set; }
    }

    public class RegisterReading
    {
        public string Reading { get; set; }
        public string Description { get; set; }
    }

    public class MeterReadingResponse
    {
        public string Message { get; set; }
        public int SubmissionAttempts { get; set; }
        public MeterReadingResult MeterReadingResult { get; set; }
    }

    public class MeterReadingResult
    {
        public ICollection<RegisterValidationFailure> RegisterValidationErrors { get; set; }
        public bool ValidationError { get; set; }
        public string ErrorContext { get; set; }
    }

    public class RegisterValidationFailure
    {
        public string Description { get; set; }
        public string ErrorMessage { get; set; }
    }
}
