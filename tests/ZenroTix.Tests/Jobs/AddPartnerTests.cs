/*
 * Drives the invite-code flow: two users are created and the app is launched for the second. That
 * user opens the add-partner page, which must store an invite code document and share the code.
 * Then the first user's code, made through PartnerService, is entered and submitted. The test
 * checks that the stored partner record is connected to the first user and that the success toast
 * was shown.
 */
using System.Threading.Tasks;
using DeviceHost;
using Prism.Navigation;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Job 8: connecting a partner with an invite code.
    /// </summary>
    public class AddPartnerTests
    {
        [Fact]
        public async Task AddPartnerPage_ShowsAnInviteCode_AndConnectsWithThePartnersCode()
        {
            var partner = await TestDevice.NewUserAsync("female", "Alex", "male");
            var user = await TestDevice.NewUserAsync();
            await TestDevice.LaunchAppAsync("");
            var firebaseService = TestDevice.Resolve<IFirebaseService>();
            // Waits for the signed-in user's document and its single partner to load before
            // navigating.
            await Phone.WaitUntil(() => firebaseService.CurrentFirebaseUser.Value != null && firebaseService.CurrentFirebaseUserPartnerList.Value?.Count == 1);

            var addPartner = await TestDevice.NavigateAsync<AddPartnerPageViewModel>("NavigationPage/AddPartnerPage", new NavigationParameters { { "SelectedPartner", user.Partner } }, true);
            // The page makes its code asynchronously; a code of at least six characters counts as
            // ready.
            await Phone.WaitUntil(() => addPartner.InviteCode?.Length >= 6);
            Assert.True((await TestDevice.Firestore.GetCollection(InviteCode.CollectionPath).GetDocument(addPartner.InviteCode).GetDocumentAsync()).Exists);
            await Phone.RunAsync(() => addPartner.SendInviteLinkCommand.Execute());

            // The other user's code is created directly with PartnerService, as that user's own
            // phone would do.
            var partnersCode = await new PartnerService().AddPartnerInviteCode(partner.Partner.ID, partner.UserId);
            // The tap counts as done once no modal page is left open.
            await TestDevice.TapAsync(() =>
            {
                addPartner.PartnerInviteCode = partnersCode;
                addPartner.SubmitPartnerCodeCommand.Execute();
            }, () => Phone.App.MainPage.Navigation.ModalStack.Count == 0);

            var record = await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(user.UserId, user.Partner.ID));
            Assert.True(record.IsConnected);
            Assert.Equal(partner.UserId, record.UserId);
            Assert.Equal("You've connected with a new partner!", Acr.UserDialogs.UserDialogs.LastToast.Message);
        }
    }
}
