/*
 * Shows three built-in challenge packs read from bundled JSON, with a segmented switch between
 * views. The user can pick a challenge text from a pack and carry it to the custom challenge page
 * along with the selected partner. The packs load once, on the first arrival when the collection
 * is empty, and later arrivals reuse them. Challenges sent on pages above come back through the
 * navigation parameters, are collected in SentChallenges and are passed on again when this page is
 * left.
 */
using System;
using System.Collections.Generic;

using Prism.Commands;
using Prism.Navigation;
using Prism.AppModel;

using ZenroTix.Models;

using ZenroTix.Helpers;
using System.Linq.Expressions;
using ZenroTix.Services;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class PurchasedChallengesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigned from outside this class and called with a pack name when that pack is tapped;
        /// if it is unassigned, the command's catch logs the exception.
        /// </summary>
        public Action<string> ForceUpdateExpander;

        private readonly IChallengeService _challengeService;
        private readonly IFirebaseService _firebaseService;

        public PurchasedChallengesPageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService,
            IChallengeService challengeService)
            : base(navigationService)
        {
            _firebaseService = firebaseService;
            _challengeService = challengeService;

            SelectedViewIndex = 0;
            SentChallenges = new List<PartnerChallenge>();
        }

        #region Commands

        /// <summary>
        /// Unlike the other commands, this one does not observe CanNavigate, so view switching
        /// stays available while other commands run.
        /// </summary>
        public DelegateCommand<string> SwitchViewCommand =>
            new DelegateCommand<string>(ExecuteSwitchViewCommand);
        /// <summary>
        /// The parameter arrives as text: ToString and then int.Parse turn "1" into index 1, while
        /// non-numeric text makes int.Parse throw out of the handler.
        /// </summary>
        private void ExecuteSwitchViewCommand(object selectedViewIndex)
        {
            //We need to prevent them from swiping while the page is loading
            CanNavigate = false;

            SelectedViewIndex = int.Parse(selectedViewIndex.ToString());

            //safe to navigate now
            CanNavigate = true;
        }

        public DelegateCommand<string> CategorySelectedCommand =>
            new DelegateCommand<string>(ExecuteCategorySelectedCommand).ObservesCanExecute(() => CanNavigate);
        private void ExecuteCategorySelectedCommand(string packName)
        {
            CanNavigate = false;
            try
            {
                ForceUpdateExpander(packName);
            }
            catch(Exception e)
            {
                LogError(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        public DelegateCommand<string> SendChallengeCommand =>
            new DelegateCommand<string>(ExecuteSendChallengeCommand).ObservesCanExecute(() => CanNavigate);
        private async void ExecuteSendChallengeCommand(string challengeText)
        {
            CanNavigate = false;
            try
            {
                // The keys match property names on the custom challenge page, so the chosen text
                // and partner arrive there already filled in.
                INavigationParameters p = new NavigationParameters
                {
                    { "ChallengeText", challengeText },
                    { "SelectedPartner", SelectedPartner }
                };

                await _navigationService.NavigateAsync("CustomChallengePage", p, false, true);
            }
            catch (Exception e)
            {
                LogError(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// All three packs are read before any is added, so if any read throws, none are added; the
        /// collection stays empty and the next arrival tries again.
        /// </summary>
        private void Reload()
        {
            try
            {
                //Add the 3 default packs
                PurchasedChallengePackGroup flirt = JsonHelper.Instance.Populate<PurchasedChallengePackGroup>("flirt");
                PurchasedChallengePackGroup kinky = JsonHelper.Instance.Populate<PurchasedChallengePackGroup>("kinky");
                PurchasedChallengePackGroup hardcore = JsonHelper.Instance.Populate<PurchasedChallengePackGroup>("hardcore");

                PurchasedChallengeGroupList.Add(flirt);
                PurchasedChallengeGroupList.Add(kinky);
                PurchasedChallengeGroupList.Add(hardcore);
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        #region Props

        public ObservableRangeCollection<PurchasedChallengePackGroup> PurchasedChallengeGroupList
        {
            get => _purchasedChallengeGroupList;
            set => SetProperty(ref _purchasedChallengeGroupList, value, () => PurchasedChallengeGroupList);
        }
        ObservableRangeCollection<PurchasedChallengePackGroup> _purchasedChallengeGroupList 
            = new ObservableRangeCollection<PurchasedChallengePackGroup>();

        public ObservableRangeCollection<Article> FavoriteArticleList
        {
            get => _favoriteArticleList;
            set => SetProperty(ref _favoriteArticleList, value, () => FavoriteArticleList);
        }
        ObservableRangeCollection<Article> _favoriteArticleList
            = new ObservableRangeCollection<Article>();

        #region SegmentControl

        /// <summary>
        /// Index of the visible segment; it starts at 0 and is changed only by SwitchViewCommand.
        /// </summary>
        public int SelectedViewIndex
        {
            get => _selectedViewIndex;
            set => SetProperty(ref _selectedViewIndex, value, () => SelectedViewIndex);
        }
        int _selectedViewIndex;

        #endregion

        [AutoInitialize(false)]
        public List<PartnerChallenge> SentChallenges { get; set; }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value, () => SelectedPartner);
        }
        Partner _selectedPartner;
        #endregion
        #endregion

        #region PageEvents

        public override void OnSleep()
        {

        }

        public override void OnResume()
        {

        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The flag lets the page below skip its full reload, and the list hands on every
            // challenge sent from here or from pages above.
            parameters.Add("FromSentChallengePage", true);
            parameters.Add("SentChallenges", SentChallenges);
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The empty check keeps a return visit from adding the three packs a second time.
            if (PurchasedChallengeGroupList.Count == 0)
            {
                await ShowLoadingPage();

                Reload();

                await HideLoadingPage();
            }

            // Adds the sent list handed back from the custom page, so the challenges of every
            // visit carry on to the previous page.
            if (parameters.ContainsKey("SentChallenges"))
            {
                SentChallenges.AddRange((List<PartnerChallenge>)parameters["SentChallenges"]);
            }
        }

        public override void Destroy()
        {

        }
        #endregion
    }
}
