using System.Threading.Tasks;
using Plugin.FirebaseAuth;
using Xunit;
using ZenroTix.Services;

namespace ZenroTix.Tests
{
    /// <summary>
    /// Job 1: the splash page decides where the app starts.
    /// </summary>
    public class AppStartTests
    {
        [Fact]
        public async Task NewUser_StartsSignedOut()
        {
            TestDevice.Start();
            CrossFirebaseAuth.Current.Instance.SignOut();

            await TestDevice.LaunchAppAsync("SplashScreenPage");

            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            await DeviceHost.Phone.WaitUntil(() => firebaseService.IsInitialized.Value);
            Assert.False(firebaseService.IsLoggedIn.Value);
        }

        [Fact]
        public async Task SignedInUser_StartsSignedIn()
        {
            var user = await TestDevice.NewUserAsync();

            await TestDevice.LaunchAppAsync("SplashScreenPage");

            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            await DeviceHost.Phone.WaitUntil(() => firebaseService.IsLoggedIn.Value);
            Assert.Equal(user.UserId, firebaseService.UserId.Value);
        }
    }
}
