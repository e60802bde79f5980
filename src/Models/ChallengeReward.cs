/*
 * Reward record in the challenge-rewards Firestore collection. It links the user who created it to
 * the partner it is for, together with its point cost. IsRedeemed notifies bound views when it
 * changes. HasEnoughPoints is marked Ignored, so it lives only in memory and is never written to
 * Firestore.
 */
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Attributes;
using Newtonsoft.Json;

namespace ZenroTix.Models
{
    public class ChallengeReward : BaseModel
    {
        public static string CollectionPath = "challenge-rewards";

        [Id]
        public string Id { get; set; }

        [MapTo("text")]
        public string Text { get; set; }

        [MapTo("point_cost")]
        public int PointCost { get; set; }

        [MapTo("created_user_id")]
        public string CreatedUserId { get; set; }

        [MapTo("for_partner_user_id")]
        public string ForPartnerUserId { get; set; }

        bool _isRedeemed;
        [MapTo("is_redeemed")]
        public bool IsRedeemed
        {
            get => _isRedeemed;
            set => SetProperty(ref _isRedeemed, value, () => IsRedeemed);
        }

        [MapTo("date_added")]
        public Timestamp DateAdded { get; set; }

        [Ignored]
        public bool HasEnoughPoints { get; set; }

    }
}
