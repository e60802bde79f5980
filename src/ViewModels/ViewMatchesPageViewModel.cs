/*
 * Shows the current user's matches in one category with a chosen partner, lets the user mark each
 * match as included in the game or done, and filters the visible list. Refresh loads the full
 * result into CombinedMatchList and copies it into the bound MatchList. Filter choices returned
 * from the filter popup rebuild MatchList from CombinedMatchList without querying again. Each
 * toggle command updates the matching entries in both lists before persisting the change through
 * the questionnaire service. Marking an item done can also award achievements through the Firebase
 * service. Category and SelectedPartner must be set before Refresh runs, because Refresh reads
 * Category.ID.
 */
#region Using Directives

using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace ZenroTix.ViewModels
{
    public class ViewMatchesPageViewModel : BaseViewModel
    {
        #region -- Private Fields --

        /// <summary>
        /// The list bound to the view, which may be filtered; Refresh and the filters replace its
        /// contents with Clear and AddRange rather than assigning a new collection.
        /// </summary>
        private ObservableRangeCollection<Match> _matchList = new ObservableRangeCollection<Match>();
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IFirebaseService _firebaseService;

        #endregion

        #region -- Public Commands --

        /// <summary>
        /// Each execute handler is async void and catches and logs its own exceptions, so a failure
        /// never propagates to the command's caller.
        /// </summary>
        public DelegateCommand<Match> SetSelectedMatchCommand => new DelegateCommand<Match>(ExecuteSetSelectedMatchCommand);
        public DelegateCommand<string> DontIncludeCommand => new DelegateCommand<string>(ExecuteDontIncludeCommand);
        public DelegateCommand<string> IncludeCommand => new DelegateCommand<string>(ExecuteIncludeCommand);
        public DelegateCommand<string> HaveDoneItCommand => new DelegateCommand<string>(ExecuteHaveDoneItCommand);
        public DelegateCommand<string> HaveNotDoneItCommand => new DelegateCommand<string>(ExecuteHaveNotDoneItCommand);
        public DelegateCommand FilterMatchesCommand => new DelegateCommand(ExecuteFilterMatchesCommand);

        #endregion

        #region -- Public Properties --

        public ObservableRangeCollection<Match> MatchList
        {
            get => _matchList;
            set => SetProperty(ref _matchList, value);
        }

        private Match _selectedMatch;
        /// <summary>
        /// Only one row appears highlighted: the previous selection is reset to BasePageColor and
        /// the new one gets BasePageLayerColor, both read from application resources as hex
        /// strings. The new value is dereferenced before it is stored, so it must not be null;
        /// callers in this class only assign an item taken from a non-empty MatchList.
        /// </summary>
        public Match SelectedMatch
        {
            get => _selectedMatch;
            set
            {
                if (_selectedMatch != null)
                {
                    _selectedMatch.BackgroundColor = ((Color)Application.Current.Resources["BasePageColor"]).ToHexString();
                }
                value.BackgroundColor = ((Color)Application.Current.Resources["BasePageLayerColor"]).ToHexString();
                SetProperty(ref _selectedMatch, value);
            }
        }

        /// <summary>
        /// The unfiltered result of the last Refresh; every filter reads from it, and the toggle
        /// commands update it together with MatchList so that a later filter reflects the change.
        /// </summary>
        public List<Match> CombinedMatchList { get; set; } = new List<Match>();

        private bool _hasMatches;
        public bool HasMatches
        {
            get => _hasMatches;
            set => SetProperty(ref _hasMatches, value);
        }

        /// <summary>
        /// Holds the name of the active Filter member, or an empty string after Clear; it is passed
        /// to the popup as PreviousFilter.
        /// </summary>
        private string _currentFilter;
        public string CurrentFilter
        {
            get => _currentFilter;
            set => SetProperty(ref _currentFilter, value);
        }

        private Category _category;
        /// <summary>
        /// The attribute marks the property as not required when Prism auto-initialises view-model
        /// properties from navigation parameters.
        /// </summary>
        [AutoInitialize(false)]
        public Category Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        #endregion

        #region -- Constructor --
        public ViewMatchesPageViewModel(INavigationService navigationService, IFirebaseService firebaseService, IQuestionnaireService questionnaireService)
            : base(navigationService)
        {
            _questionnaireService = questionnaireService;
            _firebaseService = firebaseService;
        }

        #endregion

        #region -- Private Command Helpers --

        /// <summary>
        /// Sets the selected match and updates the view
        /// </summary>
        /// <param name="match">Match.</param>
        private void ExecuteSetSelectedMatchCommand(Match match)
        {
            SelectedMatch = match;
        }

        /// <summary>
        /// Opens the filter matches popup
        /// </summary>
        private async void ExecuteFilterMatchesCommand()
        {
            try
            {
                // The popup receives the current filter as PreviousFilter; the user's choice comes
                // back through OnNavigatedTo as the FilterBy parameter.
                var navigationParams = new NavigationParameters
                {
                    { "PreviousFilter", CurrentFilter }
                };
                // The two flags are Prism's useModalNavigation and animated arguments.
                await _navigationService.NavigateAsync("FilterMatchesPopup", navigationParams, false, true);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private async void ExecuteDontIncludeCommand(string documentId)
        {
            try
            {
                // This loop has no break, so every MatchList entry with this id is cleared. The
                // local lists are changed before the service call, so the view updates even if
                // persisting fails, in which case the error is only logged.
                for (int index = 0; index < MatchList.Count; index++)
                {
                    if (MatchList[index].DocumentId == documentId)
                    {
                        MatchList[index].IncludeInGame = false;
                    }
                }

                for(int index = 0; index < CombinedMatchList.Count; index++)
                {
                    if(CombinedMatchList[index].DocumentId == documentId)
                    {
                        CombinedMatchList[index].IncludeInGame = false;
                    }
                }

                await _questionnaireService.SetIncludeInGameOption(documentId, false);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private async void ExecuteIncludeCommand(string documentId)
        {
            try
            {
                // This loop stops at the first MatchList entry with the id, while the loop over
                // CombinedMatchList sets every entry with that id.
                for (int index = 0; index < MatchList.Count; index++)
                {
                    if (MatchList[index].DocumentId == documentId)
                    {
                        MatchList[index].IncludeInGame = true;
                        break;
                    }
                }

                for (int index = 0; index < CombinedMatchList.Count; index++)
                {
                    if (CombinedMatchList[index].DocumentId == documentId)
                    {
                        CombinedMatchList[index].IncludeInGame = true;
                    }
                }

                await _questionnaireService.SetIncludeInGameOption(documentId, true);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        /// <summary>
        /// Marks the item done in both lists, persists the flag, and then checks the achievement
        /// thresholds against the locally stored done count.
        /// </summary>
        private async void ExecuteHaveDoneItCommand(string documentId)
        {
            try
            {
                for (int index = 0; index < MatchList.Count; index++)
                {
                    if (MatchList[index].DocumentId == documentId)
                    {
                        MatchList[index].DoneIt = true;
                        break;
                    }
                }

                for (int index = 0; index < CombinedMatchList.Count; index++)
                {
                    if (CombinedMatchList[index].DocumentId == documentId)
                    {
                        CombinedMatchList[index].DoneIt = true;
                    }
                }
                await _questionnaireService.SetDoneItValue(documentId, true);

                // Newly earned achievement ids are collected here so they can be sent in a single
                // AddAchievement call, which is skipped when nothing was earned.
                List<int> achievementList = new List<int>();
                // The threshold is only checked when the current user does not already hold the
                // achievement, so an award is never requested twice.
                if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains((int)Achievements.Experimentor))
                {
                    // The count is read after SetDoneItValue has been awaited, so it already
                    // includes the item just marked; for example the tenth item marked done yields
                    // a count of 10 and earns Experimentor.
                    int doneItCount = await _questionnaireService.GetLocalDoneItCount();
                    if (doneItCount >= 10)
                    {
                        achievementList.Add((int)Achievements.Experimentor);
                    }
                }
                if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains((int)Achievements.WhatWontYouDo))
                {
                    // Read again on its own, so WhatWontYouDo is checked even when Experimentor was already held; at
                    // a count of 200 both thresholds can be met in one call.
                    int doneItCount = await _questionnaireService.GetLocalDoneItCount();
                    if (doneItCount >= 200)
                    {
                        achievementList.Add((int)Achievements.WhatWontYouDo);
                    }
                }

                if (achievementList.Count > 0)
                {
                    await _firebaseService.AddAchievement(achievementList.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        private async void ExecuteHaveNotDoneItCommand(string documentId)
        {
            try
            {
                // Stops at the first MatchList entry with the id, but clears DoneIt on every
                // matching entry in CombinedMatchList before persisting false.
                for (int index = 0; index < MatchList.Count; index++)
                {
                    if (MatchList[index].DocumentId == documentId)
                    {
                        MatchList[index].DoneIt = false;
                        break;
                    }
                }

                for (int index = 0; index < CombinedMatchList.Count; index++)
                {
                    if (CombinedMatchList[index].DocumentId == documentId)
                    {
                        CombinedMatchList[index].DoneIt = false;
                    }
                }
                await _questionnaireService.SetDoneItValue(documentId, false);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        #endregion

        #region -- Public helpers --

        /// <summary>
        /// Loads matches for the current user's first name, the selected partner and the category
        /// id, with a loading page shown during the load. On any error it hides the loading page,
        /// returns to the navigation root and logs the exception.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                await ShowLoadingPage();
                CombinedMatchList = await _questionnaireService.GetMatchesByCategoryId(_firebaseService.CurrentFirebaseUser.Value.FirstName, SelectedPartner, Category.ID);

                // On an empty result MatchList is cleared too, so no rows from an earlier load stay.
                if (CombinedMatchList.Count <= 0)
                {
                    HasMatches = false;
                    MatchList.Clear();
                }
                else
                {
                    HasMatches = true;
                    MatchList.Clear();
                    MatchList.AddRange(CombinedMatchList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                }
                await HideLoadingPage();
                // The first row is selected only after the loading page is hidden, and only when
                // there is one, because the SelectedMatch setter needs a non-null item.
                if (MatchList.Count > 0)
                {
                    SelectedMatch = MatchList[0];
                }
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                await _navigationService.GoBackToRootAsync();
                LogError(ex);
            }
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Handles three cases. When FilterBy is present, which happens on return from the popup,
        /// MatchList is rebuilt from CombinedMatchList with no service call. When SkipRefresh is
        /// absent, the data is reloaded. Otherwise the current lists are kept. For example,
        /// FilterBy "DoneIt" leaves MatchList holding only the CombinedMatchList entries whose
        /// DoneIt is true.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            SelectedPartner = SelectedPartner;
            if (parameters.ContainsKey("FilterBy"))
            {
                string filterBy = parameters["FilterBy"].ToString();
                switch (filterBy)
                {
                    case nameof(Filter.DoneIt):
                        var doneItList = CombinedMatchList.Where(x => x.DoneIt).ToList();
                        MatchList.Clear();
                        MatchList.AddRange(doneItList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        break;
                    case nameof(Filter.NotDoneIt):
                        var notDoneItList = CombinedMatchList.Where(x => !x.DoneIt).ToList();
                        MatchList.Clear();
                        MatchList.AddRange(notDoneItList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        break;
                    case nameof(Filter.IncludedInGame):
                        var includedInGameList = CombinedMatchList.Where(x => x.IncludeInGame).ToList();
                        MatchList.Clear();
                        MatchList.AddRange(includedInGameList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        break;
                    case nameof(Filter.NotIncludedInGame):
                        var notIncludedInGameList = CombinedMatchList.Where(x => !x.IncludeInGame).ToList();
                        MatchList.Clear();
                        MatchList.AddRange(notIncludedInGameList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        break;
                    case nameof(Filter.Clear):
                        MatchList.Clear();
                        MatchList.AddRange(CombinedMatchList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                        break;
                    // An unrecognised filter leaves MatchList unchanged, but CurrentFilter is
                    // still set to that value below.
                    default:
                        break;
                }

                // When the filtered list is empty, SelectedMatch keeps its previous item.
                if (MatchList.Count > 0)
                {
                    SelectedMatch = MatchList[0];
                }

                // Clear is stored as an empty string, so the popup is opened next time with no
                // previous filter.
                CurrentFilter = filterBy == nameof(Filter.Clear) ? String.Empty : filterBy;
            }
            else if (!parameters.ContainsKey("SkipRefresh"))
            {
                await Refresh();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public override void OnResume()
        {

        }

        public override void Destroy()
        {

        }

        #endregion
    }
}
