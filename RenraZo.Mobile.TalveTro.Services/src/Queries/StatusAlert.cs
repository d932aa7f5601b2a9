/*
 * A Newtonsoft.Json model for one service status alert, read from camelCase keys. Its equality
 * compares the type and both dates, so two alerts match only when all three agree.
 */
using System;
using Newtonsoft.Json;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class StatusAlert : IEquatable<StatusAlert>
    {
        [JsonProperty("alertType")]
        public string AlertType { get; set; }

        [JsonProperty("alertStartDate")]
        public DateTime? AlertStartDate { get; set; }

        [JsonProperty("alertEndDate")]
        public DateTime? AlertEndDate { get; set; }

        /// <summary>
        /// Strings compare by value, and the nullable dates match when both are null or both hold
        /// the same DateTime.
        /// </summary>
        public bool Equals(StatusAlert statusAlert)
        {
            var isSame = (statusAlert.AlertType == AlertType
            && statusAlert.AlertStartDate == AlertStartDate
            && statusAlert.AlertEndDate == AlertEndDate);

            return isSame;
        }
    }
}
