/*
 * Keeps questionnaire answers in two stores at once, a Firestore answers collection and a local
 * SQLite Answer table. Saves and single-field edits start the remote and the local write together
 * and await both, both keyed by the Firestore document id kept in DocumentId. The sync methods
 * fill the local table for one user and partner pair, fetching everything when no local rows exist
 * and otherwise only remote answers newer than the newest local one. Match lists and counts read
 * only local rows, pairing the current user's answers (SelectedPartnerId = partner.ID) with the
 * partner's answers (SelectedPartnerId = partner.CurrentUserDocumentId) where RelatedQuestionId
 * equals QuestionId and both intensities exceed 1. Any Firestore method needs an instance built
 * with the database-taking constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Xamarin.Forms;

namespace ZenroTix.Services
{
    public class QuestionnaireService : IQuestionnaireService
    {
        #region -- Private Fields --
        /// <summary>
        /// Assigned only in the constructor that takes a database; after the parameterless
        /// constructor it stays null.
        /// </summary>
        private readonly IFirestore _firestore;
        /// <summary>
        /// Static, so every instance shares one database; each run of the database-taking
        /// constructor replaces it for all instances, including ones built without arguments.
        /// </summary>
        private static ISqliteDatabase<Answer> _localQuestionDatabase;
        #endregion


        #region -- constructors --
        /// <summary>
        /// Sets both fields; the static database assignment also takes effect for every other
        /// instance.
        /// </summary>
        public QuestionnaireService(ISqliteDatabase<Answer> localQuestionDatabase)
        {
            _firestore = CrossCloudFirestore.Current.Instance;
            _localQuestionDatabase = localQuestionDatabase;
        }

        /// <summary>
        /// Sets neither field, so only the local-table methods can work here, and only after
        /// another instance has set the shared database.
        /// </summary>
        public QuestionnaireService()
        {
        }
        #endregion

        #region -- QuestionnaireService Implementations --

        /// <summary>
        /// The Firestore document is created first so its generated id can be copied onto the
        /// answer before either write. The remote and local saves then run at the same time.
        /// Task.WhenAll waits for both and rethrows a failure, but one failing write does not stop
        /// or undo the other.
        /// </summary>
        public async Task SaveAnswerAsync(Answer answer)
        {
            var answerDocument = _firestore.GetCollection(Answer.CollectionPath)
                                        .CreateDocument();

            // Must come before both writes so the local row carries the same DocumentId that later
            // updates and deletes match on.
            answer.DocumentId = answerDocument.Id;

            var serverUpdate = answerDocument.SetDataAsync(answer);
            var localUpdate = _localQuestionDatabase.SaveAsync(answer);

            await Task.WhenAll(new[] { serverUpdate, localUpdate }).ConfigureAwait(false);
        }

        /// <summary>
        /// answerId is the Firestore document id and is also matched against the local DocumentId
        /// column, so both stores update the same answer.
        /// </summary>
        public async Task UpdateAnswerIntensityAsync(string answerId, int intensity)
        {
            // Seconds and nanoseconds are taken from the same Timestamp sent to Firestore, so the
            // local row stores the exact server value. The incremental sync rebuilds that value
            // and asks for strictly greater dates, so this answer is not fetched again.
            // answeredDate comes from a second DateTime.Now call and can differ slightly from it.
            var lastAnswered = new Timestamp(DateTime.Now);
            var answeredDate = new Timestamp(DateTime.Now).ToDateTime();
            var seconds = lastAnswered.Seconds;
            var nanoSeconds = lastAnswered.Nanoseconds;

            var serverUpdate = _firestore.GetCollection(Answer.CollectionPath)
                                         .GetDocument(answerId).UpdateDataAsync(new FieldPath("intensity"),
                                                                                intensity,
                                                                                new FieldPath("date_answered"),
                                                                                lastAnswered);

            var localUpdate = UpdateLocalIntensityAsync(answerId,
                                                         intensity,
                                                         answeredDate,
                                                         seconds,
                                                         nanoSeconds);

            await Task.WhenAll(new[] { serverUpdate, localUpdate }).ConfigureAwait(false);
        }

        /// <summary>
        /// The matching remote documents are fetched and awaited first, then queued in one batch.
        /// The batch commit and the local delete start together. If no documents match, an empty
        /// batch is committed. The remote filter uses both user and partner, while the local delete
        /// uses the partner id alone.
        /// </summary>
        public async Task DeleteQuestionnaire(string currentUserId, Partner selectedPartner)
        {
            var batch = CrossCloudFirestore.Current.Instance.CreateBatch();
            var answerCollectionReference = await _firestore.GetCollection(Answer.CollectionPath)
                .WhereEqualsTo("user_id", currentUserId)
                .WhereEqualsTo("partner_id", selectedPartner.ID).GetDocumentsAsync().ConfigureAwait(false);

            foreach (var answerReference in answerCollectionReference.Documents)
            {
                batch.DeleteDocument(answerReference.Reference);
            }

            var serverUpdate = batch.CommitAsync();
            var localUpdate = DeleteLocalAnswersByPartnerId(selectedPartner.ID);

            // Only this partner's local rows are deleted; answers kept for other partners stay.
            await Task.WhenAll(new[] { serverUpdate, localUpdate }).ConfigureAwait(false);
        }

        /// <summary>
        /// Syncs the current user's answers for one partner, reading local rows by
        /// selectedPartnerId alone. With local rows present, only newer remote answers are fetched.
        /// With none, the full remote set is fetched and stored. If the remote set is also empty,
        /// nothing is written.
        /// </summary>
        public async Task UpdateCurrentUserLatestAnswersAsync(string userId, string selectedPartnerId)
        {
            var localAnswerList = await GetLocalAnswersByPartnerIdAsync(selectedPartnerId).ConfigureAwait(false);
            if (localAnswerList.Count > 0)
            {
                // Picks the row with the greatest DateAnswered but builds the cutoff from its
                // stored seconds and nanoseconds, which keep the server timestamp's full
                // precision.
                var lastAnswer = localAnswerList.OrderByDescending(x => x.DateAnswered).First();
                var timestamp = new Timestamp(lastAnswer.TimestampSeconds, lastAnswer.TimestampNanoseconds);
                await GetLatestAnswersFromDatabase(timestamp, userId, selectedPartnerId).ConfigureAwait(false);
            }
            else
            {
                var fullAnswerListReference = await _firestore.GetCollection(Answer.CollectionPath)
                                                              .WhereEqualsTo("user_id", userId)
                                                              .WhereEqualsTo("partner_id", selectedPartnerId)
                                                              .GetDocumentsAsync().ConfigureAwait(false);

                if (fullAnswerListReference.Count > 0)
                {
                    // Remote documents lack the local-only columns, so they are derived before
                    // saving. Action ["a","b"] becomes LocalAction "a,b", which the match methods
                    // split back into a list. An empty list becomes "" and splits back to [""].
                    localAnswerList = fullAnswerListReference.ToObjects<Answer>().ToList();

                    foreach (var answer in localAnswerList)
                    {
                        answer.DateAnswered = answer.ServerDateAnswered.ToDateTime();
                        answer.TimestampSeconds = answer.ServerDateAnswered.Seconds;
                        answer.TimestampNanoseconds = answer.ServerDateAnswered.Nanoseconds;
                        answer.LocalAction = string.Join(",", answer.Action);
                        answer.LocalType = string.Join(",", answer.Type);
                    }

                    // A first sync writes the whole list in one bulk call, since there are no
                    // existing rows to reuse.
                    await _localQuestionDatabase.SaveAllAsync(localAnswerList).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Same flow as the current user's sync, but for the partner's answers. The remote filter
        /// is the partner's UserId plus CurrentUserDocumentId, and local rows are kept under
        /// CurrentUserDocumentId. That is the SelectedPartnerId the match queries read for the
        /// partner side.
        /// </summary>
        public async Task UpdateSelectedPartnersLatestAnswersAsync(Partner selectedPartner)
        {
            var localAnswerList = await GetLocalAnswersByPartnerIdAsync(selectedPartner.CurrentUserDocumentId).ConfigureAwait(false);
            if (localAnswerList.Count > 0)
            {
                var lastAnswer = localAnswerList.OrderByDescending(x => x.DateAnswered).First();
                var timestamp = new Timestamp(lastAnswer.TimestampSeconds, lastAnswer.TimestampNanoseconds);
                await GetLatestAnswersFromDatabase(timestamp, selectedPartner.UserId, selectedPartner.CurrentUserDocumentId).ConfigureAwait(false);
            }
            else
            {
                var fullAnswerListReference = await _firestore.GetCollection(Answer.CollectionPath)
                                                              .WhereEqualsTo("user_id", selectedPartner.UserId)
                                                              .WhereEqualsTo("partner_id", selectedPartner.CurrentUserDocumentId)
                                                              .GetDocumentsAsync().ConfigureAwait(false);

                if (fullAnswerListReference.Count > 0)
                {
                    localAnswerList = fullAnswerListReference.ToObjects<Answer>().ToList();

                    foreach (var answer in localAnswerList)
                    {
                        answer.DateAnswered = answer.ServerDateAnswered.ToDateTime();
                        answer.TimestampSeconds = answer.ServerDateAnswered.Seconds;
                        answer.TimestampNanoseconds = answer.ServerDateAnswered.Nanoseconds;
                        answer.LocalAction = string.Join(",", answer.Action);
                        answer.LocalType = string.Join(",", answer.Type);
                    }

                    await _localQuestionDatabase.SaveAllAsync(localAnswerList).ConfigureAwait(false);
                }
            }
        }


        /// <summary>
        /// Fetches remote answers for the pair dated strictly after lastAnswerDate and merges each
        /// into the local table. Local rows are read only when something new arrived. The same
        /// derived columns are filled as in a full sync.
        /// </summary>
        async Task GetLatestAnswersFromDatabase(Timestamp lastAnswerDate, string userId, string partnerId)
        {
            var latestAnswersReference = await _firestore.GetCollection(Answer.CollectionPath)
                .WhereEqualsTo("user_id", userId)
                .WhereEqualsTo("partner_id", partnerId)
                .WhereGreaterThan("date_answered", lastAnswerDate)
                .GetDocumentsAsync().ConfigureAwait(false);

            if (!latestAnswersReference.IsEmpty)
            {
                var localAnswerList = await GetLocalAnswersByPartnerIdAsync(partnerId).ConfigureAwait(false);
                var latestAnswersFromStore = latestAnswersReference.ToObjects<Answer>().ToList();

                foreach (var answer in latestAnswersFromStore)
                {
                    // FindIndex returns -1 when no local row has this QuestionId. With duplicates
                    // it returns the first.
                    var index = localAnswerList.FindIndex(x => x.QuestionId == answer.QuestionId);
                    answer.LocalAction = string.Join(",", answer.Action);
                    answer.LocalType = string.Join(",", answer.Type);
                    answer.DateAnswered = answer.ServerDateAnswered.ToDateTime();
                    answer.TimestampSeconds = answer.ServerDateAnswered.Seconds;
                    answer.TimestampNanoseconds = answer.ServerDateAnswered.Nanoseconds;
                    // Copying the existing LocalId makes the saved answer carry that row's key
                    // instead of the one it was deserialized with.
                    if (index > -1)
                        answer.LocalId = localAnswerList[index].LocalId;

                    // Answers are saved one at a time, in the order the query returned them.
                    await _localQuestionDatabase.SaveAsync(answer).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Both lists come from local rows with Intensity &gt; 1 in this category. The result is
        /// empty when either list is empty, and also when the partner is not connected. For each of
        /// the user's answers, the first partner answer whose QuestionId equals the user's
        /// RelatedQuestionId makes a Match. User answers with no partner answer are skipped, and
        /// one partner answer can pair with several user answers.
        /// </summary>
        public async Task<List<Match>> GetMatchesByCategoryId(string currentUserName, Partner selectedPartner, string categoryId)
        {
            var currentUserAnswerList = await GetLocalAnswersByCategoryAndIntensityAsync(categoryId, selectedPartner.ID).ConfigureAwait(false);
            if (currentUserAnswerList.Count <= 0) return new List<Match>();

            var partnerAnswerList = new List<Answer>();
            if (selectedPartner.IsConnected)
                partnerAnswerList = await GetLocalAnswersByCategoryAndIntensityAsync(categoryId, selectedPartner.CurrentUserDocumentId).ConfigureAwait(false);

            if (partnerAnswerList.Count <= 0) return new List<Match>();

            Answer matchedAnswer = new Answer();
            var matches = new List<Match>();
            // Used to fill the placeholder in the partner's question text and to build the
            // partner's intensity label.
            string partnerName = StringHelpers.GetDisplayName(selectedPartner.CurrentUserNickname, currentUserName);
            foreach (var localAnswer in currentUserAnswerList)
            {
                matchedAnswer = partnerAnswerList.FirstOrDefault(x => x.QuestionId == localAnswer.RelatedQuestionId);
                if (matchedAnswer != null)
                {
                    matches.Add(new Match
                    {
                        CurrentUserQuestionText = StringHelpers.ReplacePlaceholderWithPartnerName(localAnswer.QuestionText, selectedPartner.Nickname).Replace("[link]", string.Empty),
                        PartnerQuestionText = StringHelpers.ReplacePlaceholderWithPartnerName(matchedAnswer.QuestionText, partnerName).Replace("[link]", string.Empty),
                        CurrentUserIntensity = localAnswer.Intensity == 2 ? $"If {selectedPartner.Nickname} wants to" : "I'm into it!",
                        PartnerIntensity = matchedAnswer.Intensity == 2 ? $"If {partnerName} wants to" : "I'm into it!",
                        IncludeInGame = localAnswer.IncludeInGame,
                        DocumentId = localAnswer.DocumentId,
                        DoneIt = localAnswer.DoneIt,
                        CurrentUserType = localAnswer.LocalType.Split(',').ToList(),
                        CurrentUserAction = localAnswer.LocalAction.Split(',').ToList(),
                        PartnerAction = matchedAnswer.LocalAction.Split(',').ToList(),
                    });
                }
            }
            return matches;
        }

        /// <summary>
        /// Remote field "include" and local column IncludeInGame hold the same flag. Both writes
        /// use documentId and run at the same time.
        /// </summary>
        public async Task SetIncludeInGameOption(string documentId, bool includeValue)
        {
            var serverUpdate = _firestore.GetCollection(Answer.CollectionPath)
                                         .GetDocument(documentId)
                                         .UpdateDataAsync(new FieldPath("include"), includeValue);

            var localUpdate = UpdateLocalIncludeInGameOption(
                                                         documentId,
                                                         includeValue);

            await Task.WhenAll(new[] { serverUpdate, localUpdate }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same pattern as the include flag, with remote field "done_it" and local column DoneIt.
        /// </summary>
        public async Task SetDoneItValue(string documentId, bool hasDoneIt)
        {
            var serverUpdate = _firestore.GetCollection(Answer.CollectionPath)
                                         .GetDocument(documentId)
                                         .UpdateDataAsync(new FieldPath("done_it"), hasDoneIt);

            var localUpdate = UpdateLocalDoneItValue(
                                                         documentId,
                                                         hasDoneIt);

            await Task.WhenAll(new[] { serverUpdate, localUpdate }).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// Same pairing as GetMatchesByCategoryId, but only the user's answers with IncludeInGame
        /// set are considered. Each Match carries the category, the command text with "[link]"
        /// removed, and the split Type and Action lists.
        /// </summary>
        public async Task<List<Match>> GetMatchesByCategoryIdForRandomGame(string currentUserName, Partner selectedPartner, string categoryId)
        {
            var currentUserAnswerList = await GetLocalAnswersByCategoryAndIntensityAsync(categoryId, selectedPartner.ID).ConfigureAwait(false);
            if (currentUserAnswerList.Count <= 0) return new List<Match>();

            var partnerAnswerList = new List<Answer>();
            if (selectedPartner.IsConnected)
                partnerAnswerList = await GetLocalAnswersByCategoryAndIntensityAsync(categoryId, selectedPartner.CurrentUserDocumentId).ConfigureAwait(false);

            if (partnerAnswerList.Count <= 0) return new List<Match>();

            Answer matchedAnswer = new Answer();
            var matches = new List<Match>();

            foreach (var localAnswer in currentUserAnswerList)
            {
                if (localAnswer.IncludeInGame)
                {
                    matchedAnswer = partnerAnswerList.FirstOrDefault(x => x.QuestionId == localAnswer.RelatedQuestionId);
                    if (matchedAnswer != null)
                    {
                        matches.Add(new Match
                        {
                            CategoryId = localAnswer.CategoryId,
                            Command = localAnswer.Command.Replace("[link]", string.Empty),
                            CurrentUserType = localAnswer.LocalType.Split(',').ToList(),
                            CurrentUserAction = localAnswer.LocalAction.Split(',').ToList(),
                            PartnerAction = matchedAnswer.LocalAction.Split(',').ToList(),
                        });
                    }
                }

            }
            return matches;
        }

        #region local Db operations
        /// <summary>
        /// Clears every local answer row for all users and partners.
        /// </summary>
        public async Task DeleteLocalAnswersAsync()
        {
            await _localQuestionDatabase.DeleteAllAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// documentId is passed as a bound parameter, not inserted into the SQL text.
        /// </summary>
        public async Task DeleteLocalAnswerByDocumentIdAsync(string documentId)
        {
            var deleteQuery = "DELETE FROM Answer WHERE DocumentId = ?";
            await _localQuestionDatabase.ExecuteAsync(deleteQuery, documentId).ConfigureAwait(false);
        }

        public async Task DeleteLocalAnswerByCategoryIdAsync(string selectedPartnerId, string categoryId)
        {
            // Removes one category's local rows for one partner and leaves other categories in
            // place.
            var deleteQuery = "DELETE FROM Answer WHERE SelectedPartnerId = ? AND CategoryId = ?";
            await _localQuestionDatabase.ExecuteAsync(deleteQuery, selectedPartnerId, categoryId).ConfigureAwait(false);
        }

        public async Task<List<Answer>> GetLocalAnswersAsync(string currentUserId)
        {
            // Filters on UserId, not SelectedPartnerId, so rows for every partner of that user are
            // returned.
            var query = "SELECT * FROM Answer where UserId = ?";
            var result = await _localQuestionDatabase.QueryAsync(query, currentUserId).ConfigureAwait(false);
            return result;
        }

        public async Task<int> GetLocalAnswerCountAsync(string selectedPartnerId)
        {
            var query = "SELECT COUNT(LocalId) FROM Answer WHERE SelectedPartnerId = ?";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query, selectedPartnerId).ConfigureAwait(false);
            return result;
        }

        public async Task<List<Answer>> GetLocalAnswersByCategoryAsync(string categoryId, string selectedPartnerId)
        {
            // Order is bracketed because it is an SQL keyword. Rows come back sorted by that
            // column.
            var query = "SELECT * FROM Answer WHERE CategoryId = ? AND SelectedPartnerId = ? ORDER BY [Order] asc";
            var result = await _localQuestionDatabase.QueryAsync(query, categoryId, selectedPartnerId).ConfigureAwait(false);
            return result;
        }

        public async Task<List<Answer>> GetLocalAnswersByCategoryAndIntensityAsync(string categoryId, string selectedPartnerId)
        {
            // Same Intensity > 1 cutoff as the SQL match counts, so the in-memory matches and the
            // counts agree on which answers are eligible.
            var query = "SELECT * FROM Answer WHERE CategoryId = ? AND SelectedPartnerId = ? AND Intensity > 1 ORDER BY [Order] asc";
            var result = await _localQuestionDatabase.QueryAsync(query, categoryId, selectedPartnerId).ConfigureAwait(false);
            return result;
        }

        public async Task<int> GetLocalAnswerCountByCategoryAsync(string categoryId, string selectedPartnerId)
        {
            var query = "SELECT COUNT(LocalId) FROM Answer WHERE CategoryId = ? AND SelectedPartnerId = ?";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query, categoryId, selectedPartnerId).ConfigureAwait(false);
            return result;
        }

        public async Task<List<Answer>> GetLocalAnswersByPartnerIdAsync(string selectedPartnerId)
        {
            // Used by both sync flows to decide between a full and an incremental fetch.
            var query = "SELECT * FROM Answer WHERE SelectedPartnerId = ?";
            var result = await _localQuestionDatabase.QueryAsync(query, selectedPartnerId).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Returns a single row matching partner and wink text.
        /// </summary>
        public async Task<Answer> GetLocalAnswersByWinkTextAsync(string selectedPartnerId, string winkText)
        {
            var query = "SELECT * FROM Answer WHERE SelectedPartnerId = ? AND WinkText = ?";
            var result = await _localQuestionDatabase.FindWithQueryAsync(query, selectedPartnerId, winkText).ConfigureAwait(false);
            return result;
        }

        public async Task DeleteLocalAnswersByPartnerId(string partnerId)
        {
            string deleteQuery = "DELETE FROM Answer WHERE SelectedPartnerId = ?";
            await _localQuestionDatabase.ExecuteAsync(deleteQuery, partnerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Arguments are passed in the order of the placeholders: intensity, date, seconds,
        /// nanoseconds, then the document id in the WHERE clause.
        /// </summary>
        public async Task UpdateLocalIntensityAsync(string documentId, int intensity, DateTime dateAnswered, long seconds, int nanoSeconds)
        {
            string updateQuery = "UPDATE Answer SET Intensity = ?, DateAnswered = ?, TimestampSeconds = ?, TimestampNanoseconds = ? WHERE DocumentId = ?";
            await _localQuestionDatabase.ExecuteAsync(updateQuery, intensity, dateAnswered, seconds, nanoSeconds, documentId).ConfigureAwait(false);
        }

        public async Task<int> GetLocalImIntoItAnswerCountAsync()
        {
            var query = "SELECT COUNT(LocalId) FROM Answer WHERE Intensity > 2";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query).ConfigureAwait(false);
            return result;
        }

        public async Task DropTable(string tableName)
        {
            await _localQuestionDatabase.DropTableAsync(tableName);
        }

        /// <summary>
        /// Self-join: c rows are the current user's answers under partnerId, and p rows are the
        /// partner's under objectId. Each joined pair with both intensities above 1 counts once, so
        /// a c row whose RelatedQuestionId matches two p rows adds 2.
        /// </summary>
        public async Task<int> GetTotalLocalMatchCount(string partnerId, string objectId)
        {
            var query = "SELECT COUNT(*) FROM Answer c INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId WHERE c.Intensity > 1 AND p.Intensity > 1 AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ?";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query, partnerId, objectId).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Local half of SetDoneItValue, keyed on DocumentId.
        /// </summary>
        public async Task UpdateLocalDoneItValue(string documentId, bool doneItValue)
        {
            string updateQuery = "UPDATE Answer SET DoneIt = ? WHERE DocumentId = ?";
            await _localQuestionDatabase.ExecuteAsync(updateQuery, doneItValue, documentId).ConfigureAwait(false);
        }

        /// <summary>
        /// Local half of SetIncludeInGameOption, keyed on DocumentId.
        /// </summary>
        public async Task UpdateLocalIncludeInGameOption(string documentId, bool includeValue)
        {
            string updateQuery = "UPDATE Answer SET IncludeInGame = ? WHERE DocumentId = ?";
            await _localQuestionDatabase.ExecuteAsync(updateQuery, includeValue, documentId).ConfigureAwait(false);
        }

        public async Task<int> GetLocalDoneItCount()
        {
            // Counts DoneIt rows across all partners and users in the local table.
            var query = "SELECT Count(*) FROM Answer WHERE DoneIt = ?";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query, true).ConfigureAwait(false);
            return result;
        }

        public async Task<List<string>> GetLocalWinkTextListByCategoryId(string partnerId, string objectId, string categoryId)
        {
            // Same join and intensity rule as the match count, limited to one category on the user
            // side. Each returned wink text gets " ;)" appended.
            var query = "SELECT c.WinkText FROM Answer c INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId WHERE c.Intensity > 1 AND p.Intensity > 1 AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ? AND c.CategoryId = ?";
            var result = await _localQuestionDatabase.QueryWinkTextAsync(query, partnerId, objectId, categoryId).ConfigureAwait(false);
            return result.Select(x => x.WinkText + " ;)").ToList();
        }

        public async Task<List<string>> GetMatchesCategoryIdList(string partnerId, string objectId)
        {
            // DISTINCT gives each category with at least one match once, however many matches it
            // has.
            var query = "SELECT DISTINCT c.CategoryId FROM Answer c INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId WHERE c.Intensity > 1 AND p.Intensity > 1 AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ?";
            var result = await _localQuestionDatabase.QueryWinkCategoryList(query, partnerId, objectId).ConfigureAwait(false);
            return result.Select(x => x.CategoryId).ToList();
        }

        public async Task<int> GetMatchCountByCategoryIdForRandomGame(string partnerId, string objectId, string categoryId)
        {
            // Adds c.IncludeInGame = true to the match join, the same filter
            // GetMatchesByCategoryIdForRandomGame applies to the user's answers.
            var query = "SELECT COUNT(*) FROM Answer c INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId WHERE c.Intensity > 1 AND p.Intensity > 1 AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ? AND c.CategoryId = ? AND c.IncludeInGame = ?";
            var result = await _localQuestionDatabase.ExecuteCountAsync(query, partnerId, objectId, categoryId, true).ConfigureAwait(false);
            return result;
        }

        #endregion
    }
}
