/*
 * Exposes session state as read-only reactive properties that observers can follow, with Set
 * methods, Initialize, Logout and Close to change or end it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Reactive.Bindings;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    /// <summary>
    /// The signed-in session: the user, its document and its partners, kept live.
    /// </summary>
    public interface IFirebaseService
    {
        ReadOnlyReactivePropertySlim<bool> IsInitialized { get; }
        ReadOnlyReactivePropertySlim<bool> IsLoggedIn { get; }
        ReadOnlyReactivePropertySlim<string> UserId { get; }
        ReadOnlyReactivePropertySlim<FirebaseUser> CurrentFirebaseUser { get; }
        ReadOnlyReactivePropertySlim<List<Partner>> CurrentFirebaseUserPartnerList { get; }

        /// <summary>
        /// SplashScreenPageViewModel awaits this before reading IsLoggedIn.Value to pick the main
        /// tabs or onboarding.
        /// </summary>
        Task Initialize();
        Task AddAchievement(int[] achievementTypes);
        void SetUserId(string userId);
        void SetIsLoggedIn(bool isLoggedIn);
        void SetIsInitialized(bool isInitialized);
        void Logout();
        void Close();
    }
}
