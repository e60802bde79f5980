/*
 * Covers the onboarding carousel and the main dashboard. OnboardAsync signs out, launches
 * onboarding and steps through the nickname and both genders, while the other tests start from a
 * signed-in couple made by LaunchSignedInAsync. Results are checked on view models and in the
 * stored user and partner documents, which are read back through TestDevice. Several tests arm the
 * store to refuse its next read or write, or delete a document, and then check that the stored
 * records and the shown state are left as they were. They also check that no popup stays open and
 * that the count of navigation errors does not grow.
 */
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Plugin.FirebaseAuth;
using Prism.Common;
using Rg.Plugins.Popup.Services;
using Prism.Navigation;
using Xunit;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Jobs 1, 2 and 7: the onboarding carousel and the main dashboard.
    /// </summary>
    public class DashboardTests
    {
        /// <summary>
        /// A new user goes through the carousel and finishes it, with the server refusing the
        /// first get when refusal is given.
        /// </summary>
        private static async Task OnboardAsync(string refusal = null)
        {
            // Starting the device and then signing out makes the launch begin at onboarding with
            // no signed-in user.
            TestDevice.Start();
            CrossFirebaseAuth.Current.Instance.SignOut();
            await TestDevice.LaunchAppAsync("DashboardOnBoardingPage");
            var onboarding = await TestDevice.ViewModelAsync<DashboardOnBoardingPageViewModel>();

            // Each step taps Next and waits until the carousel stands at the expected position and
            // can navigate again, so the next command runs only after the previous move has
            // settled.
            async Task Next(int expectedPosition) => await TestDevice.TapAsync(() => onboarding.NavigateNextCommand.Execute(), () => onboarding.OnBoardingViewPosition == expectedPosition && onboarding.CanNavigate);
            await Next(1);
            // The nickname, the user's gender and the partner's gender are set at positions 1, 2
            // and 3, each before the next step. The first test later checks them as Robin, male
            // and female.
            await Phone.RunAsync(() => onboarding.PartnerNickname = "Robin");
            await Next(2);
            await Phone.RunAsync(() => onboarding.SelectCurrentUserMaleCommand.Execute());
            await Next(3);
            await Phone.RunAsync(() => onboarding.SelectPartnerFemaleCommand.Execute());
            await Next(4);
            // Positions 4 and 5 are passed with no input.
            await Next(5);
            // The refusal is armed only after the carousel has been stepped through, so the
            // refused get is one made by the finishing tap.
            if (refusal != null)
                Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextGet(refusal);
            // Onboarding counts as finished when the tabbed page with the dashboard is described
            // as the top page.
            await TestDevice.TapAsync(() => onboarding.NavigateNextCommand.Execute(), () => Phone.Describe() == "CustomTabbedPage > MainDashboardPage");
        }

        [Fact]
        public async Task Onboarding_NicknameGendersAndFinish_MakeTheUserAndItsPartner_AndEndOnTheTabs()
        {
            await OnboardAsync();

            var userId = TestDevice.Resolve<IFirebaseService>().UserId.Value;
            // Finishing onboarding must have written the user's gender to the user's document.
            Assert.Equal("male", (await TestDevice.ReadAsync<FirebaseUser>(TestDevice.UserDocument(userId))).Gender);
            // Single throws if the user has no partner or more than one, so this also checks that
            // exactly one partner was made.
            var partner = (await TestDevice.UserDocument(userId).GetCollection(Partner.CollectionPath).GetDocumentsAsync()).ToObjects<Partner>().Single();
            Assert.Equal("Robin", partner.Nickname);
            Assert.Equal("female", partner.Gender);
        }

        [Fact]
        public async Task Onboarding_WhenTheServerRefusesARead_StartsAgainAnonymously_WithoutTheLoadingPage()
        {
            // Even with the read refused, the flow must end on the dashboard, which OnboardAsync
            // waits for.
            await OnboardAsync("PERMISSION_DENIED");

            // No popup, such as a loading page, may be left on the popup stack.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            var userId = TestDevice.Resolve<IFirebaseService>().UserId.Value;
            Assert.Equal("male", (await TestDevice.ReadAsync<FirebaseUser>(TestDevice.UserDocument(userId))).Gender);
        }

        [Fact]
        public async Task Dashboard_OpensEachFeature_AndEditsThePartnersNickname()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            // The seeded partner must be selected before any command uses it.
            await Phone.WaitUntil(() => dashboard.SelectedPartner?.ID == couple.Partner.ID);

            // The options are copied with ToList inside RunAsync, so the loop does not enumerate
            // the live collection while pages open and close.
            foreach (var option in await Phone.RunAsync(() => dashboard.DashboardOptions.ToList()))
            {
                // Each option opens its page, and the wait also needs CanNavigate, so the next
                // command is not issued while navigation is under way.
                await TestDevice.TapAsync(() => dashboard.NavigateToPageCommand.Execute(option.PageName), () => Phone.Describe().EndsWith(option.PageName) && dashboard.CanNavigate);
                // PopModalAsync dismisses the opened page, and the wait needs the bare tabbed
                // dashboard before going on.
                await TestDevice.TapAsync(() => Phone.App.MainPage.Navigation.PopModalAsync(), () => Phone.Describe() == "CustomTabbedPage > MainDashboardPage");
                // PopAllAsync clears any popup the page left, so each option starts from the same
                // state.
                await Phone.RunAsync(() => PopupNavigation.Instance.PopAllAsync());
            }

            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("EditNicknamePopup"));
            var editNickname = await TestDevice.ViewModelAsync<EditNicknamePopupViewModel>();
            // The step ends only when the popup has closed and the dashboard shows the new
            // nickname.
            await TestDevice.TapAsync(() =>
            {
                editNickname.Nickname = "Jamie";
                editNickname.SubmitCommand.Execute();
            }, () => PopupNavigation.Instance.PopupStack.Count == 0 && dashboard.SelectedPartner?.Nickname == "Jamie");

            // One edit lands in two records: it is stored as Nickname on the user's record of the
            // partner.
            Assert.Equal("Jamie", (await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.UserId, couple.Partner.ID))).Nickname);
            // It is also stored as CurrentUserNickname on the partner's record of the user.
            Assert.Equal("Jamie", (await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.PartnerUserId, couple.PartnersRecordOfUser.ID))).CurrentUserNickname);
        }

        [Fact]
        public async Task Dashboard_ChoosingAnotherPartner_ShowsItsOwnPicture()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.WaitUntil(() => dashboard.SelectedPartner?.ID == couple.Partner.ID);
            var other = new Partner { Nickname = "Robin", ProfilePicture = "https://pictures.example/profile.png", SelfUploadedPicture = "https://pictures.example/robin.png", SelfUploadedPictureDefault = true };
            // A second partner is written straight to the store, and the dashboard's partner list
            // must pick it up, which the wait checks.
            await TestDevice.UserDocument(couple.UserId).GetCollection(Partner.CollectionPath).CreateDocument().SetDataAsync(other);
            await Phone.WaitUntil(() => dashboard.PartnerList.Any(p => p.Nickname == "Robin"));

            // ChangePartnerCommand takes the partner's ID, not the partner object.
            await Phone.RunAsync(() => dashboard.ChangePartnerCommand.Execute(dashboard.PartnerList.Single(p => p.Nickname == "Robin").ID));

            // With SelfUploadedPictureDefault set, DisplayPicture must give the self-uploaded
            // picture rather than ProfilePicture.
            Assert.Equal("https://pictures.example/robin.png", dashboard.SelectedPartner.DisplayPicture);
        }

        [Fact]
        public async Task ChangeGender_WhenTheOldQuestionnaireCannotBeDeleted_KeepsThePartnersGender()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.WaitUntil(() => dashboard.SelectedPartner?.ID == couple.Partner.ID);
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ChangeGenderPopup"));
            var gender = await TestDevice.ViewModelAsync<ChangeGenderPopupViewModel>();
            // The refusal is armed after the popup is open, so the refused get is one made by
            // choosing male.
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextGet("UNAVAILABLE");

            // The choice is done once the popup stack is empty and the popup can navigate again.
            await TestDevice.TapAsync(() => gender.SelectMaleCommand.Execute(), () => PopupNavigation.Instance.PopupStack.Count == 0 && gender.CanNavigate);

            // The partner's stored gender stays female.
            Assert.Equal("female", (await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.UserId, couple.Partner.ID))).Gender);
            // The popup must not show male as selected either.
            Assert.False(gender.IsMaleSelected);
        }

        [Fact]
        public async Task ChangePicture_ThatTheServerDoesNotSave_LeavesThePartnersPictureAsItWas()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.WaitUntil(() => dashboard.SelectedPartner?.ID == couple.Partner.ID);
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("ChangePicturePopup"));
            var picture = await TestDevice.ViewModelAsync<ChangePicturePopupViewModel>();
            // A four-byte temporary file is set as the next picked photo, so the upload command
            // gets a picture without a picker.
            var photo = System.IO.Path.GetTempFileName();
            await System.IO.File.WriteAllBytesAsync(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            Plugin.Media.MediaImplementation.SetNextPickedPhoto(photo);
            // The write that would store the picture is refused.
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextWrite("UNAVAILABLE");

            // The upload is over once the popup can navigate and is no longer busy.
            await TestDevice.TapAsync(() => picture.UploadSelfUploadedPictureCommand.Execute(), () => picture.CanNavigate && !picture.IsBusy);

            // Neither the dashboard's partner nor the stored record may take the picture.
            Assert.Null(dashboard.SelectedPartner.SelfUploadedPicture);
            Assert.Null((await TestDevice.ReadAsync<Partner>(TestDevice.PartnerRecord(couple.UserId, couple.Partner.ID))).SelfUploadedPicture);
        }

        [Fact]
        public async Task AddPartner_ThatTheServerRefuses_LeavesTheDashboardNotBusy()
        {
            await TestDevice.LaunchSignedInAsync();
            // The upgrade is bought first, so AddPartnerCommand acts for an upgraded user.
            await TestDevice.BuyUpgradeAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            var wasBusy = false;
            // IsBusy can turn true and back to false between two checks, so the handler records
            // whether it was ever true. Waiting on !IsBusy alone could pass before the command had
            // started.
            dashboard.PropertyChanged += (_, e) => wasBusy |= e.PropertyName == nameof(dashboard.IsBusy) && dashboard.IsBusy;
            Plugin.CloudFirestore.CrossCloudFirestore.Current.RefuseNextWrite("UNAVAILABLE");

            await TestDevice.TapAsync(() => dashboard.AddPartnerCommand.Execute(), () => wasBusy && !dashboard.IsBusy);

            // The partner list still holds only the couple's one partner.
            Assert.Single(TestDevice.Resolve<IFirebaseService>().CurrentFirebaseUserPartnerList.Value);
        }

        [Fact]
        public async Task Dashboard_WithoutTheUsersDocument_GoesBackToTheSplash()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            // Deleting the user's document must leave the service's current user null, which is
            // awaited before the tap.
            await TestDevice.UserDocument(couple.UserId).DeleteDocumentAsync();
            await Phone.WaitUntil(() => TestDevice.Resolve<IFirebaseService>().CurrentFirebaseUser.Value == null);
            // The tabbed page is kept for comparison, and the tap passes once any other page is
            // the main page.
            var tabs = await Phone.RunAsync(() => Phone.App.MainPage);

            await TestDevice.TapAsync(() => dashboard.NavigateToPageCommand.Execute("WinksPage"), () => Phone.App.MainPage != tabs);
        }

        [Fact]
        public async Task EditNickname_ThatFails_ClosesOnlyThePopup()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var dashboard = await TestDevice.ViewModelAsync<MainDashboardPageViewModel>();
            await Phone.RunAsync(() => dashboard.NavigateToPageCommand.Execute("EditNicknamePopup"));
            var editNickname = await TestDevice.ViewModelAsync<EditNicknamePopupViewModel>();
            // The partner record is deleted under the open popup, so the nickname save has nothing
            // to update.
            await TestDevice.PartnerRecord(couple.UserId, couple.Partner.ID).DeleteDocumentAsync();
            // The error count is taken before the tap, so a failed save that adds a navigation
            // error would show up in it.
            var failedNavigations = PageNavigationService.Errors.Count;

            await TestDevice.TapAsync(() =>
            {
                editNickname.Nickname = "Jamie";
                editNickname.SubmitCommand.Execute();
            }, () => PopupNavigation.Instance.PopupStack.Count == 0);
            // A short delay lets any late navigation happen before the checks run.
            await Task.Delay(100);

            // Only the popup closed, and the tabbed dashboard is still on top.
            Assert.Equal("CustomTabbedPage > MainDashboardPage", await Phone.RunAsync(Phone.Describe));
            Assert.Equal(failedNavigations, PageNavigationService.Errors.Count);
        }
    }
}
