using ZenroTix.Helpers;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace ZenroTix.Services
{
    public class ChallengeService : IChallengeService
    {
        readonly IFirestore _firestore;
        /// <summary>
        /// The field is static, so each new instance replaces the database used by every existing
        /// instance.
        /// </summary>
        private static ISqliteDatabase<Answer> _localQuestionDatabase;
        /// <summary>
        /// This is the paging cursor for sent challenges. It is set by GetSentChallenges and
        /// advanced by LoadMoreSentChallenges, and it is shared by every caller of this instance.
        /// It is not reset when a query returns nothing or when the partner changes.
        /// </summary>
        public IDocumentSnapshot LastSentChallenge { get; set; }
        /// <summary>
        /// This is the paging cursor for received challenges. It follows the same rules as
        /// LastSentChallenge.
        /// </summary>
        public IDocumentSnapshot LastReceivedChallenge { get; set; }

        public ChallengeService(ISqliteDatabase<Answer> localQuestionDatabase)
        {
            // The Firestore instance comes from the plugin's shared singleton and is not injected.
            _firestore = CrossCloudFirestore.Current.Instance;
            _localQuestionDatabase = localQuestionDatabase;
        }

        /// <summary>
        /// Collects first set of challenges by current user sent to selected partner
        /// </summary>
        /// <param name="userId">Current user id</param>
        /// <param name="selectedPartnerUserId">Selected partners user id</param>
        /// <returns>List of sent challenges</returns>
        public async Task<List<PartnerChallenge>> GetSentChallenges(string userId, string selectedPartnerUserId)
        {
            //Query database for open challenges due today or later for selected partner
            IQuerySnapshot querySnapshot = await _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", userId)
                .WhereEqualsTo("for_partner_user_id", selectedPartnerUserId)
                .WhereEqualsTo("challenge_complete", false)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .OrderBy("due_date")
                .LimitTo(4)
                .GetDocumentsAsync().ConfigureAwait(false);

            List<PartnerChallenge> partnerChallengeList = new List<PartnerChallenge>();

            if (!querySnapshot.IsEmpty)
            {
                partnerChallengeList = querySnapshot.ToObjects<PartnerChallenge>().ToList();
                // The last document of the page is kept as the cursor for the next page. An empty
                // result leaves the previous cursor in place.
                LastSentChallenge = querySnapshot.Documents.Last();
            }

            return partnerChallengeList;
        }

        public async Task<List<PartnerChallenge>> LoadMoreSentChallenges(string userId, string selectedPartnerUserId)
        {
            List<PartnerChallenge> partnerChallengeList = new List<PartnerChallenge>();

            // Without a cursor from a first page, this returns an empty list instead of querying
            // from the start.
            if (LastSentChallenge != null)
            {
                // The filters and ordering must match GetSentChallenges exactly. StartAfter
                // positions by the due_date values of the saved snapshot, so a different query
                // shape would skip or repeat results.
                IQuerySnapshot querySnapshot = await _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", userId)
                .WhereEqualsTo("for_partner_user_id", selectedPartnerUserId)
                .WhereEqualsTo("challenge_complete", false)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .OrderBy("due_date")
                .StartAfter(LastSentChallenge)
                .LimitTo(4)
                .GetDocumentsAsync().ConfigureAwait(false);

                // An empty page means the end of the list. The cursor stays on the last document,
                // so a later call repeats the same empty query.
                if (!querySnapshot.IsEmpty)
                {
                    partnerChallengeList = querySnapshot.ToObjects<PartnerChallenge>().ToList();
                    LastSentChallenge = querySnapshot.Documents.Last();
                }
            }

            return partnerChallengeList;
        }


        /// <summary>
        /// Collects first set of challenges sent to current user by selected partner
        /// </summary>
        /// <param name="selectedPartnerUserId">Selected partners user id</param>
        /// <param name="currentUserId">Current user id</param>
        /// <returns>List of received challenges</returns>
        public async Task<List<PartnerChallenge>> GetReceivedChallenges(string selectedPartnerUserId, string currentUserId)
        {
            //Get open challenges due today or later from database
            IQuerySnapshot querySnapshot = await _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", selectedPartnerUserId)
                .WhereEqualsTo("for_partner_user_id", currentUserId)
                .WhereEqualsTo("challenge_complete", false)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .OrderBy("due_date", true)
                .LimitTo(4)
                .GetDocumentsAsync().ConfigureAwait(false);

            List<PartnerChallenge> partnerChallengeList = new List<PartnerChallenge>();

            if (!querySnapshot.IsEmpty)
            {
                partnerChallengeList = querySnapshot.ToObjects<PartnerChallenge>().ToList();
                LastReceivedChallenge = querySnapshot.Documents.Last();
            }

            return partnerChallengeList;
        }

        public async Task<List<PartnerChallenge>> LoadMoreReceivedChallenges(string selectedPartnerUserId, string currentUserId)
        {
            List<PartnerChallenge> partnerChallengeList = new List<PartnerChallenge>();

            if (LastReceivedChallenge != null)
            {
                // This must mirror GetReceivedChallenges, including the descending order, for
                // StartAfter to continue the same sequence.
                IQuerySnapshot querySnapshot = await _firestore.GetCollection(PartnerChallenge.CollectionPath)
                .WhereEqualsTo("created_user_id", selectedPartnerUserId)
                .WhereEqualsTo("for_partner_user_id", currentUserId)
                .WhereEqualsTo("challenge_complete", false)
                .WhereGreaterThanOrEqualsTo("due_date", DateTime.Today.Date)
                .OrderBy("due_date", true)
                .StartAfter(LastReceivedChallenge)
                .LimitTo(4)
                .GetDocumentsAsync().ConfigureAwait(false);

                if (!querySnapshot.IsEmpty)
                {
                    partnerChallengeList = querySnapshot.ToObjects<PartnerChallenge>().ToList();
                    LastReceivedChallenge = querySnapshot.Documents.Last();
                }
            }

            return partnerChallengeList;
        }

        /// <summary>
        /// Saves sent challenge entry to database and updates total challenges sent property Partner
        /// </summary>
        /// <param name="partnerChallenge">Challenge entry to save</param>
        /// <param name="currentUserId">Current users id</param>
        /// <param name="selectedPartner">Selected partner</param>
        /// <returns>Document ID of newly created document</returns>
        public async Task<string> SaveSentChallenge(PartnerChallenge partnerChallenge, string currentUserId, Partner selectedPartner)
        {
            //Partner documents of both users
            IDocumentReference selectedPartnerFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(selectedPartner.UserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.CurrentUserDocumentId);
            // The two partner documents are addressed differently. The current user's copy is
            // found by selectedPartner.ID, and the partner's copy of this relationship is found by
            // CurrentUserDocumentId. Swapping them would update the wrong user's counters.
            IDocumentReference userFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(currentUserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.ID); //Needed to increment sent_challenge_total

            //Create document in firebase
            IDocumentReference newChallengeDoc = _firestore.GetCollection(PartnerChallenge.CollectionPath).CreateDocument();

            // The new challenge and both counter increments go in one batch, so the sent and
            // received totals only change if the challenge document is written.
            IWriteBatch batch = _firestore.CreateBatch();
            batch.SetData(newChallengeDoc, partnerChallenge);
            batch.UpdateData(userFirebaseUserDoc, "sent_challenge_total", FieldValue.Increment(1));
            batch.UpdateData(selectedPartnerFirebaseUserDoc, "received_challenge_total", FieldValue.Increment(1));


            //Notify partner
            FCMClient client = new FCMClient();
            // The notification is sent to a topic named after the partner's user id. It only
            // reaches devices subscribed to that topic. Sharing the collapse key lets repeated
            // new-challenge pushes replace each other instead of stacking.
            Message message = new Message
            {
                To = $"/topics/{selectedPartner.UserId}",
                Notification = new Notification
                {
                    Title = "New Challenge",
                    Body = partnerChallenge.Text,
                    Icon = "ic_stat_notification",
                    Badge = "1",
                    Tag = "new-challenge"
                },
                ContentAvailable = true,
                Priority = MessagePriority.High,
                CollapseKey = "new-challenge",
                RestrictedPackageName = "com.DRADETRA.ZenroTix"

            };

            // The push message and the batch run at the same time. The message can reach the
            // partner before the challenge document exists. A failed commit reaches the caller; a
            // failed push is only logged, as the challenge is saved.
            Task<IFCMResponse> fcmMessageTask = client.SendMessageAsync(message);
            await batch.CommitAsync().ConfigureAwait(false);
            try
            {
                await fcmMessageTask.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CrossFirebaseCrashlytics.Current.LogException(ex);
            }
            return newChallengeDoc.Id;
        }

        /// <summary>
        /// Marks challenge complete by the current user and awards points once both users agree
        /// </summary>
        /// <param name="currentUserId">Current users id</param>
        /// <param name="selectedPartner">Selected partner</param>
        /// <param name="partnerChallenge">Challenge to complete</param>
        public async Task CompleteChallenge(string currentUserId, Partner selectedPartner, PartnerChallenge partnerChallenge)
        {
            IDocumentReference challengeDoc = _firestore.GetCollection(PartnerChallenge.CollectionPath).GetDocument(partnerChallenge.Id);
            IDocumentReference selectedPartnerFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(selectedPartner.UserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.CurrentUserDocumentId);
            IDocumentReference userFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(currentUserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.ID);

            IWriteBatch batch = _firestore.CreateBatch();

            // Which flag is set depends only on whether the current user created the challenge.
            // Calling this twice from the same side re-sets the same flag and awards nothing
            // extra. Once both flags are true, every further call adds the points again.
            if (partnerChallenge.CreatedUserId == currentUserId)
            {
                //Creator accepts completion
                partnerChallenge.CompletionAccepted = true;
                if (partnerChallenge.PartnerMarkedComplete)
                {
                    partnerChallenge.ChallengeCompleted = true;
                    // Both flags are now set, so the challenge closes and its points move to the
                    // totals. The creator's own partner document gets partner_challenge_points and
                    // the receiver's gets current_user_challenge_points, for example a PointValue
                    // of 5 adds 5 to each. Both open-challenge counters drop by one in the same
                    // batch, so the totals and the challenge flag change together or not at all.
                    batch.UpdateData(userFirebaseUserDoc, "partner_challenge_points", FieldValue.Increment(partnerChallenge.PointValue), "sent_challenge_total", FieldValue.Increment(-1));
                    batch.UpdateData(selectedPartnerFirebaseUserDoc, "current_user_challenge_points", FieldValue.Increment(partnerChallenge.PointValue), "received_challenge_total", FieldValue.Increment(-1));
                }
            }
            else
            {
                //Receiver marks challenge complete
                partnerChallenge.PartnerMarkedComplete = true;
                // Completion needs both sides. A receiver marking first only sets
                // PartnerMarkedComplete, and the points wait until the creator accepts. Whichever
                // user acts second triggers the award.
                if (partnerChallenge.CompletionAccepted)
                {
                    partnerChallenge.ChallengeCompleted = true;
                    // This is the mirror of the creator branch. Here the current user is the
                    // receiver, so the field names swap: the receiver's document gains
                    // current_user_challenge_points and the creator's document gains
                    // partner_challenge_points.
                    batch.UpdateData(userFirebaseUserDoc, "current_user_challenge_points", FieldValue.Increment(partnerChallenge.PointValue), "received_challenge_total", FieldValue.Increment(-1));
                    batch.UpdateData(selectedPartnerFirebaseUserDoc, "partner_challenge_points", FieldValue.Increment(partnerChallenge.PointValue), "sent_challenge_total", FieldValue.Increment(-1));
                }
            }

            // The whole challenge object is written back, not only the changed flags, so any other
            // edited field on the passed instance is saved too.
            batch.UpdateData(challengeDoc, partnerChallenge);
            await batch.CommitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes challenge
        /// </summary>
        /// <param name="id">Document id of challenge object to delete</param>
        public async Task DeleteChallenge(string id)
        {
            // Deleting a challenge does not adjust sent_challenge_total or
            // received_challenge_total. Only completion decrements them.
            await _firestore.GetCollection(PartnerChallenge.CollectionPath).GetDocument(id).DeleteDocumentAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Get list of challenges defined by the same category using wink text
        /// </summary>
        /// <param name="currentUserId">Current users id</param>
        /// <param name="selectedPartner">Selected partner</param>
        /// <param name="categoryId">Category ID of selected challenge category</param>
        /// <returns>List of challenges defined by the same category in current users local database</returns>
        public async Task<List<string>> GetMatchChallengeListByCategory(string currentUserId, Partner selectedPartner, string categoryId)
        {
            // The partner's ID and CurrentUserDocumentId are passed in the same roles as in
            // GetMatchesCategoryIdList, so the join pairs the current user's answers with the
            // partner's.
            var challengeList = await GetLocalWinkTextListByCategoryId(selectedPartner.ID, selectedPartner.CurrentUserDocumentId, categoryId).ConfigureAwait(false);

            for (int i = 0; i < challengeList.Count; i++)
            {
                // Only the first character is upper-cased and the rest is kept as is, for example
                // "cook dinner" becomes "Cook dinner". Every text must be non-empty, because
                // indexing [0] on an empty string throws.
                challengeList[i] = challengeList[i][0].ToString().ToUpper() + challengeList[i].Substring(1);
            }

            return challengeList;
        }

        /// <summary>
        /// Collects all rewards by current user sent to selected partner
        /// </summary>
        /// <param name="userId">Current user id</param>
        /// <param name="selectedPartnerUserId">Selected partners user id</param>
        /// <returns>List of sent rewards</returns>
        public async Task<List<ChallengeReward>> GetSentRewards(string userId, string selectedPartnerUserId)
        {
            IQuerySnapshot querySnapshot = await _firestore.GetCollection(ChallengeReward.CollectionPath)
                .WhereEqualsTo("created_user_id", userId)
                .WhereEqualsTo("for_partner_user_id", selectedPartnerUserId)
                .OrderBy("is_redeemed")
                .GetDocumentsAsync().ConfigureAwait(false);

            List<ChallengeReward> rewardList = new List<ChallengeReward>();

            if (!querySnapshot.IsEmpty)
            {
                rewardList = querySnapshot.ToObjects<ChallengeReward>().ToList();
            }

            return rewardList;
        }

        /// <summary>
        /// Collects all rewards sent to current user by selected partner
        /// </summary>
        /// <param name="selectedPartnerUserId">Selected partners user id</param>
        /// <param name="currentUserId">Current user id</param>
        /// <returns>List of received rewards</returns>
        public async Task<List<ChallengeReward>> GetReceivedRewards(string selectedPartnerUserId, string currentUserId)
        {
            IQuerySnapshot querySnapshot = await _firestore.GetCollection(ChallengeReward.CollectionPath)
                .WhereEqualsTo("created_user_id", selectedPartnerUserId)
                .WhereEqualsTo("for_partner_user_id", currentUserId)
                .OrderBy("is_redeemed")
                .GetDocumentsAsync().ConfigureAwait(false);

            List<ChallengeReward> rewardList = new List<ChallengeReward>();

            if (!querySnapshot.IsEmpty)
            {
                rewardList = querySnapshot.ToObjects<ChallengeReward>().ToList();
            }

            return rewardList;
        }

        /// <summary>
        /// Saves sent reward entry to database
        /// </summary>
        /// <param name="reward">Reward entry to save</param>
        /// <returns>Document ID of newly created document</returns>
        public async Task<string> SaveSentReward(ChallengeReward reward)
        {
            //Create document in firebase
            IDocumentReference newRewardDoc = _firestore.GetCollection(ChallengeReward.CollectionPath).CreateDocument();

            // A single write is wrapped in a batch, and the document Id is generated on the client
            // before the commit.
            IWriteBatch batch = _firestore.CreateBatch();
            batch.SetData(newRewardDoc, reward);
            await batch.CommitAsync().ConfigureAwait(false);
            return newRewardDoc.Id;
        }

        /// <summary>
        /// Deletes reward
        /// </summary>
        /// <param name="id">Document id of reward object to delete</param>
        public async Task DeleteReward(string id)
        {
            await _firestore.GetCollection(ChallengeReward.CollectionPath).GetDocument(id).DeleteDocumentAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Redeem reward to spend challenge points
        /// </summary>
        /// <param name="id">Document ID of reward to be redeemed</param>
        /// <param name="rewardText">Text of reward to be spent</param>
        /// <param name="pointCost">Point cost for reward to debit from Challenge Point total of sent and received Partner</param>
        /// <param name="selectedPartner">Selected partner</param>
        /// <param name="currentUserId">Current user ID</param>
        /// <returns></returns>
        public async Task RedeemReward(string id, string rewardText, int pointCost, Partner selectedPartner, string currentUserId)
        {
            //Partner documents of both users
            IDocumentReference selectedPartnerFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(selectedPartner.UserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.CurrentUserDocumentId);
            IDocumentReference userFirebaseUserDoc = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(currentUserId).GetCollection(Partner.CollectionPath).GetDocument(selectedPartner.ID);

            IDocumentReference rewardDoc = _firestore.GetCollection(ChallengeReward.CollectionPath).GetDocument(id);

            IWriteBatch batch = _firestore.CreateBatch();
            // Marking the reward redeemed and debiting the points share one batch, so a failed
            // commit leaves the reward unredeemed and the points unchanged.
            batch.UpdateData(rewardDoc, "is_redeemed", true);
            //Negative number of points required for challenge
            int pointCostNegative = pointCost * -1;
            // The partner's document is debited in partner_challenge_points and the current user's
            // in current_user_challenge_points. These are the fields CompleteChallenge credits for
            // points earned by the current user.
            batch.UpdateData(selectedPartnerFirebaseUserDoc, "partner_challenge_points", FieldValue.Increment(pointCostNegative));
            batch.UpdateData(userFirebaseUserDoc, "current_user_challenge_points", FieldValue.Increment(pointCostNegative));

            //Notify partner
            FCMClient client = new FCMClient();
            Message message = new Message
            {
                To = $"/topics/{selectedPartner.UserId}",
                Notification = new Notification
                {
                    Title = "Reward redeemed!",
                    Body = $"{selectedPartner.CurrentUserNickname} has redeemed a reward: {rewardText}",
                    Icon = "ic_stat_notification",
                    Badge = "1",
                    Tag = "reward-redeemed"
                },
                ContentAvailable = true,
                CollapseKey = "reward-redeemed",
                RestrictedPackageName = "com.DRADETRA.ZenroTix"

            };

            // As with new challenges, the notification is sent alongside the commit and not after
            // it, and a failed push is only logged.
            Task<IFCMResponse> fcmMessageTask = client.SendMessageAsync(message);
            await batch.CommitAsync().ConfigureAwait(false);
            try
            {
                await fcmMessageTask.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CrossFirebaseCrashlytics.Current.LogException(ex);
            }
        }

        /// <summary>
        /// Gather match local list
        /// </summary>
        /// <param name="partnerId">Current users' ID of selected partner</param>
        /// <param name="objectId">Selected partners users' ID</param>
        /// <returns>List of category IDs from local database</returns>
        public async Task<List<string>> GetMatchesCategoryIdList(string partnerId, string objectId)
        {
            // A match is a pair of answers, one from each side, where one answer's
            // RelatedQuestionId equals the other's QuestionId and both have an Intensity above 1.
            // Answers whose LocalAction is exactly 'give,receive' are excluded. DISTINCT returns
            // each category only once.
            var matchList = await _localQuestionDatabase.QueryWinkCategoryList("SELECT DISTINCT c.CategoryId " +
                                                                     "FROM Answer c " +
                                                                     "INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId " +
                                                                     "WHERE c.Intensity > 1 " +
                                                                     "AND p.Intensity > 1 " +
                                                                     "AND c.LocalAction <> 'give,receive' " +
                                                                     "AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ?", partnerId, objectId).ConfigureAwait(false);

            return matchList.Select(x => x.CategoryId).ToList();
        }

        /// <summary>
        /// Collect matched challenges based on partnerId and category
        /// </summary>
        /// <param name="partnerId">ID of current users partner</param>
        /// <param name="objectId">ID of selected users partner to join answers</param>
        /// <param name="categoryId">Category which challenges are defined by</param>
        /// <returns>List of challenges (wink text of the related question)</returns>
        public async Task<List<string>> GetLocalWinkTextListByCategoryId(string partnerId, string objectId, string categoryId)
        {
            // This uses the same join and filters as GetMatchesCategoryIdList, narrowed to one
            // category. It is not distinct, so duplicate texts can appear.
            var matchList = await _localQuestionDatabase.QueryWinkTextAsync("SELECT c.WinkText " +
                                                             "FROM Answer c " +
                                                             "INNER JOIN Answer p on c.RelatedQuestionId = p.QuestionId " +
                                                             "WHERE c.Intensity > 1 " +
                                                             "AND p.Intensity > 1 " +
                                                             "AND c.LocalAction <> 'give,receive' " +
                                                             "AND c.SelectedPartnerId = ? AND p.SelectedPartnerId = ? " +
                                                             "AND c.CategoryId = ?", partnerId, objectId, categoryId).ConfigureAwait(false);

            // The wording is rewritten from a wish into a challenge phrase. The replacements are
            // applied in this order to every occurrence in the text.
            return matchList.Select(x => x.WinkText.Replace("I want to", "Let me").Replace("I want you to ", "")).ToList();
        }
    }
}
