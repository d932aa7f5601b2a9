/*
 * Newtonsoft.Json shapes for a content entry. AppContentDto wraps a single Entry. The Entry holds
 * publishing metadata and two screen sections, one for an unsupported API and one for a static
 * meter read. Each section has a header, body text and a Cta with a primary action and a link
 * action.
 */
using System;
using Newtonsoft.Json;

namespace RenraZo.Mobile.TalveTro.Services.Queries.UnsupportedApi

{
    public class AppContentDto
    {
        [JsonProperty("entry")]
        public Entry Entry { get; set; }
    }

    public class Entry
    {
        /// <summary>
        /// This maps the "_version" field as a 64-bit number.
        /// </summary>
        [JsonProperty("_version")]
        public long Version { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        /// <summary>
        /// Acl declares no properties, so the default Newtonsoft settings drop every member of the
        /// ACL object.
        /// </summary>
        [JsonProperty("ACL")]
        public Acl Acl { get; set; }

        /// <summary>
        /// DateTimeOffset cannot be null. A missing field leaves the default value, and a JSON null
        /// fails deserialization.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("screen_unsupported_api")]
        public UnsupportedApiScreen UnsupportedApi { get; set; }
        
        [JsonProperty("static_meter_read_screen")]
        public StaticMeterReadScreen StaticMeterRead { get; set; }
        
        /// <summary>
        /// When elements are typed as object, Newtonsoft returns them as JToken instances, not as
        /// typed values.
        /// </summary>
        [JsonProperty("tags")]
        public object[] Tags { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("updated_at")]
        public DateTimeOffset UpdatedAt { get; set; }

        [JsonProperty("updated_by")]
        public string UpdatedBy { get; set; }

        [JsonProperty("publish_details")]
        public PublishDetails PublishDetails { get; set; }
    }

    public class Acl
    {
    }
    
    public class UnsupportedApiScreen
    {
        [JsonProperty("screen_header")]
        public string ScreenHeader { get; set; }

        [JsonProperty("_metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty("screen_text")]
        public string ScreenText { get; set; }

        [JsonProperty("cta")]
        public Cta Cta { get; set; }
    }

    public class StaticMeterReadScreen
    {
        [JsonProperty("screen_header")]
        public string ScreenHeader { get; set; }

        [JsonProperty("_metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty("screen_text")]
        public string ScreenText { get; set; }

        [JsonProperty("cta")]
        public Cta Cta { get; set; }
        
        /// <summary>
        /// With Ignore, a null value is left out when serializing and a JSON null is skipped when
        /// reading, so the property stays null.
        /// </summary>
        [JsonProperty("check_service_button_text" ,NullValueHandling =  NullValueHandling.Ignore)]
        public string CheckServiceButtonText { get; set; }
    }

    public class Cta
    {
        [JsonProperty("primary_cta_text")]
        public string PrimaryCtaText { get; set; }

        /// <summary>
        /// Destinations stay as raw strings and are not parsed here.
        /// </summary>
        [JsonProperty("primary_cta_destination")]
        public string PrimaryCtaDestination { get; set; }

        [JsonProperty("link_cta_text")]
        public string LinkCtaText { get; set; }

        [JsonProperty("link_cta_destination")]
        public string LinkCtaDestination { get; set; }
    }

    public class Metadata
    {
        [JsonProperty("uid")]
        public string Uid { get; set; }
    }

    public class PublishDetails
    {
        [JsonProperty("environment")]
        public string Environment { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("time")]
        public DateTimeOffset Time { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }
    }
}
