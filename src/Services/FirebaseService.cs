/*
 * FirebaseService keeps the signed-in user's state in reactive properties and mirrors that user's
 * Firestore data into them. The constructor wires two pipelines: each new UserId switches to a
 * snapshot stream of that user's document, which feeds CurrentFirebaseUser. Each change of
 * IsLoggedIn switches to a stream of the user's partner subcollection, which feeds
 * CurrentFirebaseUserPartnerList. Initialize restores the login from the first auth-state
 * callback. The setters and Logout push values into the same backing properties, and those writes
 * retrigger the pipelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Plugin.CloudFirestore.Extensions;
using Plugin.FirebaseAnalytics;
using Plugin.FirebaseAuth;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace ZenroTix.Services
{
    public class FirebaseService : IFirebaseService
    {
        public ReadOnlyReactivePropertySlim<bool> IsInitialized { get; }
        public ReadOnlyReactivePropertySlim<bool> IsLoggedIn { get; }
        public ReadOnlyReactivePropertySlim<string> UserId { get; }
        public ReadOnlyReactivePropertySlim<FirebaseUser> CurrentFirebaseUser { get; }
        public ReadOnlyReactivePropertySlim<List<Partner>> CurrentFirebaseUserPartnerList { get; }

        /// <summary>
        /// Each access reads the shared instance from the auth plugin, so nothing is cached here.
        /// </summary>
        public static IAuth FirebaseAuth => CrossFirebaseAuth.Current.Instance;

        private readonly IFirestore _firestore;

        /// <summary>
        /// Writable backing fields; the public read-only views are built from them in the
        /// constructor, and every state change in this class goes through these.
        /// </summary>
        private readonly ReactivePropertySlim<bool> _isInitialized = new ReactivePropertySlim<bool>(false);
        private readonly ReactivePropertySlim<bool> _isLoggedIn = new ReactivePropertySlim<bool>(false);
        private readonly ReactivePropertySlim<string> _userId = new ReactivePropertySlim<string>();
        private readonly ReactivePropertySlim<FirebaseUser> _currentFirebaseUser = new ReactivePropertySlim<FirebaseUser>();
        private readonly ReactivePropertySlim<List<Partner>> _currentFirebaseUserPartnerList = new ReactivePropertySlim<List<Partner>>();
        /// <summary>
        /// Holds the two constructor subscriptions until Close disposes them.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public FirebaseService()
        {
            _firestore = CrossCloudFirestore.Current.Instance;

            IsInitialized = _isInitialized.ToReadOnlyReactivePropertySlim(false);
            IsLoggedIn = _isLoggedIn.ToReadOnlyReactivePropertySlim(false);
            UserId = _userId.ToReadOnlyReactivePropertySlim();

            CurrentFirebaseUser = _currentFirebaseUser.ToReadOnlyReactivePropertySlim();
            CurrentFirebaseUserPartnerList = _currentFirebaseUserPartnerList.ToReadOnlyReactivePropertySlim();

            // Switch drops the previous user's document stream when the id changes, so only the
            // latest id feeds CurrentFirebaseUser; a null or empty id emits a single null, which
            // clears the user.
            UserId.Select(userId =>
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    return _firestore.GetCollection(FirebaseUser.CollectionPath)
                                     .GetDocument(userId)
                                     .AsObservable()
                                     .Select(d => d.ToObject<FirebaseUser>());
                }

                return Observable.Return<FirebaseUser>(null);

            })
            .Switch()
            .Subscribe(user =>
            {
                _currentFirebaseUser.Value = user;
            }).AddTo(_disposables);

            // The document path uses _userId.Value as read when IsLoggedIn emits, so the id must
            // be set before the flag turns true; the path then stays fixed until IsLoggedIn emits
            // again.
            IsLoggedIn.Select(isLoggedIn =>
            {
                if (isLoggedIn)
                {
                    return _firestore.GetCollection(FirebaseUser.CollectionPath)
                                     .GetDocument(_userId.Value)
                                     .GetCollection(Partner.CollectionPath)
                                     .AsObservable()
                                     .Select(d => d.ToObjects<Partner>().ToList());
                }

                return Observable.Return<List<Partner>>(null);

            })
            .Switch()
            .Subscribe(list =>
            {
                if (list != null)
                {
                    // Sorted newest first, e.g. ConnectedAt values 3, 9, 5 come out as 9, 5, 3;
                    // null from the logged-out branch passes through as null.
                    _currentFirebaseUserPartnerList.Value = list.OrderByDescending(x => x.ConnectedAt).ToList();
                }
                else
                {
                    _currentFirebaseUserPartnerList.Value = null;
                }

            }).AddTo(_disposables);
        }

        /// <summary>
        /// Returns at once once initialized, so repeated calls do no auth or Firestore work.
        /// </summary>
        public async Task Initialize()
        {
            if (IsInitialized.Value)
            {
                return;
            }

            IListenerRegistration registration = null;

            try
            {
                // TrySetResult lets only the first auth callback settle the task, since the
                // listener can fire again later; a signed-out state yields a null uid.
                var tcs = new TaskCompletionSource<string>();
                registration = FirebaseAuth.AddAuthStateChangedListener(auth => tcs.TrySetResult(auth?.CurrentUser?.Uid));
                var userId = await tcs.Task.ConfigureAwait(false);
                if (userId != null)
                {
                    var document = await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                          .GetDocument(userId)
                                          .GetDocumentAsync()
                                          .ConfigureAwait(false);
                    // An auth user with no Firestore document leaves UserId and IsLoggedIn
                    // unchanged, so that user is treated as logged out.
                    if (document.Exists)
                    {
                        // The id is set before the flag because the partner pipeline reads
                        // _userId.Value at the moment IsLoggedIn turns true.
                        _userId.Value = userId;
                        _isLoggedIn.Value = true;
                    }
                }

                // Skipped when an exception is thrown, which leaves IsInitialized false, so a
                // later call retries; the listener is then removed in the catch.
                registration?.Remove();
                // Set even when no user was found, so later calls return early until Logout or
                // SetIsInitialized(false) clears it.
                _isInitialized.Value = true;
            }
            catch (Exception e)
            {
                registration?.Remove();
                CrossFirebaseCrashlytics.Current.LogException(e);
            }
        }

        /// <summary>
        /// ArrayUnion adds only values not already in the "achievements" array, e.g. [2, 5] on an
        /// existing [5] gives [5, 2]; arrays longer than four or empty write nothing. The target
        /// document is the current _userId.Value.
        /// </summary>
        public async Task AddAchievement(int[] achievementTypes)
        {
            if (achievementTypes.Length == 1)
            {
                await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                .GetDocument(_userId.Value)
                                .UpdateDataAsync(new FieldPath(new[] { "achievements" }),
                                                 FieldValue.ArrayUnion(new object[] { achievementTypes[0] }))
                                .ConfigureAwait(false);
            }
            else if (achievementTypes.Length == 2)
            {
                await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                .GetDocument(_userId.Value)
                                .UpdateDataAsync(new FieldPath(new[] { "achievements" }),
                                                 FieldValue.ArrayUnion(new object[] { achievementTypes[0],
                                                                                      achievementTypes[1] }))
                                .ConfigureAwait(false);
            }
            else if (achievementTypes.Length == 3)
            {
                await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                .GetDocument(_userId.Value)
                                .UpdateDataAsync(new FieldPath(new[] { "achievements" }),
                                                 FieldValue.ArrayUnion(new object[] { achievementTypes[0],
                                                                                      achievementTypes[1],
                                                                                      achievementTypes[2] }))
                                .ConfigureAwait(false);
            }
            else if (achievementTypes.Length == 4)
            {
                await _firestore.GetCollection(FirebaseUser.CollectionPath)
                                .GetDocument(_userId.Value)
                                .UpdateDataAsync(new FieldPath(new[] { "achievements" }),
                                                 FieldValue.ArrayUnion(new object[] { achievementTypes[0],
                                                                                      achievementTypes[1],
                                                                                      achievementTypes[2],
                                                                                      achievementTypes[3] }))
                                 .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Assigning a new id re-points the user-document pipeline; null clears
        /// CurrentFirebaseUser.
        /// </summary>
        public void SetUserId(string userId)
        {
            _userId.Value = userId;
        }

        /// <summary>
        /// Turning this true starts the partner stream for whatever id is set at that moment, so
        /// call SetUserId first.
        /// </summary>
        public void SetIsLoggedIn(bool isLoggedIn)
        {
            _isLoggedIn.Value = isLoggedIn;
        }

        /// <summary>
        /// Passing false lets the next Initialize call run again.
        /// </summary>
        public void SetIsInitialized(bool isInitialized)
        {
            _isInitialized.Value = isInitialized;
        }

        /// <summary>
        /// The push topic named by the user id is unsubscribed before the id is cleared. Clearing
        /// the id then nulls the user, false nulls the partner list, and false on IsInitialized
        /// allows a fresh Initialize. If any step throws, the steps after it are skipped and the
        /// exception is only logged.
        /// </summary>
        public void Logout()
        {
            try
            {
                FirebaseAuth.SignOut();
                Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Unsubscribe(_userId.Value);
                _userId.Value = null;
                _isLoggedIn.Value = false;
                _isInitialized.Value = false;
            }
            catch (Exception e)
            {
                CrossFirebaseCrashlytics.Current.LogException(e);
            }
        }

        /// <summary>
        /// Stops both constructor pipelines; the reactive properties keep their last values and can
        /// still be set.
        /// </summary>
        public void Close()
        {
            _disposables.Dispose();
        }
    }
}
