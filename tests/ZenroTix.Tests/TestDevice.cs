using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using FcmServer;
using Prism.Common;
using Plugin.CloudFirestore;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenroTix.Tests
{
    /// <summary>
    /// The phone and the FCM server every test runs against, started once.
    /// </summary>
    public static class TestDevice
    {
        public const string ServerKey = "test-server-key";

        public static PushServer PushServer { get; }

        static TestDevice()
        {
            DeviceHost.Phone.Start();
            PushServer = PushServer.Start(ServerKey);
            FCMClient.Endpoint = PushServer.Endpoint;
            FCMClient.ServerKey = ServerKey;
        }

        public static void Start()
        {
        }

        public static IFirestore Firestore => CrossCloudFirestore.Current.Instance;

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

        public static T Resolve<T>() => (T)((App)Phone.App).Container.Resolve(typeof(T));

        /// <summary>
        /// The view model of the page in view: the top popup, else the innermost page.
        /// </summary>
        public static Task<T> ViewModelAsync<T>() where T : class
        {
            return Phone.RunAsync(() => (PageUtilities.GetTopPage(Phone.App.MainPage)?.BindingContext as T)
                ?? throw new InvalidOperationException($"{typeof(T).Name} is not in view: {Phone.Describe()}"));
        }

        public static IDocumentReference PartnerRecord(string userId, string partnerId)
        {
            return Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(userId).GetCollection(Partner.CollectionPath).GetDocument(partnerId);
        }

        /// <summary>
        /// A new user with its partner record, as onboarding makes them.
        /// </summary>
        public static async Task<(string UserId, Partner Partner)> NewUserAsync(string gender = "male", string partnerNickname = "Sam", string partnerGender = "female")
        {
            Start();
            var userId = "user-" + Guid.NewGuid().ToString("N");
            await new AuthenticationService(new FirebaseService()).AddNewUserAsync(userId, gender, partnerNickname, partnerGender, "");
            var partners = await Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(userId).GetCollection(Partner.CollectionPath).GetDocumentsAsync();
            return (userId, partners.ToObjects<Partner>().Single());
        }

        /// <summary>
        /// Two new users connected through an invite code; each record is read back after.
        /// </summary>
        public static async Task<Couple> NewCoupleAsync()
        {
            var first = await NewUserAsync("male", "Alex", "female");
            var second = await NewUserAsync("female", "Sam", "male");
            var partnerService = new PartnerService();
            var code = await partnerService.AddPartnerInviteCode(first.Partner.ID, first.UserId);
            var secondUser = (await Firestore.GetCollection(FirebaseUser.CollectionPath).GetDocument(second.UserId).GetDocumentAsync()).ToObject<FirebaseUser>();
            secondUser.ID = second.UserId;
            Assert.True(await partnerService.ConnectPartners(code, secondUser, second.Partner, null));

            return new Couple
            {
                UserId = first.UserId,
                Partner = (await PartnerRecord(first.UserId, first.Partner.ID).GetDocumentAsync()).ToObject<Partner>(),
                PartnerUserId = second.UserId,
                PartnersRecordOfUser = (await PartnerRecord(second.UserId, second.Partner.ID).GetDocumentAsync()).ToObject<Partner>()
            };
        }
    }

    /// <summary>
    /// Two connected users: the user, the user's record of the partner, and the other way round.
    /// </summary>
    public class Couple
    {
        public string UserId { get; set; }
        public Partner Partner { get; set; }
        public string PartnerUserId { get; set; }
        public Partner PartnersRecordOfUser { get; set; }
    }
}
