using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using FcmServer;
using Plugin.CloudFirestore;
using Plugin.FirebaseAuth;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenroTix.Tests
{
    /// <summary>
    /// The phone and the FCM server every test runs against, started once; the users and the app
    /// the tests work with.
    /// </summary>
    public static class TestDevice
    {
        public const string ServerKey = "test-server-key";
        public const string Password = "secret-password";

        public static PushServer PushServer { get; }

        static TestDevice()
        {
            Phone.Start();
            PushServer = PushServer.Start(ServerKey);
            FCMClient.Endpoint = PushServer.Endpoint;
            FCMClient.ServerKey = ServerKey;
        }

        public static void Start()
        {
        }

        public static IFirestore Firestore => CrossCloudFirestore.Current.Instance;

        public static IDocumentReference UserDocument(string userId) => Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(userId);

        public static IDocumentReference PartnerRecord(string userId, string partnerId) => UserDocument(userId).GetCollection(Partner.CollectionPath).GetDocument(partnerId);

        public static async Task<T> ReadAsync<T>(IDocumentReference document) => (await document.GetDocumentAsync()).ToObject<T>();

        /// <summary>
        /// A new user with an e-mail account and its partner record, as sign-up makes them; the
        /// user stays signed in.
        /// </summary>
        public static async Task<(string UserId, string Email, Partner Partner)> NewUserAsync(string gender = "male", string partnerNickname = "Sam", string partnerGender = "female")
        {
            Start();
            var email = $"{Guid.NewGuid():N}@example.com";
            var userId = (await CrossFirebaseAuth.Current.Instance.CreateUserWithEmailAndPasswordAsync(email, Password)).User.Uid;
            await new AuthenticationService(new FirebaseService()).AddNewUserAsync(userId, gender, partnerNickname, partnerGender, email);
            var partners = await UserDocument(userId).GetCollection(Partner.CollectionPath).GetDocumentsAsync();
            return (userId, email, partners.ToObjects<Partner>().Single());
        }

        /// <summary>
        /// Two new users connected through an invite code; each record is read back after. The
        /// user, not the partner, is signed in.
        /// </summary>
        public static async Task<Couple> NewCoupleAsync()
        {
            var second = await NewUserAsync("female", "Alex", "male");
            var first = await NewUserAsync("male", "Sam", "female");
            var partnerService = new PartnerService();
            var code = await partnerService.AddPartnerInviteCode(first.Partner.ID, first.UserId);
            var secondUser = await ReadAsync<FirebaseUser>(UserDocument(second.UserId));
            secondUser.ID = second.UserId;
            Assert.True(await partnerService.ConnectPartners(code, secondUser, second.Partner, null));

            return new Couple
            {
                UserId = first.UserId,
                Email = first.Email,
                Partner = await ReadAsync<Partner>(PartnerRecord(first.UserId, first.Partner.ID)),
                PartnerUserId = second.UserId,
                PartnersRecordOfUser = await ReadAsync<Partner>(PartnerRecord(second.UserId, second.Partner.ID))
            };
        }

        /// <summary>
        /// Both partners answered the category's pair of questions on their phones, each wanting
        /// it: one match for the user; both ways round, two.
        /// </summary>
        public static async Task SeedMatchAsync(Couple couple, string categoryId = "romance", bool bothWays = false)
        {
            var questions = ZenroTix.Helpers.JsonHelper.Instance.Populate<System.Collections.Generic.List<Question>>($"{categoryId}-mf");
            async Task Answer(Question question, string userId, string partnerId)
            {
                await Firestore.GetCollection(Models.Answer.CollectionPath).CreateDocument().SetDataAsync(new Answer
                {
                    QuestionText = question.QuestionText, CategoryId = categoryId, Command = question.Command, WinkText = question.WinkText,
                    QuestionId = question.QuestionId, RelatedQuestionId = question.RelatedQuestionId, Action = question.Action, Type = question.Type,
                    Order = question.Order, IncludeInGame = true, Intensity = 3, UserId = userId, SelectedPartnerId = partnerId,
                    ServerDateAnswered = new Timestamp(DateTime.Now)
                });
            }
            await Answer(questions[0], couple.UserId, couple.Partner.ID);
            await Answer(questions[1], couple.PartnerUserId, couple.PartnersRecordOfUser.ID);
            if (bothWays)
            {
                await Answer(questions[1], couple.UserId, couple.Partner.ID);
                await Answer(questions[0], couple.PartnerUserId, couple.PartnersRecordOfUser.ID);
            }
        }

        /// <summary>
        /// Starts a new App as the phone does, and waits until it shows the page of that name.
        /// </summary>
        public static async Task<App> LaunchAppAsync(string expectedPage)
        {
            Start();
            await Phone.Launch(() => new App());
            await Phone.WaitUntil(() => Phone.Describe().StartsWith(expectedPage));
            return (App)Phone.App;
        }

        /// <summary>
        /// A new couple, with the app started and signed in as the user.
        /// </summary>
        public static async Task<Couple> LaunchSignedInAsync()
        {
            var couple = await NewCoupleAsync();
            await LaunchAppAsync("");
            var firebaseService = Resolve<IFirebaseService>();
            await Phone.WaitUntil(() => firebaseService.IsLoggedIn.Value && firebaseService.CurrentFirebaseUser.Value != null && firebaseService.CurrentFirebaseUserPartnerList.Value?.Count > 0);
            return couple;
        }

        /// <summary>
        /// The user buys the upgrade on the upgrade page, the test having told billing that the
        /// purchase is owned; it ends back on the dashboard.
        /// </summary>
        public static async Task BuyUpgradeAsync()
        {
            var productId = "zenrotix.bought-" + Guid.NewGuid().ToString("N");
            await Firestore.GetCollection("metadatas").GetDocument("pricing").SetDataAsync(new AppPrice { UpgradeName = productId, Amount = 4.99m });
            Plugin.InAppBilling.InAppBillingImplementation.AddOwnedPurchase(productId);
            var upgrade = await NavigateAsync<UpgradePageViewModel>("NavigationPage/UpgradePage", null, true);
            await Phone.WaitUntil(() => upgrade.AppPrice?.UpgradeName == productId && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);
            await TapAsync(() => upgrade.UpgradeAppCommand.Execute(), () => Resolve<IFirebaseService>().CurrentFirebaseUser.Value.UpgradeStatus.IsUpgraded && Phone.Describe() == "CustomTabbedPage > MainDashboardPage");
        }

        public static T Resolve<T>() => (T)((App)Phone.App).Container.Resolve(typeof(T));

        /// <summary>
        /// Navigates as the app does from the page in view, and returns the view model of the page
        /// that is then in view.
        /// </summary>
        public static async Task<T> NavigateAsync<T>(string name, INavigationParameters parameters = null, bool? useModalNavigation = null) where T : class
        {
            await Phone.RunAsync(() => Resolve<INavigationService>().NavigateAsync(name, parameters, useModalNavigation));
            return await ViewModelAsync<T>();
        }

        /// <summary>
        /// The view model of the page in view (the top popup, else the innermost page), once it is
        /// a T.
        /// </summary>
        public static async Task<T> ViewModelAsync<T>() where T : class
        {
            await Phone.WaitUntil(() => PageUtilities.GetTopPage(Phone.App.MainPage)?.BindingContext is T);
            return await Phone.RunAsync(() => (T)PageUtilities.GetTopPage(Phone.App.MainPage).BindingContext);
        }

        /// <summary>
        /// The views of type T in the page, in the order they are laid out.
        /// </summary>
        public static System.Collections.Generic.List<T> FindViews<T>(Element root) where T : Element
        {
            var found = new System.Collections.Generic.List<T>();
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                if (child is T view)
                    found.Add(view);
                found.AddRange(FindViews<T>(child));
            }
            return found;
        }

        /// <summary>
        /// Does on the UI thread what a tap does, and waits until the app gets where it should.
        /// </summary>
        public static async Task TapAsync(Action tap, Func<bool> until)
        {
            await Phone.RunAsync(tap);
            await Phone.WaitUntil(until);
        }
    }

    /// <summary>
    /// Two connected users: the user, the user's record of the partner, and the other way round.
    /// </summary>
    public class Couple
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public Partner Partner { get; set; }
        public string PartnerUserId { get; set; }
        public Partner PartnersRecordOfUser { get; set; }
    }
}
