using System;
using System.Linq;
using System.Threading.Tasks;
using FcmServer;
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
