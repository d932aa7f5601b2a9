/*
 * Gives the shape that Newtonsoft.Json maps the content service's migration entry onto: a root
 * holding one Entry, which carries the dashboard notice texts, an array of in-progress modal
 * screens, the post-migration splash page and the publishing details. JsonProperty attributes bind
 * the snake_case and underscore-prefixed JSON keys to PascalCase properties. Cta is shared by the
 * modal screens and the splash page.
 */
using System;
using Newtonsoft.Json;

namespace RenraZo.Mobile.TalveTro.Services.Queries
{
    public class MigrationContentDto
    {
        /// <summary>
        /// Everything the entry holds sits under this single key; when it is absent the whole
        /// content deserializes with a null Entry.
        /// </summary>
        [JsonProperty("entry")]
        public Entry Entry { get; set; }
    }

    public class Entry
    {
        /// <summary>
        /// Binds the underscore-prefixed key; a long allows version numbers beyond the int range.
        /// </summary>
        [JsonProperty("_version")]
        public long Version { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        /// <summary>
        /// Acl has no members, so whatever fields the ACL object holds are dropped on
        /// deserialization; only whether the key was an object or null survives.
        /// </summary>
        [JsonProperty("ACL")]
        public Acl Acl { get; set; }

        /// <summary>
        /// Non-nullable date, so a missing key leaves DateTimeOffset.MinValue rather than null.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("dashboard")]
        public Dashboard Dashboard { get; set; }

        /// <summary>
        /// The array keeps the order of the JSON array, and is null when the key is missing.
        /// </summary>
        [JsonProperty("migration_in_progress_modal_screens")]
        public MigrationInProgressModalScreen[]
            MigrationInProgressModalScreens { get; set; }

        [JsonProperty("post_migration_splash_page")]
        public PostMigrationSplashPage PostMigrationSplashPage { get; set; }

        /// <summary>
        /// Typed as object, so each element keeps its JSON form: a string comes back as a string,
        /// an object as a JObject.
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

    public class Dashboard
    {
        /// <summary>
        /// Both dashboard texts are plain strings; a missing key leaves null.
        /// </summary>
        [JsonProperty("migration_link_text")]
        public string MigrationLinkText { get; set; }
        [JsonProperty("migration_notification_text")]
        public string MigrationNotificationText { get; set; }
    }

    public class MigrationInProgressModalScreen
    {
        [JsonProperty("screen_header")]
        public string ScreenHeader { get; set; }

        /// <summary>
        /// Binds the underscore-prefixed key to a Metadata holding just the uid.
        /// </summary>
        [JsonProperty("_metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty("screen_text")]
        public string ScreenText { get; set; }

        [JsonProperty("cta")]
        public Cta Cta { get; set; }
    }

    /// <summary>
    /// Holds two call-to-action pairs, a primary one and a link one, each as display text plus a
    /// destination string.
    /// </summary>
    public class Cta
    {
        [JsonProperty("primary_cta_text")]
        public string PrimaryCtaText { get; set; }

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

    public class PostMigrationSplashPage
    {
        [JsonProperty("splash_title")]
        public string SplashTitle { get; set; }

        [JsonProperty("splash_text")]
        public string SplashText { get; set; }

        [JsonProperty("log_out_text")]
        public string LogOutText { get; set; }

        [JsonProperty("cta")]
        public Cta Cta { get; set; }
    }

    public class PublishDetails
    {
        [JsonProperty("environment")]
        public string Environment { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// Non-nullable like the entry dates, so a missing time leaves the minimum value.
        /// </summary>
        [JsonProperty("time")]
        public DateTimeOffset Time { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }
    }
}
