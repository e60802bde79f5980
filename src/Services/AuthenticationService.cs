/*
 * Handles Firebase sign-up and sign-in with email, Facebook and Apple, and keeps the Firestore
 * profile, push topics and session state matched to the signed-in account. Onboarding methods
 * create or sign in an account and then call AddNewUserAsync to write a user document and a first
 * partner document. Sign-up methods instead link a new credential to the account already signed
 * in, and then update only its stored email. Sign-in methods move push topics, the
 * IFirebaseService user id, the logged-in flag, and the crash and analytics ids over to the new
 * account. Facebook login returns its result through the Profile and Exception properties, which
 * an event handler sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Enums;
using ZenroTix.Models;
using Plugin.CloudFirestore;
using Plugin.FacebookClient;
using Plugin.FirebaseAnalytics;
using Plugin.FirebaseAuth;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace ZenroTix.Services
{


    /// <summary>
    /// The only state held here is the Facebook Profile and the last Facebook error. The signed-in
    /// account is read from the Firebase plugin on each access, and the session id and flags live
    /// in the injected IFirebaseService.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {



        /// <summary>
        /// Read anew on every access, so it reflects the account after each sign-in or link. It is
        /// null when nobody is signed in. GetSignUpMethod, IsUserAnonymous and ReloadUser check for
        /// that, while the linking and update methods expect a user to be set.
        /// </summary>
        public static IUser CurrentAuthUser => CrossFirebaseAuth.Current.Instance.CurrentUser;

        /// <summary>
        /// Shared plugin auth instance used for sign-in by credential, sign-in method lookup by
        /// email, and password reset requests.
        /// </summary>
        public static IAuth FirebaseAuth => CrossFirebaseAuth.Current.Instance;


        private readonly IFirestore _firestore;
        private readonly IFirebaseService _firebaseService;
        /// <summary>
        /// Profile fields requested in LoginToFacebookAsync; FacebookUserDataDelegate deserializes
        /// the JSON that comes back into FacebookProfile.
        /// </summary>
        private readonly string[] fbRequestFields = { "email", "first_name", "picture", "gender" };
        /// <summary>
        /// Read permission asked for in the same request; this email is what SignUpWithFacebook
        /// copies to Firestore.
        /// </summary>
        private readonly string[] fbPermissions = { "email" };

        public AuthenticationService(IFirebaseService firebaseService)
        {
            // Firestore comes from the plugin singleton rather than from the constructor, so only
            // IFirebaseService is injected.
            _firestore = CrossCloudFirestore.Current.Instance;
            _firebaseService = firebaseService;
        }

        /// <summary>
        /// Creates the stored profile for a newly authenticated user. It writes a user document
        /// keyed by userId with default upgrade and notification settings. It also writes one
        /// partner document in that user's subcollection, holding the onboarding nickname and
        /// gender and not yet connected to any user.
        /// </summary>
        public async Task AddNewUserAsync(string userId, string currentUserGender, string partnerNickname, string partnerGender, string email = "")
        {
            try
            {
                var document = _firestore
                    .GetCollection(FirebaseUser.CollectionPath)
                    .GetDocument(userId);

                // CreateDocument only builds a reference with a generated id under the user's
                // partner subcollection; nothing is written until the batch commits.
                var partnerEmptyDocument = _firestore
                    .GetCollection(FirebaseUser.CollectionPath)
                    .GetDocument(userId)
                    .GetCollection(Partner.CollectionPath)
                    .CreateDocument();

                // Both writes go in one batch, so the user document and its first partner are
                // stored together or not at all.
                var batch = _firestore.CreateBatch();
                var firebaseUser = new FirebaseUser
                {
                    ID = userId,
                    Email = email,
                    FirstName = string.Empty,
                    Gender = currentUserGender,
                    ConnectedToUserIdList = new List<string>(),
                    UpgradeStatus = new UpgradeStatus
                    {
                        IsUpgraded = false,
                        UpgradedByUserId = string.Empty,
                        UpgradeLevel = 0
                    },
                    NotificationSettings = new NotificationSettings
                    {
                        General = true,
                        Articles = true,
                        Questions = true,
                        Winks = true,
                        AppUpdates = true
                    }
                };

                batch.SetData(document, firebaseUser);

                var partner = new Partner
                {
                    UserId = string.Empty,

                    Nickname = partnerNickname,

                    Gender = partnerGender,

                    ProfilePicture = string.Empty,
                    IsConnected = false,
                    UpgradeStatus = new UpgradeStatus
                    {
                        IsUpgraded = false,
                        UpgradedByUserId = string.Empty,
                        UpgradeLevel = 0
                    },
                    ConnectedAt = DateTime.Now,
                    SelfUploadedPictureDefault = true
                };

                batch.SetData(partnerEmptyDocument, partner);
                await batch.CommitAsync().ConfigureAwait(false);
                // Topics are subscribed only after the commit succeeds. The user's own id is also
                // a topic, which the sign-in methods later unsubscribe and replace.
                CrossFirebasePushNotification.Current.Subscribe(new[] { "general", "new_questions", "new_articles", "app_updates", "not_upgraded", userId });
            }
            catch (Exception e)
            {
                CrossFirebaseCrashlytics.Current.LogException(e);
                // On any failure the error is logged and passed on to the caller; nothing of the
                // sign-up is stored.
                throw;
            }
        }

        /// <summary>
        /// Finishes a login for userId. It first makes sure the user has at least one partner
        /// document, then records the id and logged-in state in IFirebaseService and tags crash and
        /// analytics reports with the id. The nickname and gender matter only when no partner
        /// exists yet; with the defaults, the created partner gets empty ones.
        /// </summary>
        public async Task CompleteLogIn(string userId, string partnerNickname = "", string partnerGender = "")
        {
            await _firestore
                    .GetCollection(FirebaseUser.CollectionPath)
                    .GetDocument(userId)
                    .GetDocumentAsync()
                    .ConfigureAwait(false);

            await Task.Delay(300).ConfigureAwait(false);

            var partnerList = await _firestore
                .GetCollection(FirebaseUser.CollectionPath)
                .GetDocument(userId)
                .GetCollection(Partner.CollectionPath)
                .GetDocumentsAsync()
                .ConfigureAwait(false);

            // An existing partner list of any size is left untouched. Only an empty one gets a
            // default partner, built the same way as in AddNewUserAsync.
            if (partnerList.IsEmpty)
            {

                var partner = new Partner
                {
                    UserId = string.Empty,

                    Nickname = partnerNickname,

                    Gender = partnerGender,

                    ProfilePicture = string.Empty,
                    IsConnected = false,
                    UpgradeStatus = new UpgradeStatus
                    {
                        IsUpgraded = false,
                        UpgradedByUserId = string.Empty,
                        UpgradeLevel = 0
                    },
                    ConnectedAt = DateTime.Now,
                    SelfUploadedPictureDefault = true
                };

                 await _firestore
                    .GetCollection(FirebaseUser.CollectionPath)
                    .GetDocument(userId)
                    .GetCollection(Partner.CollectionPath)
                    .AddDocumentAsync(partner)
                    .ConfigureAwait(false);

                 // Reads the subcollection back after the add and maps each document to a Partner;
                 // the delete below uses that Partner's ID.
                 var partnerListAfterAdd = (await _firestore
                    .GetCollection(FirebaseUser.CollectionPath)
                    .GetDocument(userId)
                    .GetCollection(Partner.CollectionPath)
                    .GetDocumentsAsync()
                    .ConfigureAwait(false)).ToObjects<Partner>().ToList();


                // If the read-back holds more than one partner, the one at index 1 is deleted.
                // With 2 entries, that keeps the first in the order the query returned.
                if (partnerListAfterAdd.Count > 1)
                {
                  await _firestore
                        .GetCollection(FirebaseUser.CollectionPath)
                        .GetDocument(userId)
                        .GetCollection(Partner.CollectionPath)
                        .GetDocument(partnerListAfterAdd[1].ID)
                        .DeleteDocumentAsync().ConfigureAwait(false);
                }

	        }


            // These four calls run whether or not a partner was added. The onboarding methods set
            // none of this state themselves, and this is the step here that records it for a given
            // id.
            _firebaseService.SetUserId(userId);
            _firebaseService.SetIsLoggedIn(true);
            CrossFirebaseCrashlytics.Current.SetUserIdentifier(userId);
            CrossFirebaseAnalytics.Current.SetUserId(userId);
        }

        /// <summary>
        /// Returns the method of the first provider entry that mentions facebook or password,
        /// skipping entries that match neither. No signed-in user, or no match, gives None. For
        /// providers listed as password then facebook, the result is Email. The match is
        /// case-sensitive, unlike in GetUserSignUpMethods.
        /// </summary>
        public UserSignUpMethod GetSignUpMethod()
        {
            if (CurrentAuthUser != null)
            {
                foreach (var providerData in CurrentAuthUser.ProviderData)
                {
                    if (providerData.ProviderId.Contains("facebook"))
                    {
                        return UserSignUpMethod.Facebook;
                    }
                    if (providerData.ProviderId.Contains("password"))
                    {
                        return UserSignUpMethod.Email;
                    }
                }
            }
            
            return UserSignUpMethod.None;
        }

        public bool IsUserAnonymous()
        {
            // Having no signed-in user counts the same as an anonymous one, so this returns true
            // whenever there is no named account to report on.
            return CurrentAuthUser == null || CurrentAuthUser.IsAnonymous;
        }

        /// <summary>
        /// Asks Firebase which sign-in methods exist for an email and maps them case-insensitively
        /// to UserSignUpMethod values. Names mentioning none of facebook, password or apple are
        /// dropped, and a null answer gives an empty list. For example, the names password and
        /// apple yield Email then Apple.
        /// </summary>
        public async Task<List<UserSignUpMethod>> GetUserSignUpMethods(string email)
        {
            var providersForEmail = await FirebaseAuth.FetchSignInMethodsForEmailAsync(email).ConfigureAwait(false);

            var userSignUpMethods = new List<UserSignUpMethod>();
            if (providersForEmail != null)
            {
                foreach (var providerData in providersForEmail)
                {
                    if (providerData.ToLower().Contains("facebook"))
                    {
                        userSignUpMethods.Add(UserSignUpMethod.Facebook);
                        // The continue keeps one provider name from also matching a later check,
                        // so each name adds at most one value.
                        continue;
                    }
                    if (providerData.ToLower().Contains("password"))
                    {
                        userSignUpMethods.Add(UserSignUpMethod.Email);
                        continue;
                    }
                    if (providerData.ToLower().Contains("apple"))
                    {
                        userSignUpMethods.Add(UserSignUpMethod.Apple);
                    }
                }
            }

            return userSignUpMethods;
        }


        /// <summary>
        /// Creates a new email account, then stores its onboarding profile through AddNewUserAsync;
        /// session state is not set here. Errors from account creation, such as an email already in
        /// use, come straight from the plugin.
        /// </summary>
        public async Task SignUpWithEmailAndPasswordOnBoarding(string email, string password, string currentUserGender, string partnerNickname, string partnerGender)
        {
            var authResult = await CrossFirebaseAuth.Current.Instance.CreateUserWithEmailAndPasswordAsync(email, password).ConfigureAwait(false);
            if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid))
            {
                await AddNewUserAsync(authResult.User.Uid, currentUserGender, partnerNickname, partnerGender, email).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns the signed-in account into an email account by linking an email credential to it.
        /// The user id and its Firestore documents stay the same, and only the stored email field
        /// is updated.
        /// </summary>
        public async Task SignUpWithEmailAndPassword(string email, string password)
        {
            var emailCredential = CrossFirebaseAuth.Current.EmailAuthProvider.GetCredential(email, password);

            var authResult = await CurrentAuthUser.LinkWithCredentialAsync(emailCredential).ConfigureAwait(false);

          if (!string.IsNullOrEmpty(authResult.User.Uid))
            {
                await UpdateUserEmail(authResult.User.Uid, email).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Signs in to an existing email account and moves the session over to it. The old id's
        /// topic is dropped and the id is cleared and replaced. The new id is then subscribed and
        /// set for crash and analytics reports. With shouldLogOut false, the logged-in flag is not
        /// touched and keeps its previous value.
        /// </summary>
        public async Task SignInWithEmailAndPassword(string email, string password, bool shouldLogOut = true)
        {
            var emailCredential = CrossFirebaseAuth.Current.EmailAuthProvider.GetCredential(email, password);

            var authResult = await FirebaseAuth.SignInWithCredentialAsync(emailCredential).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(authResult.User.Uid))
            {
              // Reads the id stored in IFirebaseService before it is replaced, so this drops the
              // previous account's topic.
              CrossFirebasePushNotification.Current.Unsubscribe(_firebaseService.UserId.Value);
              _firebaseService.SetUserId(null);
              if (shouldLogOut)
              {
                    _firebaseService.SetIsLoggedIn(false);
              }
             

              _firebaseService.SetUserId(authResult.User.Uid);

              if (shouldLogOut)
              {
                    _firebaseService.SetIsLoggedIn(true);
              }
              
              CrossFirebasePushNotification.Current.Subscribe(authResult.User.Uid);
              CrossFirebaseCrashlytics.Current.SetUserIdentifier(authResult.User.Uid);
              CrossFirebaseAnalytics.Current.SetUserId(authResult.User.Uid);

            }

        }

        /// <summary>
        /// Links a Facebook credential to the signed-in account and copies the profile email, if
        /// there is one, into Firestore. If Firebase says the Facebook account is already linked,
        /// it falls back to a plain Facebook sign-in, which switches the session to that account.
        /// Other auth errors are rethrown.
        /// </summary>
        public async Task SignUpWithFacebook(string accessToken, FacebookProfile facebookProfile)
        {

            try
            {
                var facebookCredential = CrossFirebaseAuth.Current.FacebookAuthProvider.GetCredential(accessToken);

                var authResult = await CurrentAuthUser.LinkWithCredentialAsync(facebookCredential).ConfigureAwait(false);

                if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid) && !string.IsNullOrEmpty(facebookProfile.Email))
                {
                    await UpdateUserEmail(authResult.User.Uid, facebookProfile.Email).ConfigureAwait(false);
                }
            }
            catch (FirebaseAuthException e)
            {
                // This case is found by the wording of the error message, not by ErrorType as in
                // SignUpWithAppleFirebase, so it depends on the message text the plugin reports.
                if (e.Message.ToLower().Contains("already been linked"))
                {
                    await SignInWithFacebook(accessToken).ConfigureAwait(false);
                }
                else
                {
                    throw e;
                }
                
            }
           
        }

        /// <summary>
        /// Performs the same session switch as SignInWithEmailAndPassword with shouldLogOut true,
        /// but for a Facebook access token. A null result or an empty uid leaves every setting as
        /// it was.
        /// </summary>
        public async Task SignInWithFacebook(string accessToken)
        {
            var facebookCredential = CrossFirebaseAuth.Current.FacebookAuthProvider.GetCredential(accessToken);

            var authResult = await FirebaseAuth.SignInWithCredentialAsync(facebookCredential).ConfigureAwait(false);

            if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid))
            {
                CrossFirebasePushNotification.Current.Unsubscribe(_firebaseService.UserId.Value);
                _firebaseService.SetUserId(null);
                _firebaseService.SetIsLoggedIn(false);
                _firebaseService.SetUserId(authResult.User.Uid);
                _firebaseService.SetIsLoggedIn(true);
                CrossFirebasePushNotification.Current.Subscribe(authResult.User.Uid);
                CrossFirebaseCrashlytics.Current.SetUserIdentifier(authResult.User.Uid);
                CrossFirebaseAnalytics.Current.SetUserId(authResult.User.Uid);
            }

        }

        /// <summary>
        /// Signs in with Facebook and then writes a fresh profile through AddNewUserAsync, whose
        /// set replaces any existing user document with the defaults. Session state is left for
        /// CompleteLogIn.
        /// </summary>
        public async Task SignInWithFacebookOnBoarding(string accessToken, string email, string currentUserGender, string partnerNickname, string partnerGender)
        {
            var facebookCredential = CrossFirebaseAuth.Current.FacebookAuthProvider.GetCredential(accessToken);

            var authResult = await FirebaseAuth.SignInWithCredentialAsync(facebookCredential).ConfigureAwait(false);

            if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid))
            {
                await AddNewUserAsync(authResult.User.Uid, currentUserGender, partnerNickname, partnerGender, email).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Apple counterpart of SignInWithFacebook. It builds an OAuth credential for the Apple
        /// provider from the tokens that SignInAppleAsync returns.
        /// </summary>
        public async Task SignInWithAppleFirebase(string idToken, string accessToken)
        {
            var appleCredential = CrossFirebaseAuth.Current.OAuthProvider.GetCredential("apple.com", idToken, accessToken);

            var authResult = await FirebaseAuth.SignInWithCredentialAsync(appleCredential).ConfigureAwait(false);

            if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid))
            {
                CrossFirebasePushNotification.Current.Unsubscribe(_firebaseService.UserId.Value);
                _firebaseService.SetUserId(null);
                _firebaseService.SetIsLoggedIn(false);
                _firebaseService.SetUserId(authResult.User.Uid);
                _firebaseService.SetIsLoggedIn(true);
                CrossFirebasePushNotification.Current.Subscribe(authResult.User.Uid);
                CrossFirebaseCrashlytics.Current.SetUserIdentifier(authResult.User.Uid);
                CrossFirebaseAnalytics.Current.SetUserId(authResult.User.Uid);
            }

        }

        /// <summary>
        /// Apple counterpart of SignInWithFacebookOnBoarding, with the same profile write and no
        /// session state.
        /// </summary>
        public async Task SignInWithAppleFirebaseOnBoarding(string idToken, string accessToken, string email, string currentUserGender, string partnerNickname, string partnerGender)
        {
            var appleCredential = CrossFirebaseAuth.Current.OAuthProvider.GetCredential("apple.com", idToken, accessToken);

            var authResult = await FirebaseAuth.SignInWithCredentialAsync(appleCredential).ConfigureAwait(false);

            if (authResult != null && !string.IsNullOrEmpty(authResult.User.Uid))
            {
                await AddNewUserAsync(authResult.User.Uid, currentUserGender, partnerNickname, partnerGender, email).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Links an Apple credential to the signed-in account and stores the email if one is given.
        /// When Firebase reports that the credential is already in use, it signs in to that Apple
        /// account instead through SignInWithAppleFirebase.
        /// </summary>
        public async Task SignUpWithAppleFirebase(string idToken, string accessToken, string email)
        {
            try
            {
                var appleCredential = CrossFirebaseAuth.Current.OAuthProvider.GetCredential("apple.com", idToken, accessToken);

                var authResult = await CurrentAuthUser.LinkWithCredentialAsync(appleCredential).ConfigureAwait(false);

                if (!string.IsNullOrEmpty(email))
                {
                    await UpdateUserEmail(authResult.User.Uid, email).ConfigureAwait(false);
                }
               
            }
            catch (FirebaseAuthException e)
            {
                if (e.ErrorType == ErrorType.CredentialAlreadyInUse)
                {
                    await SignInWithAppleFirebase(idToken, accessToken).ConfigureAwait(false);
                }
                else
                {
                    throw e;
                }

            }
        }

        /// <summary>
        /// Sends a verification email for the signed-in account, with a link that opens outside the
        /// app. Any failure, including having no signed-in user, is reported as false instead of
        /// being thrown.
        /// </summary>
        public async Task<bool> SendVerificationEmail()
        {
            try
            {
                var actionCodeSettings = new ActionCodeSettings
                {
                    HandleCodeInApp = false,
                    Url = "http://www.app-site.example/verifyemail",
                    IosBundleId = "com.DRADETRA.ZenroTix"

                };

                // The true argument asks Firebase to offer the Android app for install when the
                // link is opened on a device that lacks it.
                actionCodeSettings.SetAndroidPackageName("com.DRADETRA.ZenroTix", true, "4.0");
                await CurrentAuthUser.SendEmailVerificationAsync(actionCodeSettings).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the signed-in account from Firebase, for example to see a newly verified
        /// email. It returns false without any call when no one is signed in.
        /// </summary>
        public async Task<bool> ReloadUser()
        {
            if (CurrentAuthUser != null)
            {
                await CurrentAuthUser.ReloadAsync().ConfigureAwait(false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike SendVerificationEmail, this needs no signed-in user. The settings are built
        /// outside the try, so only errors from the send itself turn into false.
        /// </summary>
        public async Task<bool> SendResetPasswordEmail(string email)
        {
            var actionCodeSettings = new ActionCodeSettings
            {
                HandleCodeInApp = false,
                Url = "https://www.app-site.example/passwordreset.html",
                IosBundleId = "com.DRADETRA.ZenroTix"

            };

            actionCodeSettings.SetAndroidPackageName("com.DRADETRA.ZenroTix", true, "4.0");

            try
            {
                await FirebaseAuth.SendPasswordResetEmailAsync(email, actionCodeSettings).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Changes the email in Firebase Auth only; the Firestore copy is changed separately
        /// through UpdateUserEmail. Two error types become plain exceptions with user-facing text,
        /// and any other auth error is rethrown.
        /// </summary>
        public async Task<bool> UpdateEmailAddress(string email)
        {
            try
            {
                await CurrentAuthUser.UpdateEmailAsync(email).ConfigureAwait(false);

                return true;
            }
            catch (FirebaseAuthException e)
            {
                if (e.ErrorType == ErrorType.CredentialAlreadyInUse)
                {
                    throw new Exception("A user already exists with that email address. Use a different email address");
                }
                else if (e.ErrorType == ErrorType.RequiresRecentLogin)
                {
                    // Firebase asks for a recent sign-in before an email change on an older
                    // session. The caller gets only this short message and has to sign the user in
                    // again before retrying.
                    throw new Exception("Login required");
                }
                else
                {
                    throw e;
                }
            }
          
        }

        /// <summary>
        /// Updates only the email field of the user document and keeps the other fields. Unlike a
        /// set, an update needs the document to exist already.
        /// </summary>
        public async Task UpdateUserEmail(string userId, string email)
        {
            await _firestore
                  .GetCollection(FirebaseUser.CollectionPath)
                  .GetDocument(userId)
                  .UpdateDataAsync(new FieldPath("email"), email)
                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Acts on the signed-in account, and any error from Firebase reaches the caller unchanged.
        /// </summary>
        public async Task UpdatePassword(string password)
        {
            await CurrentAuthUser.UpdatePasswordAsync(password).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs Apple sign-in and returns its tokens, email and name. iOS 13 and later use the
        /// native dialog, and every other platform uses the web flow that returns through the app's
        /// callback scheme. If the authenticator returns null, every field stays null; email and
        /// name are set only when Apple supplies them.
        /// </summary>
        public async Task<AppleAccount> SignInAppleAsync()
        {
            var appleAccount = new AppleAccount();
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 13)
            {
                var auth = await AppleSignInAuthenticator.AuthenticateAsync(new AppleSignInAuthenticator.Options
                {
                    IncludeEmailScope = true,
                    IncludeFullNameScope = true
                });

                appleAccount.IdToken = auth?.IdToken;
                appleAccount.AccessToken = auth?.AccessToken;
                appleAccount.Email = auth?.Get("email");
                appleAccount.Name = auth?.Get("name");

            }
            else
            {
                var authUrl = new Uri("https://appleid.apple.com/auth/authorize");
                var callbackUrl = new Uri("zenrotix://");
                var auth = await WebAuthenticator.AuthenticateAsync(authUrl, callbackUrl);

                appleAccount.IdToken = auth?.IdToken;
                appleAccount.AccessToken = auth?.AccessToken;
                appleAccount.Email = auth?.Get("email");
                appleAccount.Name = auth?.Get("name");
            }

            return appleAccount;
            
        }

        /// <summary>
        /// Set by FacebookUserDataDelegate when a request completes. It keeps the last profile, so
        /// a failed login leaves an earlier one in place.
        /// </summary>
        public FacebookProfile Profile { get; set; }

        public IFacebookClient AccessData => CrossFacebookClient.Current;

        /// <summary>
        /// Carries an error raised inside the event handler back to LoginToFacebookAsync, which
        /// clears it at the start of each call.
        /// </summary>
        private Exception Exception { get; set; }

        /// <summary>
        /// Starts a fresh Facebook login, logging out first if the client already has a session,
        /// and then requests the profile. The result arrives through Profile, and a failure is
        /// rethrown as the handler's exception.
        /// </summary>
        public async Task LoginToFacebookAsync()
        {
            try
            {
                Exception = null;

                if (CrossFacebookClient.Current.IsLoggedIn)
                {
                    CrossFacebookClient.Current.Logout();
                }

                // The handler is attached on each call and detaches itself, or is detached below
                // when the request throws. The Exception it sets is checked right after the
                // await, so it has to have fired by then for an error to be raised here.
                CrossFacebookClient.Current.OnUserData += FacebookUserDataDelegate;
                await CrossFacebookClient.Current.RequestUserDataAsync(fbRequestFields, fbPermissions, FacebookPermissionType.Read).ConfigureAwait(false);
                if (Exception != null)
                    throw Exception;
            }
            catch (Exception e)
            {
                CrossFacebookClient.Current.OnUserData -= FacebookUserDataDelegate;
                throw e;
            }

        }

        /// <summary>
        /// Turns the Facebook response into Profile, or into an exception stored for
        /// LoginToFacebookAsync; no exception leaves the handler. Statuses other than the three
        /// handled leave Profile and Exception unchanged. A null argument returns before detaching,
        /// so the handler stays attached.
        /// </summary>
        private void FacebookUserDataDelegate(object sender, FBEventArgs<string> e)
        {
            if (e == null) return;
            try
            {
                switch (e.Status)
                {
                    case FacebookActionStatus.Completed:
                        var facebookProfile = JsonConvert.DeserializeObject<FacebookProfile>(e.Data);
                        Profile = facebookProfile;
                        break;
                    case FacebookActionStatus.Error:
                        CrossFirebaseCrashlytics.Current.Log(e.Message);
                        throw new FacebookUserServiceException("", "Error", "Unfortunately an error has occured. Please try to login again!");
                    case FacebookActionStatus.Unauthorized:
                        throw new FacebookUserServiceException("", "Error", "Wrong credentials entered");
                }
            }
            catch (Exception ex)
            {
                Exception = ex;
            }

            CrossFacebookClient.Current.OnUserData -= FacebookUserDataDelegate;
        }


        /// <summary>
        /// Returns the partner list cached in IFirebaseService, not a fresh Firestore read.
        /// </summary>
        public List<Partner> GetCurrentUserPartnerList()
        {
            return _firebaseService.CurrentFirebaseUserPartnerList.Value;
        }

        /// <summary>
        /// Returns the session id from IFirebaseService, which the sign-in methods set to null for
        /// a moment while switching accounts.
        /// </summary>
        public string GetUserId()
        {
            return _firebaseService.UserId.Value;
        }
        /// <summary>
        /// Reads the uid straight from Firebase Auth, so it can differ from GetUserId until a
        /// sign-in or CompleteLogIn stores the id.
        /// </summary>
        public string GetAuthenticationUserId()
        {
            return CurrentAuthUser.Uid;
        }
        public FirebaseUser GetCurrentUserObject()
        {
            return _firebaseService.CurrentFirebaseUser.Value;
        }

    }

}
