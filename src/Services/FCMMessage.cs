using Newtonsoft.Json;

namespace ZenroTix.Services
{
    /// <summary>
    /// Result for one target token in a send response; the JSON names follow the FCM legacy HTTP
    /// format, so renaming a property breaks deserialization.
    /// </summary>
    public class MessageResult
    {
        [JsonProperty(PropertyName = "message_id")]
        public string MessageId { get; set; }
        [JsonProperty(PropertyName = "registration_id")]
        public string RegistrationId { get; set; }
        /// <summary>
        /// Set instead of MessageId when delivery to this token failed, so callers should check it
        /// before trusting MessageId.
        /// </summary>
        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
    }

    /// <summary>
    /// Notification payload shape; every field is a string and is sent under the snake_case name in
    /// its JsonProperty, so the attribute names, not the C# names, must match what FCM expects.
    /// </summary>
    public class Notification : INotification
    {
        /// <summary>
        /// Indicates notification title. This field is not visible on iOS phones and tablets.
        /// </summary>
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Indicates notification body text.
        /// </summary>
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        /// <summary>
        /// Android only. Indicates notification icon. Sets value to myicon for drawable resource myicon.
        /// If you don't send this key in the request, FCM displays the launcher icon specified in your app manifest.
        /// </summary>
        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Indicates a sound to play when the device receives a notification.
        /// Supports default, or the filename of a sound resource bundled in the app.
        /// Sound files must reside in /res/raw/.
        /// </summary>
        [JsonProperty(PropertyName = "sound")]
        public string Sound { get; set; }

        /// <summary>
        /// iOS only. Indicates the badge on client app home icon.
        /// </summary>
        [JsonProperty(PropertyName = "badge")]
        public string Badge { get; set; }

        /// <summary>
        /// Android only. Indicates whether each notification results in a new entry in the notification drawer on Android.
        /// If not set, each request creates a new notification. If set, and a notification with the same tag is already
        /// being shown, the new notification replaces the existing one in the notification drawer.
        /// </summary>
        [JsonProperty(PropertyName = "tag")]
        public string Tag { get; set; }

        /// <summary>
        /// Android only. Indicates color of the icon, expressed in #rrggbb format
        /// </summary>
        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        /// <summary>
        /// Indicates the action associated with a user click on the notification.
        /// If specified, an activity with a matching intent filter is launched when user clicks the notification.
        /// </summary>
        [JsonProperty(PropertyName = "click_action")]
        public string ClickAction { get; set; }

        /// <summary>
        /// iOS only. Indicates the key to the body string for localization.
        /// "body_loc_key": "LOCALIZATION_KEY_1" -> defined under "Localizable.strings" in both en.lproj and es.lproj directories.
        /// </summary>
        [JsonProperty(PropertyName = "body_loc_key")]
        public string BodyLocKey { get; set; }

        /// <summary>
        /// iOS only. Indicates the string value to replace format specifiers in body string for localization
        /// "body_loc_args": "[\"LOCALIZATION_VALUE_1\",\"LOCALIZATION_VALUE_2\"]" -> defined under "Localizable.strings" in both en.lproj and es.lproj directories.
        /// </summary>
        [JsonProperty(PropertyName = "body_loc_args")]
        public string BodyLocArgs { get; set; }

        /// <summary>
        /// iOS only. Indicates the key to the title string for localization
        /// "title_loc_key": "LOCALIZATION_KEY_2" -> defined under "Localizable.strings" in both en.lproj and es.lproj directories.
        /// </summary>
        [JsonProperty(PropertyName = "title_loc_key")]
        public string TitleLocKey { get; set; }

        /// <summary>
        /// iOS only. Indicates the string value to replace format specifiers in title string for localization
        /// "title_loc_args": "[\"LOCALIZATION_VALUE_3\",\"LOCALIZATION_VALUE_4\"]" -> defined under "Localizable.strings" in both en.lproj and es.lproj directories.
        /// </summary>
        [JsonProperty(PropertyName = "title_loc_args")]
        public string TitleLocArgs { get; set; }
    }

    /// <summary>
    /// Reply to a send addressed to a topic rather than to tokens; the id is numeric here, unlike
    /// the string id in MessageResult.
    /// </summary>
    public class TopicMessageResponse : IFCMResponse
    {
        /// <summary>
        /// Nullable because a failed topic send carries only Error and no id.
        /// </summary>
        [JsonProperty(PropertyName = "message_id")]
        public long? MessageId { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Error { get; set; }
    }
}
