/*
 * Declares async operations on questionnaire answers: saving answers and changing their intensity
 * and flags, deleting a questionnaire, updating the latest answers of the user and the selected
 * partner, and finding matches by category. The methods named Local read or clear a local answer
 * store, and most of them take a partner id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public interface IQuestionnaireService
    {
        Task SaveAnswerAsync(Answer answer);
        Task UpdateAnswerIntensityAsync(string answerId, int intensity);
        Task DeleteQuestionnaire(string currentUserId, Partner selectedPartner);
        Task UpdateCurrentUserLatestAnswersAsync(string userId, string selectedPartnerId);
        Task UpdateSelectedPartnersLatestAnswersAsync(Partner selectedPartner);
        Task<List<Match>> GetMatchesByCategoryId(string currentUserName, Partner selectedPartner, string categoryId);
        /// <summary>
        /// Takes the same arguments as GetMatchesByCategoryId but is a separate query for the
        /// random game; GetMatchCountByCategoryIdForRandomGame gives its count.
        /// </summary>
        Task<List<Match>> GetMatchesByCategoryIdForRandomGame(string currentUserName, Partner selectedPartner, string categoryId);
        Task SetIncludeInGameOption(string documentId, bool includeValue);
        Task SetDoneItValue(string documentId, bool hasDoneIt);
        Task DeleteLocalAnswersAsync();
        Task<int> GetLocalAnswerCountAsync(string selectedPartnerId);
        Task<List<Answer>> GetLocalAnswersByCategoryAsync(string categoryId, string selectedPartnerId);
        Task<int> GetLocalAnswerCountByCategoryAsync(string categoryId, string selectedPartnerId);
        Task<Answer> GetLocalAnswersByWinkTextAsync(string selectedPartnerId, string winkText);
        /// <summary>
        /// This and GetLocalDoneItCount take no partner id, unlike the other local counts.
        /// </summary>
        Task<int> GetLocalImIntoItAnswerCountAsync();
        Task<int> GetLocalDoneItCount();
        Task<List<string>> GetLocalWinkTextListByCategoryId(string partnerId, string objectId, string categoryId);
        Task<List<string>> GetMatchesCategoryIdList(string partnerId, string objectId);
        Task<int> GetMatchCountByCategoryIdForRandomGame(string partnerId, string objectId, string categoryId);
    }
}
