/*
 * A user document in the Firestore "users" collection. It holds profile fields, upgrade status,
 * connected user IDs, notification settings, achievement numbers, and play and confession counters
 * kept in a nested FirebaseUserMetadata.
 */
using System.Collections.Generic;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class FirebaseUser
    {
        /// <summary>
        /// Defaults are not upgraded, level 0 and an empty upgraded-by ID, with empty lists and
        /// zero counters. NotificationSettings is left null, so readers must handle its absence.
        /// </summary>
        public FirebaseUser() 
        {
            UpgradeStatus = new UpgradeStatus() {IsUpgraded = false,UpgradedByUserId = string.Empty, UpgradeLevel = 0};
            ConnectedToUserIdList = new List<string>();
            AchievementList = new List<int>();
            Metadata = new FirebaseUserMetadata() {RGPlayCount = 0, ConfessionCount = 0};
        }
        public static string CollectionPath = "users";
        [Id]
        public string ID {get;set;}
        [MapTo("email")]
        public string Email {get;set;}
        [MapTo("first_name")]
        public string FirstName {get;set;}
        [MapTo("gender")]
        public string Gender {get;set;}
        [MapTo("picture")]
        public string ProfilePicture {get;set;}
        [MapTo("upgrade_status")]
        public UpgradeStatus UpgradeStatus {get;set;}
        [MapTo("connected_users")]
        public List<string> ConnectedToUserIdList {get;set;}
        [MapTo("notification_settings")]
        public NotificationSettings NotificationSettings {get;set;}
        [MapTo("achievements")]
        public List<int> AchievementList {get;set;}
        [MapTo("metadata")]
        public FirebaseUserMetadata Metadata {get;set;}
    }

    /// <summary>
    /// Counters stored in the user document's "metadata" map.
    /// </summary>
    public class FirebaseUserMetadata
    {
        [MapTo("rg_play_count")]
        public int RGPlayCount {get;set;}
        [MapTo("confession_count")]
        public int ConfessionCount {get;set;}
    }
}
