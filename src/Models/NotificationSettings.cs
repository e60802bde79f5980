using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class NotificationSettings
    {
        [MapTo("general")]
        public bool General {get;set;}
        [MapTo("questions")]
        public bool Questions {get;set;}
        [MapTo("articles")]
        public bool Articles { get;set; }
        [MapTo("winks")]
        public bool Winks { get;set; }
        /// <summary>
        /// Stored under "updates"; renaming the property leaves the stored key unchanged.
        /// </summary>
        [MapTo("updates")]
        public bool AppUpdates {get;set;}
    }
}
