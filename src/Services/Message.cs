/*
 * Describes an FCM downstream message body as Json.NET-annotated properties, each bound to its
 * snake_case key by JsonProperty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZenroTix.Services
{
    public class Message
    {
        /// <summary>
        /// To, RegistrationIds and Condition are separate ways to address the message. Nothing in
        /// this class checks how many of them are set.
        /// </summary>
        [JsonProperty(PropertyName = "to")]
        public string To { get; set; }

        [JsonProperty(PropertyName = "registration_ids")]
        public ICollection<string> RegistrationIds { get; set; }

        [JsonProperty(PropertyName = "condition")]
        public string Condition { get; set; }

        [JsonProperty(PropertyName = "collapse_key")]
        public string CollapseKey { get; set; }

        /// <summary>
        /// Written as the member's EnumMember value, "normal" or "high". Null leaves the key out
        /// entirely.
        /// </summary>
        [JsonProperty(PropertyName = "priority")]
        [JsonConverter(typeof(StringEnumConverter))]
        public MessagePriority? Priority { get; set; }

        /// <summary>
        /// The nullable flags and TimeToLive let a caller leave a setting unset. JsonNetSerializer
        /// drops null members, so unset ones do not appear in its output.
        /// </summary>
        [JsonProperty(PropertyName = "content_available")]
        public bool? ContentAvailable { get; set; }

        [JsonProperty(PropertyName = "delay_while_idle")]
        public bool? DelayWhileIdle { get; set; }

        [JsonProperty(PropertyName = "time_to_live")]
        public long? TimeToLive { get; set; }

        [JsonProperty(PropertyName = "restricted_package_name")]
        public string RestrictedPackageName { get; set; }

        [JsonProperty(PropertyName = "dry_run")]
        public bool? DryRun { get; set; }

        /// <summary>
        /// Data values are strings only, so other value types must be turned into strings before
        /// they are added.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public IDictionary<string, string> Data { get; set; }

        /// <summary>
        /// Declared as an interface, so Json.NET writes the properties of whatever object is
        /// assigned at run time.
        /// </summary>
        [JsonProperty(PropertyName = "notification")]
        public INotification Notification { get; set; }
    }
}
