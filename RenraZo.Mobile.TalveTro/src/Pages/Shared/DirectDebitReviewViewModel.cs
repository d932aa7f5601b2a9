/*
 * Plain settable properties hold the text and amounts for a direct debit review screen, with a
 * nested object for the amount breakdown. Neither class raises change notifications, so bound
 * views see only values present when the binding reads them.
 */
using RenraZo.Mobile.TalveTro.Extensions;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Shared
{
    public class DirectDebitReviewViewModel
    {
        public string Header { get; set; }

        public string SubHeaderFuelType { get; set; }

        public string FirstParagraph { get; set; }

        public FormattedString FirstParagraphWithFormatting
        {
            // Rebuilt from FirstParagraph on every read through the GetFormattedString extension,
            // passing 15. Nothing is cached, and setting FirstParagraph does not notify bindings
            // of this property.
            get { return FirstParagraph.GetFormattedString(15); }
        }

        public string SubHeaderDdAmount { get; set; }

        public string SecondParagraph { get; set; }

        public string SubHeaderRecommendedPayment { get; set; }

        /// <summary>
        /// Nullable, so it has an unset state besides true and false.
        /// </summary>
        public bool? CanAmendAmount { get; set; }

        public ReviewAmountBreakDownViewModel ReviewAmountBreakDown { get; set; }
    }

    public class ReviewAmountBreakDownViewModel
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
}
