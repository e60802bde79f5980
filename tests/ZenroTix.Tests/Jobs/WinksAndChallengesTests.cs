/*
 * Checks winks and challenges end to end on the simulated phone. Each test signs in a couple,
 * drives a page's view model commands, then reads back what reached Firestore and the push server.
 * PushedTo is the shared delivery check across the send tests. PartnerSendsWinkAsync writes a wink
 * to the server as if from the partner, without going through the app. The receiving test relies
 * on short delays, so that successive winks get distinct DateTime.Now timestamps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DeviceHost;
using Newtonsoft.Json.Linq;
using Plugin.CloudFirestore;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;
using ZenroTix.Models;
using ZenroTix.ViewModels;

namespace ZenroTix.Tests.Jobs
{
    /// <summary>
    /// Jobs 11, 14 and 20: sending a wink and a challenge reaches the partner's topic.
    /// </summary>
    public class WinksAndChallengesTests
    {
        /// <summary>
        /// Parses every message the push server received as JSON. It is true if any message is
        /// addressed to the partner's user-id topic and carries the given notification title; other
        /// messages may be present.
        /// </summary>
        static bool PushedTo(string partnerUserId, string title) => TestDevice.PushServer.Received
            .Select(JObject.Parse)
            .Any(m => (string)m["to"] == $"/topics/{partnerUserId}" && (string)m["notification"]["title"] == title);

        [Fact]
        public async Task SendingAWink_StoresItAndPushesItToThePartner()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var winks = await TestDevice.NavigateAsync<WinkPageViewModel>("NavigationPage/WinksPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            await Phone.RunAsync(() => winks.OpenSendWinkPageCommand.Execute());
            var winkList = await TestDevice.ViewModelAsync<WinkListPageViewModel>();
            // The send runs only once categories are loaded, the list is not busy and no popup is
            // open, so the command acts on a ready page.
            await Phone.WaitUntil(() => winkList.CategoryList != null && !winkList.IsBusy && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);

            // The tap is awaited until the last toast reads "Wink sent!", so the store is queried
            // only after the send finished.
            await TestDevice.TapAsync(() => winkList.SendWinkCommand.Execute("Let me cook you a surprise dinner ;)"), () => Acr.UserDialogs.UserDialogs.LastToast?.Message == "Wink sent!");

            // Filtering on to_user_id isolates this couple's winks, and Single below then requires
            // exactly one stored wink.
            var stored = await TestDevice.Firestore.GetCollection(Wink.CollectionPath).WhereEqualsTo("to_user_id", couple.PartnerUserId).GetDocumentsAsync();
            Assert.Equal("Let me cook you a surprise dinner ;)", stored.ToObjects<Wink>().Single().Text);
            Assert.True(PushedTo(couple.PartnerUserId, "New Wink"));
        }

        [Fact]
        public async Task SendingACustomChallenge_StoresItAndPushesItToThePartner()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            var custom = await TestDevice.NavigateAsync<CustomChallengePageViewModel>("NavigationPage/CustomChallengePage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);

            await TestDevice.TapAsync(() =>
            {
                custom.ChallengeText = "Plan our next date";
                // The time limit goes in as the string "2" and is expected back as the integer 2
                // on the stored challenge.
                custom.SetTimeLimitCommand.Execute("2");
                custom.SendChallengeCommand.Execute();
            }, () => custom.ChallengeText == string.Empty);

            var stored = await TestDevice.Firestore.GetCollection(PartnerChallenge.CollectionPath).WhereEqualsTo("for_partner_user_id", couple.PartnerUserId).GetDocumentsAsync();
            var challenge = stored.ToObjects<PartnerChallenge>().Single();
            Assert.Equal("Plan our next date", challenge.Text);
            Assert.Equal(2, challenge.TimeLimit);
            Assert.True(PushedTo(couple.PartnerUserId, "New Challenge"));
        }

        /// <summary>
        /// A wink the partner's phone sends, as it reaches the server.
        /// </summary>
        static Task PartnerSendsWinkAsync(Couple couple, string text) => TestDevice.Firestore.GetCollection(Wink.CollectionPath).CreateDocument()
            .SetDataAsync(new Wink { Text = text, FromUserId = couple.PartnerUserId, ToUserId = couple.UserId, ServerDateSent = new Timestamp(DateTime.Now) });

        [Fact]
        public async Task Winks_ReceivedBeforeTheUsersLatestWink_AreShown()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            await PartnerSendsWinkAsync(couple, "First from the partner");
            var winks = await TestDevice.NavigateAsync<WinkPageViewModel>("NavigationPage/WinksPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            // The first partner wink must be on screen before the second is written, so the page
            // already holds a newest wink when the second one arrives.
            await Phone.WaitUntil(() => winks.Messages?.OfType<WinkMessage>().Any(m => m.Body == "First from the partner") == true);
            // The 10 ms pauses keep the second partner wink's timestamp strictly after the first
            // and before the user's own wink sent below.
            await Task.Delay(10);
            await PartnerSendsWinkAsync(couple, "Second from the partner");
            await Task.Delay(10);

            await Phone.RunAsync(() => winks.OpenSendWinkPageCommand.Execute());
            var winkList = await TestDevice.ViewModelAsync<WinkListPageViewModel>();
            await Phone.WaitUntil(() => winkList.CategoryList != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);
            await TestDevice.TapAsync(() => winkList.SendWinkCommand.Execute("Let me cook you a surprise dinner ;)"), () => Acr.UserDialogs.UserDialogs.LastToast?.Message == "Wink sent!");
            // Going back returns to the winks page. That page must still show the partner wink
            // that arrived before the user's latest wink.
            await Phone.RunAsync(() => TestDevice.Resolve<INavigationService>().GoBackAsync());

            await Phone.WaitUntil(() => winks.Messages.OfType<WinkMessage>().Any(m => m.Body == "Second from the partner"));
        }

        [Fact]
        public async Task WinkList_OpeningACategory_ListsItsWinks()
        {
            var couple = await TestDevice.LaunchSignedInAsync();
            // After SeedMatchAsync, the romance category is expected to list exactly one wink once
            // it is expanded.
            await TestDevice.SeedMatchAsync(couple);
            var winkList = await TestDevice.NavigateAsync<WinkListPageViewModel>("NavigationPage/WinkListPage", new NavigationParameters { { "SelectedPartner", couple.Partner } }, true);
            // Waits until the romance group exists and no popup is open, so the expander can be
            // found and tapped.
            await Phone.WaitUntil(() => winkList.WinkCategoryGroupList?.Any(g => g.Id == "romance") == true && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0);

            // Finds the Expander whose ClassId is "romance" on the top page and taps it. Single
            // fails unless exactly one such expander exists.
            await Phone.RunAsync(() => TestDevice.FindViews<Expander>(PageUtilities.GetTopPage(Phone.App.MainPage)).Single(e => e.ClassId == "romance").Tap());

            // WinkList is null until the group's winks load; the null-conditional keeps the wait
            // from throwing in the meantime.
            await Phone.WaitUntil(() => winkList.WinkCategoryGroupList.Single(g => g.Id == "romance").WinkList?.Count == 1);
        }
    }
}
