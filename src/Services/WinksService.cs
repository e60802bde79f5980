/*
 * Keeps wink messages between two users in sync between a Firestore collection and a local SQLite
 * cache. GetWinksList is the main entry. It first prunes messages older than 14 days from both
 * stores. It then downloads either everything or only newer received messages, depending on the
 * cache, and returns the cached conversation in send order. Every downloaded wink has its server
 * timestamp copied into DateSent and into separate seconds and nanoseconds columns, which later
 * rebuild an exact Timestamp cursor. Local queries select rows by the partner id in either the
 * sender or the receiver column.
 */
using Plugin.CloudFirestore;
using ZenroTix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace ZenroTix.Services
{
    public class WinksService : IWinksService
    {
        /// <summary>
        /// Taken from the plugin's shared instance in the constructor rather than injected like the
        /// other two dependencies.
        /// </summary>
        readonly IFirestore _firestore;
        readonly IQuestionnaireService _questionnaireService;
        readonly ISqliteDatabase<Wink> _localWinksDatabase;

        public WinksService(ISqliteDatabase<Wink> localWinksDatabase, IQuestionnaireService questionnaireService)
        {
            _firestore = CrossCloudFirestore.Current.Instance;
            _questionnaireService = questionnaireService;
            _localWinksDatabase = localWinksDatabase;
        }

        /// <summary>
        /// Removes the given old winks from Firestore in one batch while it also deletes the
        /// partner's cached rows from before the 14-day cutoff. If either task fails, the awaited
        /// WhenAll throws.
        /// </summary>
        async Task DeleteOldWinksAsync (List<Wink> oldWinksList, string partnerUserId)
        {
            var batch = _firestore.CreateBatch();

            foreach (var oldWink in oldWinksList)
            {
                var docRef = _firestore.GetCollection(Wink.CollectionPath).GetDocument(oldWink.ID);
                batch.DeleteDocument(docRef);
            }

            var firestoreTask = batch.CommitAsync();
            // The cutoff is worked out again here from the current time, in the same way as in
            // GetWinksList.
            var databaseTask = DeleteOldLocalWinks(partnerUserId, DateTime.Now.AddDays(-14));

            await Task.WhenAll(new[] { firestoreTask, databaseTask }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the whole cached conversation with the partner, oldest first, after pruning and
        /// downloading. Only received messages are fetched once a cache exists, so sent messages
        /// reach the cache through SaveWink or the first full download.
        /// </summary>
        public async Task<List<Wink>> GetWinksList(string currentUserId, string partnerUserId)
        {
            // A wink is old when sent more than 14 days ago; if now is the 20th, anything sent
            // before the 6th at the same clock time counts.
            var oldWinksList = await GetOldLocalWinksList(partnerUserId, DateTime.Now.AddDays(-14)).ConfigureAwait(false);

            if (oldWinksList.Count > 0)
            {
                try
                {
                    // A failed prune is logged with the user id and the old count and does not
                    // stop loading the list.
                    await DeleteOldWinksAsync(oldWinksList, partnerUserId).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CrossFirebaseCrashlytics.Current.LogException(ex);
                    CrossFirebaseCrashlytics.Current.LogException(new Exception("UserId: " + currentUserId + "|Old Local Wink Count: " + oldWinksList.Count));
                }
            }

            // Read after pruning, so a cache holding only old messages is now empty and falls
            // through to the full download below.
            var localWinksList = await GetLocalWinksList(partnerUserId).ConfigureAwait(false);

            if (localWinksList.Count > 0)
            {
                // With no received message cached, there is no cursor, so the else branch
                // downloads every received message instead.
                if (localWinksList.Where(x => x.ToUserId == currentUserId).ToList().Count > 0)
                {
                    // The cursor is the newest cached message received, so a message received
                    // before one the current user sent later is still fetched.
                    var latestWink = localWinksList.Where(x => x.ToUserId == currentUserId).OrderByDescending(x => x.DateSent).First();
                    // Rebuilt from the stored seconds and nanoseconds rather than from DateSent,
                    // keeping full precision so the strict greater-than below leaves out the
                    // cursor message itself.
                    Timestamp timeStamp = new Timestamp(latestWink.TimestampSeconds, latestWink.TimestampNanoseconds);

                    var querySnapshot = await _firestore.GetCollection(Wink.CollectionPath).WhereEqualsTo(new FieldPath("to_user_id"), currentUserId)
                                                 .WhereEqualsTo(new FieldPath("from_user_id"), partnerUserId)
                                                 .WhereGreaterThan(new FieldPath("date_sent"), timeStamp)
                                                 .GetDocumentsAsync()
                                                 .ConfigureAwait(false);

                    if(!querySnapshot.IsEmpty)
                    {
                        var laterWinkList = querySnapshot.ToObjects<Wink>().ToList();

                        foreach (var wink in laterWinkList)
                        {
                            // Copies the server time into the local columns; without the seconds
                            // and nanoseconds, later cursors could not be rebuilt exactly.
                            wink.DateSent = wink.ServerDateSent.ToDateTime();
                            wink.TimestampSeconds = wink.ServerDateSent.Seconds;
                            wink.TimestampNanoseconds = wink.ServerDateSent.Nanoseconds;
                        }

                       await _localWinksDatabase.SaveAllAsync(laterWinkList).ConfigureAwait(false);
                    }
                }
                else
                {
                    var querySnapshot = await _firestore.GetCollection(Wink.CollectionPath).WhereEqualsTo(new FieldPath("to_user_id"), currentUserId)
                                                 .WhereEqualsTo(new FieldPath("from_user_id"), partnerUserId)
                                                 .GetDocumentsAsync()
                                                 .ConfigureAwait(false);

                    if(!querySnapshot.IsEmpty)
                    {
                        var receivedWinksList = querySnapshot.ToObjects<Wink>().ToList();

                        foreach (var wink in receivedWinksList)
                        {
                            wink.DateSent = wink.ServerDateSent.ToDateTime();
                            wink.TimestampSeconds = wink.ServerDateSent.Seconds;
                            wink.TimestampNanoseconds = wink.ServerDateSent.Nanoseconds;
                        }

                       await _localWinksDatabase.SaveAllAsync(receivedWinksList).ConfigureAwait(false);
                    }
                }

                // Reads the cache again so the result holds the newly saved messages as well as
                // the cached sent ones.
                return (await GetLocalWinksList(partnerUserId).ConfigureAwait(false)).OrderBy(x => x.DateSent).ToList();
            }

            //Received Winks
            var receivedWinksSnapshot = await _firestore.GetCollection(Wink.CollectionPath)
                                         .WhereEqualsTo(new FieldPath("to_user_id"), currentUserId)
                                         .WhereEqualsTo(new FieldPath("from_user_id"), partnerUserId)
                                         .GetDocumentsAsync()
                                         .ConfigureAwait(false);

            //Sent Winks
            var sentWinksSnapshot = await _firestore.GetCollection(Wink.CollectionPath)
                                         .WhereEqualsTo(new FieldPath("to_user_id"), partnerUserId)
                                         .WhereEqualsTo(new FieldPath("from_user_id"), currentUserId)
                                         .GetDocumentsAsync()
                                         .ConfigureAwait(false);

            // With an empty cache, both directions are downloaded, merged, stamped and saved, and
            // the merged list is returned without another local read.
            List<Wink> receivedWinkModelList = receivedWinksSnapshot.ToObjects<Wink>().ToList();
            List<Wink> sentWinkModelList = sentWinksSnapshot.ToObjects<Wink>().ToList();

            List<Wink> winksList = receivedWinkModelList.Concat(sentWinkModelList).ToList();

            foreach (var wink in winksList)
            {
                wink.DateSent = wink.ServerDateSent.ToDateTime();
                wink.TimestampSeconds = wink.ServerDateSent.Seconds;
                wink.TimestampNanoseconds = wink.ServerDateSent.Nanoseconds;
            }

            await _localWinksDatabase.SaveAllAsync(winksList).ConfigureAwait(false);
            // Sorting by DateSent interleaves the two directions into one timeline.
            return winksList.OrderBy(x => x.DateSent).ToList();
        }

        /// <summary>
        /// Returns only received messages newer than the latest cached received one, or an empty list
        /// when there is no cache, nothing new, or the query fails.
        /// </summary>
        public async Task<List<Wink>> GetLatestWinksList(string currentUserId, string partnerUserId)
        {
            var localWinksList = await GetLocalWinksList(partnerUserId).ConfigureAwait(false);

            // Requires a cached received message to use as the cursor; without one, the method
            // downloads nothing.
            if (localWinksList.Count > 0 && localWinksList.Where(x => x.ToUserId == currentUserId).ToList().Count > 0)
            {
                var latestWink = localWinksList.Where(x => x.ToUserId == currentUserId).OrderByDescending(x => x.DateSent).First();
                Timestamp timeStamp = new Timestamp(latestWink.TimestampSeconds, latestWink.TimestampNanoseconds);

                try
                {
                    var querySnapshot = await _firestore.GetCollection(Wink.CollectionPath).WhereEqualsTo(new FieldPath("to_user_id"), currentUserId)
                                             .WhereEqualsTo(new FieldPath("from_user_id"), partnerUserId)
                                             .WhereGreaterThan(new FieldPath("date_sent"), timeStamp)
                                             .GetDocumentsAsync()
                                             .ConfigureAwait(false);

                    if(!querySnapshot.IsEmpty)
                    {
                        var winkList = querySnapshot.ToObjects<Wink>().ToList();

                        foreach (var wink in winkList)
                        {
                            wink.DateSent = wink.ServerDateSent.ToDateTime();
                            wink.TimestampSeconds = wink.ServerDateSent.Seconds;
                            wink.TimestampNanoseconds = wink.ServerDateSent.Nanoseconds;
                        }

                        await _localWinksDatabase.SaveAllAsync(winkList).ConfigureAwait(false);
                        // The new messages are saved before they are returned, so the next call's
                        // cursor moves past them.
                        return winkList;
                    }
                }
                catch (Exception ex)
                {
                    // Query or save errors are only logged, and the caller gets the empty list
                    // below.
                    CrossFirebaseCrashlytics.Current.LogException(ex);
                }
            }

            return new List<Wink>();
        }

        /// <summary>
        /// Looks up wink texts for the partner's document and the category through the
        /// questionnaire service, reading its local data.
        /// </summary>
        public async Task<List<string>> GetAvailableWinks(string currentUserId, Partner selectedPartner, string categoryId)
        {
            var winkTextList = await _questionnaireService.GetLocalWinkTextListByCategoryId(selectedPartner.ID, selectedPartner.CurrentUserDocumentId, categoryId)
                                                          .ConfigureAwait(false);

            // A non-empty list is returned as is, and an empty one is replaced by a fresh empty
            // list.
            if (winkTextList.Count > 0)
            {
                return winkTextList;
            }

            return new List<string>();
        }

        /// <summary>
        /// Writes the wink to a new Firestore document with a generated id, then caches it locally.
        /// If the remote write throws, nothing is saved locally.
        /// </summary>
        public async Task SaveWink(Wink winkToSave)
        {
            var newWinkReference = _firestore.GetCollection(Wink.CollectionPath).CreateDocument();
            await newWinkReference.SetDataAsync(winkToSave).ConfigureAwait(false);
            // The id is copied only after the remote write, so the local row carries the generated
            // document id that later deletes need.
            winkToSave.ID = newWinkReference.Id;
            await _localWinksDatabase.SaveAsync(winkToSave).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes only the Firestore document; a cached copy stays in the local table until it
        /// ages out or DeleteAllWinks runs.
        /// </summary>
        public async Task DeleteWink(string winkId)
        {
            await _firestore.GetCollection(Wink.CollectionPath)
                   .GetDocument(winkId)
                   .DeleteDocumentAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Finds every wink in both directions between the two users, deletes them in one Firestore
        /// batch, and at the same time clears the partner's cached rows.
        /// </summary>
        public async Task DeleteAllWinks(string currentUserId, string selectedPartnerUserId)
        {
            //Received Winks
            var receivedWinksSnapshot = await _firestore.GetCollection(Wink.CollectionPath)
                                         .WhereEqualsTo(new FieldPath("to_user_id"), currentUserId)
                                         .WhereEqualsTo(new FieldPath("from_user_id"), selectedPartnerUserId)
                                         .GetDocumentsAsync()
                                         .ConfigureAwait(false);

            //Sent Winks
            var sentWinksSnapshot = await _firestore.GetCollection(Wink.CollectionPath)
                                         .WhereEqualsTo(new FieldPath("to_user_id"), selectedPartnerUserId)
                                         .WhereEqualsTo(new FieldPath("from_user_id"), currentUserId)
                                         .GetDocumentsAsync()
                                         .ConfigureAwait(false);


            List<Wink> receivedWinkModelList = receivedWinksSnapshot.ToObjects<Wink>().ToList();
            List<Wink> sentWinkModelList = sentWinksSnapshot.ToObjects<Wink>().ToList();
            var batch = _firestore.CreateBatch();

            foreach (var receivedWink in receivedWinkModelList)
            {
                var docRef = _firestore.GetCollection(Wink.CollectionPath).GetDocument(receivedWink.ID);
                batch.DeleteDocument(docRef);
            }

            foreach (var sentWink in sentWinkModelList)
            {
                var docRef = _firestore.GetCollection(Wink.CollectionPath).GetDocument(sentWink.ID);
                batch.DeleteDocument(docRef);
            }

            var firestoreTask = batch.CommitAsync();
            var databaseTask = DeleteAllLocalWinks(selectedPartnerUserId);

            await Task.WhenAll(new[] { firestoreTask, databaseTask }).ConfigureAwait(false);
        }

        /// <summary>
        /// Matches rows where the partner is the receiver or the sender, so both directions of the
        /// conversation come back, in table order.
        /// </summary>
        public async Task<List<Wink>> GetLocalWinksList(string partnerId)
        {
            var query = "SELECT * FROM Wink WHERE ToUserId = ? OR FromUserId = ?";
            return await _localWinksDatabase.QueryAsync(query, partnerId, partnerId).ConfigureAwait(false);
        }

        /// <summary>
        /// The same partner match, limited to rows sent strictly before the given date.
        /// </summary>
        public async Task<List<Wink>> GetOldLocalWinksList(string partnerId, DateTime dateToCheck)
        {
            var query = "SELECT * FROM Wink WHERE (ToUserId = ? OR FromUserId = ?) AND DateSent < ?";
            return await _localWinksDatabase.QueryAsync(query, partnerId, partnerId, dateToCheck).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a DELETE through the query method; callers here only await it and ignore the
        /// returned list.
        /// </summary>
        public async Task<List<Wink>> DeleteOldLocalWinks(string partnerId, DateTime dateToCheck)
        {
            var query = "DELETE FROM Wink WHERE (ToUserId = ? OR FromUserId = ?) AND DateSent < ?";
            return await _localWinksDatabase.QueryAsync(query, partnerId, partnerId, dateToCheck).ConfigureAwait(false);
        }

        public async Task<List<Wink>> DeleteAllLocalWinks(string partnerId)
        {
            var query = "DELETE FROM Wink WHERE ToUserId = ? OR FromUserId = ?";
            return await _localWinksDatabase.QueryAsync(query, partnerId, partnerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts cached winks sent by the user to any partner, not just one.
        /// </summary>
        public async Task<int> GetSentWinksCount(string currentUserId)
        {
            var query = "SELECT COUNT(*) FROM Wink WHERE FromUserId = ?";
            return await _localWinksDatabase.ExecuteCountAsync(query, currentUserId).ConfigureAwait(false);
        }
    }
}
