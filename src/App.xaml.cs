/*
 * Sets up the Prism application: RegisterTypes fills the container, then OnInitialized loads the
 * XAML resources, watches the sign-in state and opens the splash screen. Services are registered
 * as singletons, so every page and view model that asks for one shares the same instance and its
 * state. Pages are registered by class name, and that name is the key that NavigateAsync strings
 * such as the splash and tab paths use. The only navigation made here outside a page is the move
 * from onboarding to the main tabs once a user is signed in.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;
using ZenroTix.Views;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace ZenroTix
{
    public partial class App : PrismApplication
    {
        protected override async void OnInitialized()
        {
            // Loads App.xaml first; behaviors such as the e-mail and password checks read colours
            // like ErrorColor from Application.Current.Resources, which would fail before this
            // runs.
            InitializeComponent();

            // The onboarding's finish only signs the new user in; the app then moves on to the
            // main tabs. Sign-in pages shown over it navigate on their own.
            var firebaseService = (IFirebaseService)Container.Resolve(typeof(IFirebaseService));
            // SynchronizationContext.Current is taken here, on the thread running OnInitialized,
            // so the callback's navigation runs back on that thread and not on whichever thread
            // the service reports from; only true values pass, so signing out causes no
            // navigation.
            firebaseService.IsLoggedIn
                .Where(isLoggedIn => isLoggedIn)
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(async _ =>
                {
                    // MainPage is null until the first navigation, and the pattern test is then
                    // false, so nothing happens; any root page other than the onboarding one is
                    // also left in place.
                    if (MainPage?.BindingContext is DashboardOnBoardingPageViewModel && MainPage.Navigation.ModalStack.Count == 0)
                        await NavigationService.NavigateAsync("/CustomTabbedPage");
                });

            // This path has no leading slash, so it is relative; the leading slash on the tabs
            // path instead resets the stack, so onboarding is not left behind to go back to.
            await NavigationService.NavigateAsync(nameof(SplashScreenPage));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One database per model type, each its own singleton.
            containerRegistry.RegisterSingleton<ISqliteDatabase<Answer>, SqliteDatabase<Answer>>();
            containerRegistry.RegisterSingleton<ISqliteDatabase<Article>, SqliteDatabase<Article>>();
            containerRegistry.RegisterSingleton<ISqliteDatabase<Wink>, SqliteDatabase<Wink>>();
            containerRegistry.RegisterSingleton<IFirebaseService, FirebaseService>();
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IPartnerService, PartnerService>();
            containerRegistry.RegisterSingleton<IQuestionnaireService, QuestionnaireService>();
            containerRegistry.RegisterSingleton<IChallengeService, ChallengeService>();
            containerRegistry.RegisterSingleton<IConfessionService, ConfessionService>();
            containerRegistry.RegisterSingleton<IArticlesService, ArticlesService>();
            containerRegistry.RegisterSingleton<IUpgradeService, UpgradeService>();
            containerRegistry.RegisterSingleton<IWinksService, WinksService>();

            // Pages registered without a view model get one found by Prism's naming convention;
            // only UpgradePage and the last three registrations name theirs.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<SplashScreenPage>();
            containerRegistry.RegisterForNavigation<UpgradePage, UpgradePageViewModel>();
            containerRegistry.RegisterForNavigation<AchievementsPage>();
            containerRegistry.RegisterForNavigation<AddPartnerPage>();
            containerRegistry.RegisterForNavigation<AnswerConfessionPage>();
            containerRegistry.RegisterForNavigation<ArticlesPage>();
            containerRegistry.RegisterForNavigation<ChallengePage>();
            containerRegistry.RegisterForNavigation<ChangeAnswerPage>();
            containerRegistry.RegisterForNavigation<ChangeAnswerPopup>();
            containerRegistry.RegisterForNavigation<ChangeGenderPopup>();
            containerRegistry.RegisterForNavigation<ChangePicturePopup>();
            containerRegistry.RegisterForNavigation<ConfessionsPage>();
            containerRegistry.RegisterForNavigation<CustomChallengePage>();
            containerRegistry.RegisterForNavigation<CustomNavigationPage>();
            containerRegistry.RegisterForNavigation<DashboardOnBoardingPage>();
            containerRegistry.RegisterForNavigation<EditFirstName>();
            containerRegistry.RegisterForNavigation<EditNicknamePopup>();
            containerRegistry.RegisterForNavigation<FilterMatchesPopup>();
            containerRegistry.RegisterForNavigation<MainDashboardPage>();
            containerRegistry.RegisterForNavigation<MatchesChallengePage>();
            containerRegistry.RegisterForNavigation<OnBoardingCreateAccountPage>();
            containerRegistry.RegisterForNavigation<OnBoardingLoginPage>();
            containerRegistry.RegisterForNavigation<PromoCodePopup>();
            containerRegistry.RegisterForNavigation<PurchasedChallengesPage>();
            containerRegistry.RegisterForNavigation<QuestionnaireCategoryPage>();
            containerRegistry.RegisterForNavigation<QuestionnairePage>();
            containerRegistry.RegisterForNavigation<RandomGamePage>();
            containerRegistry.RegisterForNavigation<RGCategorySelectPage>();
            containerRegistry.RegisterForNavigation<SendChallengeTypePopup>();
            containerRegistry.RegisterForNavigation<SetCommandTimerPopup>();
            containerRegistry.RegisterForNavigation<ViewConfessionAnswerPage>();
            containerRegistry.RegisterForNavigation<ViewMatchesPage>();
            containerRegistry.RegisterForNavigation<WinkListPage>();
            containerRegistry.RegisterForNavigation<CustomTabbedPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<GenderPage>();
            containerRegistry.RegisterForNavigation<NotificationSettingsPage>();
            containerRegistry.RegisterForNavigation<NoInternetPage>();
            containerRegistry.RegisterForNavigation<ViewMatchesCategoryPage>();
            containerRegistry.RegisterForNavigation<RandomGameHelpPage>();
            containerRegistry.RegisterForNavigation<SendRewardPage>();
            containerRegistry.RegisterForNavigation<CreateAccountPage, CreateAccountViewModel>();
            // UpgradePopup reuses the upgrade page's view model type, so both pages bind to the
            // same properties.
            containerRegistry.RegisterForNavigation<UpgradePopup, UpgradePageViewModel>();
            containerRegistry.RegisterForNavigation<WinksPage, WinkPageViewModel>();
        }
    }
}
