/*
 * Challenge that one user sets for a partner, stored in the partner-challenges Firestore
 * collection under snake_case field names. Besides the text and point value, it tracks completion
 * in three flags: the partner marking it complete, completion being accepted, and the challenge
 * being complete. Text and PartnerMarkedComplete notify bound views of changes, while the other
 * flags, the time-limit fields and the dates are plain.
 */
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;

namespace ZenroTix.Models
{
    public class PartnerChallenge : BaseModel
    {
        public static string CollectionPath = "partner-challenges";

        [Id]
        public string Id { get; set; }

        [MapTo("created_user_id")]
        public string CreatedUserId { get; set; }

        [MapTo("for_partner_user_id")]
        public string ForPartnerUserId { get; set; }

        string _text;
        [MapTo("text")]
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value, () => Text);
        }

        bool _partnerMarkedComplete;
        [MapTo("is_partner_completed")]
        public bool PartnerMarkedComplete
        {
            get=> _partnerMarkedComplete;
            set => SetProperty(ref _partnerMarkedComplete, value, () => PartnerMarkedComplete);
        }

        [MapTo("completion_accepted")]
        public bool CompletionAccepted { get; set; }

        [MapTo("challenge_complete")]
        public bool ChallengeCompleted { get; set; }

        [MapTo("point_value")]
        public int PointValue { get; set; }
        
        [MapTo("has_time_limit")]
        public bool HasTimeLimit { get; set; }

        [MapTo("time_limit")]
        public int TimeLimit { get; set; }

        /// <summary>
        /// Both dates use the Firestore Timestamp type, so callers convert them, for example with
        /// ToDateTime, before using them as DateTime.
        /// </summary>
        [MapTo("date_added")]
        public Timestamp DateAdded { get; set; }

        [MapTo("due_date")]
        public Timestamp DueDate { get; set; }
    }
}
