/*
 * Declares the async operations behind confessions. They cover loading a numbered series or the
 * free list, and listing answered confessions for the current user with a selected partner, then
 * loading more of them. They also cover saving an answer, reading user metadata and a partner's
 * answer by order, unlocking, and paging community answers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IConfessionService
    {
        Task<ConfessionSeries> GetConfessionSeries(int series);
        Task<List<Confession>> GetFreeConfessionSeries();
        Task<List<ConfessionAnswer>> GetAnsweredConfessionList(string currentUserId, Partner selectedPartner);
        /// <summary>
        /// Takes the same arguments as GetAnsweredConfessionList and no cursor, so where the next
        /// batch starts is not passed in by the caller.
        /// </summary>
        Task<List<ConfessionAnswer>> GetMoreAnsweredConfessionList(string currentUserId, Partner selectedPartner);
        Task<ConfessionAnswer> SaveAnswer(ConfessionAnswer confessionAnswer, bool saveCommunityAnswer);
        Task<ConfessionUserMetadataCombined> GetConfessionUserMetadata(string userId, Partner selectedPartner);
        Task<ConfessionAnswer> GetPartnerAnswer(string partnerUserId, Partner selectedPartner, int order);
        Task<List<Confession>> UnlockConfessions(string currentUserId, int numOfUnlockedConfessions, int totalNumOfAchievements);

        /// <summary>
        /// The first page without lastAnsweredDate, else the page after it.
        /// </summary>
        Task<List<CommunityConfessionAnswer>> GetCommunityConfessionAnswers(int confessionOrder, DateTimeOffset? lastAnsweredDate = null);
    }
}
