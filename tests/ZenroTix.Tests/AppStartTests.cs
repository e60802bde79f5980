/*
 * Launches the app on the test device twice: once signed out and once with a new signed-in user.
 * Each time it checks which page the splash leads to, and what login state and user id the
 * Firebase service then reports.
 */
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
        public async Task NewUser_LandsOnTheOnboarding()
        {
            TestDevice.Start();
            // Signs out so the launch sees no user, whatever state the device started in.
            CrossFirebaseAuth.Current.Instance.SignOut();

            await TestDevice.LaunchAppAsync("DashboardOnBoardingPage");

            Assert.False(TestDevice.Resolve<IFirebaseService>().IsLoggedIn.Value);
        }

        [Fact]
        public async Task SignedInUser_LandsOnTheDashboardTab()
        {
            var user = await TestDevice.NewUserAsync();

            await TestDevice.LaunchAppAsync("CustomTabbedPage > MainDashboardPage");

            Assert.Equal(user.UserId, TestDevice.Resolve<IFirebaseService>().UserId.Value);
        }
    }
}
