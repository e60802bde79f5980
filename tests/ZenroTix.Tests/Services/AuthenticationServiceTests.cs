/*
 * Exercises AuthenticationService against a fresh FirebaseService on the test device. It covers
 * user creation with log-in completion, a refused commit, and switching the session user through
 * email sign-in. Each test starts the device and uses a new GUID-based user id or email, so runs
 * do not see each other's documents. The service's UserId and IsLoggedIn values are read back to
 * show the session state it leaves.
 */
using System;
using System.Threading.Tasks;
using Plugin.CloudFirestore;
using Plugin.FirebaseAuth;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

namespace ZenroTix.Tests.Services
{
    public class AuthenticationServiceTests
    {
        [Fact]
        public async Task AddNewUserAndCompleteLogIn_MakeTheUserDocumentAndOnePartnerRecord()
        {
            TestDevice.Start();
            var firebaseService = new FirebaseService();
            var authenticationService = new AuthenticationService(firebaseService);
            // ToString("N") gives 32 hex digits with no hyphens, which keeps the id a plain token.
            var userId = "user-" + Guid.NewGuid().ToString("N");

            await authenticationService.AddNewUserAsync(userId, "male", "Sam", "female", "");
            // CompleteLogIn follows AddNewUserAsync. Together they are expected to leave the user
            // document and exactly one partner record beneath it.
            await authenticationService.CompleteLogIn(userId, "Sam", "female");

            var user = (await TestDevice.Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(userId).GetDocumentAsync()).ToObject<FirebaseUser>();
            Assert.Equal("male", user.Gender);
            var partners = await TestDevice.Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(userId).GetCollection(Partner.CollectionPath).GetDocumentsAsync();
            Assert.Equal(1, partners.Count);
            Assert.Equal(userId, firebaseService.UserId.Value);
            Assert.True(firebaseService.IsLoggedIn.Value);
        }

        [Fact]
        public async Task AddNewUser_WhenTheServerRefusesTheCommit_FailsAndStoresNothing()
        {
            TestDevice.Start();
            var authenticationService = new AuthenticationService(new FirebaseService());
            var userId = "user-" + Guid.NewGuid().ToString("N");
            // Only the next write is refused, with a PERMISSION_DENIED code, so the creation
            // commit itself is the one that fails.
            CrossCloudFirestore.Current.RefuseNextWrite("PERMISSION_DENIED");

            await Assert.ThrowsAsync<CloudFirestoreException>(() => authenticationService.AddNewUserAsync(userId, "male", "Sam", "female", "kim@example.com"));

            // The user document must not exist, so no part of the refused commit is left behind.
            Assert.False((await TestDevice.UserDocument(userId).GetDocumentAsync()).Exists);
        }

        [Fact]
        public async Task SignInWithEmailAndPassword_SwitchesTheSessionUser()
        {
            TestDevice.Start();
            var email = $"{Guid.NewGuid():N}@example.com";
            var firebaseService = new FirebaseService();
            var authenticationService = new AuthenticationService(firebaseService);
            await authenticationService.SignUpWithEmailAndPasswordOnBoarding(email, "secret-password", "male", "Sam", "female");
            var userId = CrossFirebaseAuth.Current.Instance.CurrentUser.Uid;
            CrossFirebaseAuth.Current.Instance.SignOut();
            // Signing out and pointing the service at another id means the sign-in below must
            // itself set UserId back to the signed-up account.
            firebaseService.SetUserId("someone-else");

            await authenticationService.SignInWithEmailAndPassword(email, "secret-password", true);

            Assert.Equal(userId, firebaseService.UserId.Value);
            Assert.True(firebaseService.IsLoggedIn.Value);
            // A wrong password must surface as a FirebaseAuthException rather than as a quiet
            // failure.
            await Assert.ThrowsAsync<FirebaseAuthException>(() => authenticationService.SignInWithEmailAndPassword(email, "wrong-password", true));
        }
    }
}
