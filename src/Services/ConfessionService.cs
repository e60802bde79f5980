/*
 * Reads and writes Firestore data for confessions: series documents, a user's answers, per-user
 * confession metadata and shared community answers. Answers are tied to a relationship through
 * partner_id: the current user's side uses selectedPartner.ID and the partner's side uses
 * selectedPartner.CurrentUserDocumentId, and the same pairing drives metadata filtering and
 * GetPartnerAnswer. LastAnsweredConfession is shared state: GetAnsweredConfessionList sets it and
 * GetMoreAnsweredConfessionList pages on from it. Writes that belong together go into one batch.
 * GetConfessionUserMetadata also converts metadata still in an older flat shape when it reads it.
 */
using Plugin.CloudFirestore;
using Plugin.FirebaseStorage;
using ZenroTix.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using ZenroTix.Helpers;
using System.Text.RegularExpressions;

namespace ZenroTix.Services
{
    public class ConfessionService : IConfessionService
    {
        private readonly IFirestore _firestore;
        /// <summary>
        /// Paging cursor holding the last document of the latest non-empty page of answers. An
        /// empty page leaves it unchanged, so a repeated GetMore call asks for the same position
        /// again.
        /// </summary>
        public IDocumentSnapshot LastAnsweredConfession { get; set; }

        public ConfessionService()
        {
            // Every method uses this one Firestore instance, taken from the plugin's shared
            // Current entry point.
            _firestore = CrossCloudFirestore.Current.Instance;
        }

        /// <summary>
        /// Looks up the series by its series field and maps the first matching document. With no
        /// match the caller gets a new, unfilled ConfessionSeries rather than null.
        /// </summary>
        public async Task<ConfessionSeries> GetConfessionSeries(int series)
        {
            var confessionSeries = new ConfessionSeries();
            var querySnapshot = await _firestore.GetCollection(ConfessionSeries.CollectionPath)
               .WhereEqualsTo("series", series)
               .GetDocumentsAsync()
               .ConfigureAwait(false);

            if (!querySnapshot.IsEmpty)
            {
                confessionSeries = querySnapshot.Documents.First().ToObject<ConfessionSeries>();
            }

            return confessionSeries;
        }

        public async Task<List<Confession>> GetFreeConfessionSeries()
        {
            // return demo confession series
            var resultDocument = await _firestore.GetCollection(ConfessionSeries.CollectionPath)
                .GetDocument("free")
                .GetDocumentAsync()
                .ConfigureAwait(false);

            // The document id is fixed to "free". When ToObject yields null, the fallback object
            // supplies the returned ConfessionList.
            var confessionSeries = resultDocument.ToObject<ConfessionSeries>() ?? new ConfessionSeries();

            return confessionSeries.ConfessionList;
        }

        public async Task<List<ConfessionAnswer>> GetAnsweredConfessionList(string currentUserId, Partner selectedPartner)
        {
            var confessionList = new List<ConfessionAnswer>();
            // First page: up to 8 answers for this user and partner, newest date_answered first.
            // GetMoreAnsweredConfessionList must repeat the same filters and order for the stored
            // cursor to mean the same position.
            var querySnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
               .OrderBy("date_answered", descending: true)
               .WhereEqualsTo("user_id", currentUserId)
               .WhereEqualsTo("partner_id", selectedPartner.ID)
               .LimitTo(8)
               .GetDocumentsAsync()
               .ConfigureAwait(false);

            if (!querySnapshot.IsEmpty)
            {
                confessionList = querySnapshot.ToObjects<ConfessionAnswer>().ToList();
                // Because the order is descending, the last document is the oldest on this page,
                // and it becomes the cursor for the next page.
                LastAnsweredConfession = querySnapshot.Documents.Last();
            }

            return confessionList;
        }

        public async Task<List<ConfessionAnswer>> GetMoreAnsweredConfessionList(string currentUserId, Partner selectedPartner)
        {
            var confessionList = new List<ConfessionAnswer>();
            // Same query as the first page plus StartAfter, so each call returns the next 8 older
            // answers. Example: with 20 answers, the first call gives 1–8, then calls here give
            // 9–16, then 17–20, then an empty list while the cursor stays on the 20th.
            var querySnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
               .OrderBy("date_answered", descending: true)
               .WhereEqualsTo("user_id", currentUserId)
               .WhereEqualsTo("partner_id", selectedPartner.ID)
               .StartAfter(LastAnsweredConfession)
               .LimitTo(8)
               .GetDocumentsAsync()
               .ConfigureAwait(false);

            if (!querySnapshot.IsEmpty)
            {
                confessionList = querySnapshot.ToObjects<ConfessionAnswer>().ToList();
                LastAnsweredConfession = querySnapshot.Documents.Last();
            }

            return confessionList;
        }

        /// <summary>
        /// Queues the new answer, a metadata entry, a counter increment and, optionally, a
        /// community answer into one batch and commits them together. The community duplicate
        /// lookup is an ordinary read made before the commit.
        /// </summary>
        public async Task<ConfessionAnswer> SaveAnswer(ConfessionAnswer confessionAnswer, bool saveCommunityAnswer)
        {
            var batch = _firestore.CreateBatch();

            var userRef = _firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(confessionAnswer.UserId);

            // add the ConfessionAnswerCQA to firebase
            var answerRef = _firestore.GetCollection(ConfessionAnswer.CollectionPath).CreateDocument();
            // The generated id is copied into the object before SetData, so the stored answer
            // carries its own id. The migration and DeleteConfessionsByPartnerId rebuild document
            // references from that Id.
            confessionAnswer.Id = answerRef.Id;
            batch.SetData(answerRef, confessionAnswer);

            var confessionUserMetadata = _firestore.GetCollection(ConfessionUserMetadata.CollectionPath).GetDocument(confessionAnswer.UserId);
            // ArrayUnion adds the order and partner pair only if an equal element is not already
            // in the array, so answering the same confession again for the same partner keeps a
            // single entry. UpdateData needs the metadata document to exist, and
            // GetConfessionUserMetadata creates it when it finds it missing.
            batch.UpdateData(confessionUserMetadata, "answered_confessions_by_partner", FieldValue.ArrayUnion(new AnsweredConfession
            {
                ConfessionOrder = confessionAnswer.ConfessionOrder,
                PartnerId = confessionAnswer.PartnerId
            }));

            // The count rises by one on every save, including a repeat answer whose metadata entry
            // ArrayUnion did not add.
            batch.UpdateData(userRef, "metadata.confession_count", FieldValue.Increment(1));

            // check to see if this cqa is already in the db cqa
            if (saveCommunityAnswer)
            {
                var strippedAnswer = Regex.Replace(confessionAnswer.Answer, "[^A-Za-z]", string.Empty).ToLower();
                var existingAnswerSnapshot = await _firestore.GetCollection(CommunityConfessionAnswer.CollectionPath)
                    .WhereEqualsTo("stripped_answer", strippedAnswer)
                    .WhereEqualsTo("confession_order", confessionAnswer.ConfessionOrder)
                    .GetDocumentsAsync()
                    .ConfigureAwait(false);

                // A community answer is added only when none with the same stripped text exists
                // for this confession order. Otherwise the personal answer is still saved, but
                // nothing is added to the community collection.
                if (existingAnswerSnapshot.IsEmpty)
                {
                    // save the answer to the communityConfessionAnswers collection
                    var communityAnswerRef = _firestore.GetCollection(CommunityConfessionAnswer.CollectionPath).CreateDocument();

                    // Stores both the original text and the stripped key. DateAnswered uses the
                    // local clock and Rank starts at 0.
                    var communityConfession = new CommunityConfessionAnswer
                    {
                        Answer = confessionAnswer.Answer,
                        StrippedAnswer = strippedAnswer,
                        ConfessionOrder = confessionAnswer.ConfessionOrder,
                        DateAnswered = DateTime.Now,
                        Rank = 0
                    };

                    batch.SetData(communityAnswerRef, communityConfession);
                }
            }

            // A failed commit applies none of the queued writes. The same instance that was passed
            // in is returned, now with Id set.
            await batch.CommitAsync().ConfigureAwait(false);

            return confessionAnswer;
        }

        public async Task<ConfessionUserMetadataCombined> GetConfessionUserMetadata(string userId, Partner selectedPartner)
        {
            var getCurrentUserMetadataTask = _firestore.GetCollection(ConfessionUserMetadata.CollectionPath).GetDocument(userId).GetDocumentAsync();
            var getPartnerMetadataTask = _firestore.GetCollection(ConfessionUserMetadata.CollectionPath).GetDocument(selectedPartner.UserId).GetDocumentAsync();

            // Both metadata reads run at once. WhenAll returns results in argument order, so index
            // 0 is the current user and index 1 the partner.
            var metadataReferences = await Task.WhenAll(getCurrentUserMetadataTask, getPartnerMetadataTask)
                                               .ConfigureAwait(false);
            var combinedMetadata = new ConfessionUserMetadataCombined();

            var currentUserMetadataReference = metadataReferences[0];
            var currentUserMetadata = new ConfessionUserMetadata();

            // A missing current-user document is created empty here, so later UpdateData calls
            // against it, such as in SaveAnswer and UnlockConfessions, have a document to update.
            // The partner's document is never created by this method.
            if (currentUserMetadataReference.Exists == false)
            {
                // create the user metadata
                await _firestore.GetCollection(ConfessionUserMetadata.CollectionPath)
                             .GetDocument(userId)
                             .SetDataAsync(new ConfessionUserMetadata())
                             .ConfigureAwait(false);

                combinedMetadata.CurrentUserMetadata = new ConfessionUserMetadata();
            }
            else
            {
                currentUserMetadata = currentUserMetadataReference.ToObject<ConfessionUserMetadata>();

                // Older metadata kept only a flat list of confession orders. When that list has
                // entries and the by-partner list is empty, every old order is paired with the
                // currently selected partner. Example: AnsweredConfessions [3, 7] with partner ID
                // P becomes [{3, P}, {7, P}].
                if (currentUserMetadata.AnsweredConfessions.Count > 0 &&
                    currentUserMetadata.AnsweredConfessionsByPartner.Count == 0)
                {
                    //update old metadata
                    var oldAnsweredConfessions = new List<AnsweredConfession>();
                    foreach (var answeredConfession in currentUserMetadata.AnsweredConfessions)
                    {
                        oldAnsweredConfessions.Add(new AnsweredConfession()
                        {
                            ConfessionOrder = answeredConfession,
                            PartnerId = selectedPartner.ID
                        });
                    }
                    currentUserMetadata.AnsweredConfessionsByPartner = oldAnsweredConfessions;

                    // The converted list is written back before the answers are rewritten. Once it
                    // is stored non-empty, this branch no longer runs for this user.
                    await _firestore.GetCollection(ConfessionUserMetadata.CollectionPath)
                                    .GetDocument(userId)
                                    .UpdateDataAsync(currentUserMetadata)
                                    .ConfigureAwait(false);


                    // update old cqa after metadata
                    var answeredConfessionList = new List<ConfessionAnswer>();
                    // Fetches every answer by this user, whatever partner_id it had. Each one is
                    // tagged with the selected partner's ID and rewritten in one batch using its
                    // stored Id.
                    var answeredConfessionSnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
                       .OrderBy("date_answered", descending: true)
                       .WhereEqualsTo("user_id", userId)
                       .GetDocumentsAsync()
                       .ConfigureAwait(false);
                    answeredConfessionList = answeredConfessionSnapshot.ToObjects<ConfessionAnswer>().ToList();

                    foreach (var answer in answeredConfessionList)
                    {
                        answer.PartnerId = selectedPartner.ID;
                    }

                    var batch = _firestore.CreateBatch();
                    foreach (var answer in answeredConfessionList)
                    {
                        var confessionAnswerReference = _firestore.GetCollection(ConfessionAnswer.CollectionPath).GetDocument(answer.Id);
                        batch.UpdateData(confessionAnswerReference, answer);
                    }

                    await batch.CommitAsync().ConfigureAwait(false);
                }

                // Filtering happens after the writes and only on the returned object. The stored
                // document keeps entries for all partners, while the caller sees only this
                // partner's.
                currentUserMetadata.AnsweredConfessionsByPartner.RemoveAll(x => x.PartnerId != selectedPartner.ID);
                combinedMetadata.CurrentUserMetadata = currentUserMetadata;
            }

            var selectedPartnerMetadataReference = metadataReferences[1];
            // A missing partner document is reported as an empty metadata object, and nothing is
            // written.
            if (selectedPartnerMetadataReference.Exists == false)
            {
                combinedMetadata.SelectedPartnerMetadata = new ConfessionUserMetadata();
            }
            else
            {
                var selectedPartnerMetadata = selectedPartnerMetadataReference.ToObject<ConfessionUserMetadata>();

                // Same conversion for the partner's data, but the partner's entries and answers
                // are tagged with selectedPartner.CurrentUserDocumentId, the value
                // GetPartnerAnswer filters on.
                if (selectedPartnerMetadata.AnsweredConfessions.Count > 0 &&
                    selectedPartnerMetadata.AnsweredConfessionsByPartner.Count == 0)
                {
                    //update old metadata
                    var oldAnsweredConfessions = new List<AnsweredConfession>();
                    foreach (var answeredConfession in selectedPartnerMetadata.AnsweredConfessions)
                    {
                        oldAnsweredConfessions.Add(new AnsweredConfession()
                        {
                            ConfessionOrder = answeredConfession,
                            PartnerId = selectedPartner.CurrentUserDocumentId
                        });
                    }
                    selectedPartnerMetadata.AnsweredConfessionsByPartner = oldAnsweredConfessions;

                    await _firestore.GetCollection(ConfessionUserMetadata.CollectionPath)
                                    .GetDocument(selectedPartner.UserId)
                                    .UpdateDataAsync(selectedPartnerMetadata)
                                    .ConfigureAwait(false);



                    // update old cqa after metadata
                    var answeredConfessionList = new List<ConfessionAnswer>();
                    var answeredConfessionSnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
                       .OrderBy("date_answered", descending: true)
                       .WhereEqualsTo("user_id", selectedPartner.UserId)
                       .GetDocumentsAsync()
                       .ConfigureAwait(false);
                    answeredConfessionList = answeredConfessionSnapshot.ToObjects<ConfessionAnswer>().ToList();

                    foreach (var confessionAnswer in answeredConfessionList)
                    {
                        confessionAnswer.PartnerId = selectedPartner.CurrentUserDocumentId;
                    }

                    var batch = _firestore.CreateBatch();
                    foreach (var answer in answeredConfessionList)
                    {
                        var confessionAnswerReference = _firestore.GetCollection(ConfessionAnswer.CollectionPath).GetDocument(answer.Id);
                        batch.UpdateData(confessionAnswerReference, answer);
                    }

                    await batch.CommitAsync().ConfigureAwait(false);
                }

                // Keeps only the partner's entries whose PartnerId equals CurrentUserDocumentId.
                selectedPartnerMetadata.AnsweredConfessionsByPartner.RemoveAll(x => x.PartnerId != selectedPartner.CurrentUserDocumentId);
                combinedMetadata.SelectedPartnerMetadata = selectedPartnerMetadata;
            }

            return combinedMetadata;
        }

        /// <summary>
        /// Finds the partner's answer to one confession order within this relationship. If several
        /// match, the first document is used; with none, a new empty ConfessionAnswer is returned
        /// instead of null.
        /// </summary>
        public async Task<ConfessionAnswer> GetPartnerAnswer(string partnerUserId, Partner selectedPartner, int order)
        {
            var answeredConfessionSnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
               .WhereEqualsTo("confession_order", order)
               .WhereEqualsTo("user_id", partnerUserId)
               .WhereEqualsTo("partner_id", selectedPartner.CurrentUserDocumentId)
               .GetDocumentsAsync()
               .ConfigureAwait(false);

            if (!answeredConfessionSnapshot.IsEmpty)
            {
                return answeredConfessionSnapshot.Documents.First().ToObject<ConfessionAnswer>();
            }

            return new ConfessionAnswer();
        }

        public async Task<List<Confession>> UnlockConfessions(string currentUserId, int numOfUnlockedConfessions, int totalNumOfAchievements)
        {
            var unlockedConfessionSnapshot = await _firestore.GetCollection(ConfessionSeries.CollectionPath)
                .GetDocument("unlockable")
                .GetDocumentAsync()
                .ConfigureAwait(false);

            var unlockedConfessionList = new List<Confession>();

            if (unlockedConfessionSnapshot.Exists)
            {
                var unlockableConfessionSeries = unlockedConfessionSnapshot.ToObject<ConfessionSeries>();
                // Picks confessions whose Order exceeds numOfUnlockedConfessions + 1000 and takes
                // as many as the achievements not yet converted, in stored list order. Example:
                // numOfUnlockedConfessions 2 and totalNumOfAchievements 5 keep Order above 1002
                // and take at most 3. A difference of zero or less makes Take return an empty
                // list.
                unlockedConfessionList = unlockableConfessionSeries.ConfessionList
                    .Where(x => x.Order > numOfUnlockedConfessions + 1000)
                    .Take(totalNumOfAchievements - numOfUnlockedConfessions).ToList();

                var confessionUserMetadata = _firestore.GetCollection(ConfessionUserMetadata.CollectionPath).GetDocument(currentUserId);

                var batch = _firestore.CreateBatch();
                // Each chosen confession is added to purchased_confessions by its own ArrayUnion
                // update on the same document, and all are committed together. An empty selection
                // commits an empty batch.
                foreach (var confession in unlockedConfessionList)
                {
                    batch.UpdateData(confessionUserMetadata, "purchased_confessions", FieldValue.ArrayUnion(confession));
                }

                await batch.CommitAsync().ConfigureAwait(false);

                return unlockedConfessionList;
            }

            // Without the "unlockable" document nothing is written and an empty list is returned.
            return new List<Confession>();
        }

        public async Task<List<CommunityConfessionAnswer>> GetCommunityConfessionAnswers(int confessionOrder, DateTimeOffset? lastAnsweredDate)
        {
            List<CommunityConfessionAnswer> answeredConfessionList;
            // A null date fetches the 10 newest community answers for the confession. Otherwise
            // StartAfter resumes after that date_answered value, so the caller passes the date of
            // the last answer it already holds to get the next 10 older ones.
            if (lastAnsweredDate == null)
            {
                var answeredConfessionSnapshot = await _firestore.GetCollection(CommunityConfessionAnswer.CollectionPath)
                    .OrderBy("date_answered", descending: true)
                    .WhereEqualsTo("confession_order", confessionOrder)
                    .LimitTo(10)
                    .GetDocumentsAsync()
                    .ConfigureAwait(false);

                answeredConfessionList = answeredConfessionSnapshot.ToObjects<CommunityConfessionAnswer>().ToList();
            }
            else
            {
                var answeredConfessionSnapshot = await _firestore.GetCollection(CommunityConfessionAnswer.CollectionPath)
                    .OrderBy("date_answered", descending: true)
                    .StartAfter(lastAnsweredDate.Value)
                    .WhereEqualsTo("confession_order", confessionOrder)
                    .LimitTo(10)
                    .GetDocumentsAsync()
                    .ConfigureAwait(false);

                answeredConfessionList = answeredConfessionSnapshot.ToObjects<CommunityConfessionAnswer>().ToList();
            }

            return answeredConfessionList;
        }

        public async Task DeleteConfessionsByPartnerId(string userId, Partner selectedPartner)
        {
            // get the answered confession of the partner
            var answeredConfessionSnapshot = await _firestore.GetCollection(ConfessionAnswer.CollectionPath)
                .WhereEqualsTo("user_id", userId)
                .WhereEqualsTo("partner_id", selectedPartner.ID)
                .GetDocumentsAsync()
                .ConfigureAwait(false);

            // Deletes, in one batch, every answer this user saved for the given partner, each
            // addressed through its Id. Metadata entries and confession_count are left unchanged;
            // with no matches an empty batch is committed.
            var answeredConfessionList = answeredConfessionSnapshot.ToObjects<ConfessionAnswer>().ToList();

            var batch = _firestore.CreateBatch();
            foreach (var answeredConfession in answeredConfessionList)
            {
                var confessionAnswerReference = _firestore.GetCollection(ConfessionAnswer.CollectionPath).GetDocument(answeredConfession.Id);
                batch.DeleteDocument(confessionAnswerReference);
            }

            await batch.CommitAsync().ConfigureAwait(false);
        }
    }
}
