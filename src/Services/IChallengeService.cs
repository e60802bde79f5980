/*
 * Contract for the challenges and rewards that partners send each other, read as Cloud Firestore
 * documents. Sent and received challenges each have a Get method and a LoadMore method, and
 * LastReceivedChallenge holds the cursor that received challenges continue from.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.CloudFirestore;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IChallengeService
    {
        /// <summary>
        /// The cursor of the received challenges loaded so far.
        /// </summary>
        IDocumentSnapshot LastReceivedChallenge { get; set; }

        Task<List<PartnerChallenge>> GetSentChallenges(string userId, string selectedPartnerUserId);
        Task<List<PartnerChallenge>> LoadMoreSentChallenges(string userId, string selectedPartnerUserId);
        Task<List<PartnerChallenge>> GetReceivedChallenges(string selectedPartnerUserId, string currentUserId);
        Task<List<PartnerChallenge>> LoadMoreReceivedChallenges(string selectedPartnerUserId, string currentUserId);
        Task<string> SaveSentChallenge(PartnerChallenge partnerChallenge, string currentUserId, Partner selectedPartner);
        /// <summary>
        /// Completing takes both the current user and the selected partner, not only the challenge.
        /// </summary>
        Task CompleteChallenge(string currentUserId, Partner selectedPartner, PartnerChallenge partnerChallenge);
        Task DeleteChallenge(string id);
        Task<List<string>> GetMatchChallengeListByCategory(string currentUserId, Partner selectedPartner, string categoryId);
        Task<List<string>> GetMatchesCategoryIdList(string partnerId, string objectId);
        Task<List<ChallengeReward>> GetSentRewards(string userId, string selectedPartnerUserId);
        /// <summary>
        /// Unlike SaveSentChallenge, this takes only the reward itself.
        /// </summary>
        Task<string> SaveSentReward(ChallengeReward reward);
        Task DeleteReward(string id);
        /// <summary>
        /// Redeeming takes the reward's text and point cost as well as its id.
        /// </summary>
        Task RedeemReward(string id, string rewardText, int pointCost, Partner selectedPartner, string currentUserId);
    }
}
