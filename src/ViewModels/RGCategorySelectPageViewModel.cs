/*
 * Backs a page where the player switches on themed groups of question categories and splits up to
 * six game cards among them before starting the random game. On the first visit, Refresh loads the
 * category definitions, updates the latest questionnaire answers for the user and, when connected,
 * the partner, and stores each category's match count. Each theme toggle adds or removes the IDs
 * of its tagged categories in CategoryIdList and then calls CalculateMatchesForCategories, which
 * rewrites every CardCount from that list. The increase and decrease commands then adjust single
 * counts by hand. Continue records a play in the user's Firestore metadata, grants play-count
 * achievements and passes the categories with their counts to RandomGamePage.
 */
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenroTix.ViewModels
{
    public class RGCategorySelectPageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;

        /// <summary>
        /// Holds every category loaded by Refresh. CardCount on each item is the number of cards
        /// chosen for it, and both the distribution step and the increase command keep the sum of
        /// all CardCount values at six or below.
        /// </summary>
        private ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();
        public ObservableRangeCollection<Category> CategoryList
        {
            get { return _categoryList; }
            set { SetProperty(ref _categoryList, value); }
        }

        /// <summary>
        /// Static, so one generator is shared by every instance. It is used only to pick the
        /// category that receives the leftover cards.
        /// </summary>
        private static readonly Random random = new Random();
        /// <summary>
        /// IDs of categories whose theme is switched on. List.Remove takes out one occurrence, so a
        /// category tagged by two active themes stays in the list until both themes are off.
        /// </summary>
        private readonly List<string> CategoryIdList = new List<string>();

        /// <summary>
        /// The six theme commands share one pattern: flip the flag, add or remove IDs, prune
        /// categories with no matches, check the size limit, then redistribute. They differ in the
        /// tag string and, for down-to-business, in the final check.
        /// </summary>
        public DelegateCommand FlirtySelectCommand => new DelegateCommand(ExecuteFlirtySelectCommand);
        private bool _flirtySelected;
        public bool FlirtySelected
        {
            get { return _flirtySelected; }
            set { SetProperty(ref _flirtySelected, value); }
        }
        public DelegateCommand DownToBusinessSelectCommand => new DelegateCommand(ExecuteDownToBusinessSelectCommand);
        private bool _downToBusinessSelected;
        public bool DownToBusinessSelected
        {
            get { return _downToBusinessSelected; }
            set { SetProperty(ref _downToBusinessSelected, value); }
        }
        public DelegateCommand KinkySelectCommand => new DelegateCommand(ExecuteKinkySelectCommand);
        private bool _kinkySelected;
        public bool KinkySelected
        {
            get { return _kinkySelected; }
            set { SetProperty(ref _kinkySelected, value); }
        }
        public DelegateCommand ToysSelectCommand => new DelegateCommand(ExecuteToysSelectCommand);
        private bool _toysSelected;
        public bool ToysSelected
        {
            get { return _toysSelected; }
            set { SetProperty(ref _toysSelected, value); }
        }
        public DelegateCommand ExtremeSelectCommand => new DelegateCommand(ExecuteExtremeSelectCommand);
        private bool _extremeSelected;
        public bool ExtremeSelected
        {
            get { return _extremeSelected; }
            set { SetProperty(ref _extremeSelected, value); }
        }
        public DelegateCommand MoviesSelectCommand => new DelegateCommand(ExecuteMoviesSelectCommand);
        private bool _moviesSelected;
        public bool MoviesSelected
        {
            get { return _moviesSelected; }
            set { SetProperty(ref _moviesSelected, value); }
        }
        public DelegateCommand<string> IncreaseCategoryCountCommand => new DelegateCommand<string>(ExecuteIncreaseCategoryCountCommand);
        public DelegateCommand<string> DecreaseCategoryCountCommand => new DelegateCommand<string>(ExecuteDecreaseCategoryCountCommand);
        public DelegateCommand ShowCustomizeOptionsCommand => new DelegateCommand(ExecuteShowCustomizeOptionsCommand);
        /// <summary>
        /// Both commands observe CanNavigate, so they are disabled while a navigation started by
        /// either one is running.
        /// </summary>
        public DelegateCommand ContinueCommand => new DelegateCommand(ExecuteContinueCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        /// <summary>
        /// While true, the per-category count editor is shown. CalculateMatchesForCategories will
        /// not bring back the customize button while the editor is open.
        /// </summary>
        private bool _showCustomizeOptions;
        public bool ShowCustomizeOptions
        {
            get { return _showCustomizeOptions; }
            set { SetProperty(ref _showCustomizeOptions, value); }
        }

        private bool _showCustomizeOptionsButton;
        public bool ShowCustomizeOptionsButton
        {
            get { return _showCustomizeOptionsButton; }
            set { SetProperty(ref _showCustomizeOptionsButton, value); }
        }

        /// <summary>
        /// Refresh reads this partner's ID, CurrentUserDocumentId and IsConnected, so it must be
        /// set before the first OnNavigatedTo. A null value makes Refresh throw, and its catch then
        /// navigates back.
        /// </summary>
        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get { return _selectedPartner; }
            set { SetProperty(ref _selectedPartner, value); }
        }


        public RGCategorySelectPageViewModel(INavigationService navigationService,
                                             IFirebaseService firebaseService,
                                             IQuestionnaireService questionnaireService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _questionnaireService = questionnaireService;
        }

        /// <summary>
        /// CanNavigate is restored only after GoBackAsync completes, so a second tap during the
        /// transition does nothing.
        /// </summary>
        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        /// <summary>
        /// Opens the count editor and hides the button that opened it.
        /// </summary>
        private void ExecuteShowCustomizeOptionsCommand()
        {
            CanNavigate = false;
            ShowCustomizeOptions = true;
            ShowCustomizeOptionsButton = false;
            CanNavigate = true;
        }

        /// <summary>
        /// Rewrites every CardCount so that up to six cards are spread over the distinct selected
        /// IDs, each capped by that category's TotalMatchCount. Every caller first returns when
        /// CategoryIdList has more than six entries, so the split sees one to six distinct IDs and
        /// never divides by zero.
        /// </summary>
        private void CalculateMatchesForCategories()
        {
            var totalCards = 6;

            // With nothing selected, all counts are cleared and both customize controls are
            // hidden, so the editor is never left open on an empty selection.
            if(CategoryIdList.Count <= 0)
            {
                foreach(var category in CategoryList)
                {
                    category.CardCount = 0;
                }
                ShowCustomizeOptionsButton = false;
                ShowCustomizeOptions = false;
                return;
            }else if(!ShowCustomizeOptions)
            {
                ShowCustomizeOptionsButton = true;
            }

            // Themes share categories, so an ID can stand in the list twice; counts are worked
            // out over the distinct IDs.
            var categoryIds = CategoryIdList.Distinct().ToList();

            // Every count is zeroed first, including categories not in the list. Counts changed
            // with the increase and decrease commands are therefore discarded on each
            // recalculation.
            foreach (var category in CategoryList)
            {
                category.CardCount = 0;
            }

            // One, two, three or six distinct IDs divide six evenly. For example, with three IDs
            // each gets 6 / 3 = 2 cards, a category with one match gets 1, and one with no matches
            // gets 0.
            if (totalCards % categoryIds.Count == 0)
            {
                var numberOfMatches = totalCards / categoryIds.Count;
                foreach (var categoryId in categoryIds)
                {
                    var category = CategoryList.First(x => x.ID == categoryId);
                    if (numberOfMatches <= category.TotalMatchCount)
                    {
                        category.CardCount = numberOfMatches;
                    }
                    else if (category.TotalMatchCount == 0)
                    {
                        category.CardCount = 0;
                    }
                    else
                    {
                        category.CardCount = numberOfMatches > category.TotalMatchCount ? category.TotalMatchCount : numberOfMatches - category.TotalMatchCount;
                    }
                }
            }
            else
            {
                // Only four or five distinct IDs reach this branch. With four, remainder is 2 and
                // numOfElementsToDivide is 4, so each gets 4 / 4 = 1 card before the leftover.
                // With five, remainder is 1 and each gets 5 / 5 = 1. A category with no matches
                // still gets 0.
                var remainder = totalCards % categoryIds.Count;
                var numOfElementsToDivide = totalCards - remainder;
                // The upper bound is exclusive, so the result is always a valid index into
                // categoryIds.
                var randomElement = random.Next(0, categoryIds.Count);
                foreach (var categoryId in categoryIds)
                {
                    var category = CategoryList.First(x => x.ID == categoryId);
                    var numberOfMatches = categoryIds.Count / numOfElementsToDivide;
                    if (numberOfMatches <= category.TotalMatchCount)
                    {
                        category.CardCount = numberOfMatches;
                    }
                    else if (category.TotalMatchCount == 0)
                    {
                        category.CardCount = 0;
                    }
                    else
                    {
                        category.CardCount = numberOfMatches > category.TotalMatchCount ? category.TotalMatchCount : numberOfMatches - category.TotalMatchCount;
                    }
                }

                // All leftover cards go to one randomly chosen category, and only if its
                // TotalMatchCount covers them with the cards it already has. Otherwise they are not
                // placed at all, and the total stays below six.
                var randomCategoryId = categoryIds[randomElement];
                var randomCategory = CategoryList.First(x => x.ID == randomCategoryId);
                // Example: with four IDs, a chosen category holding 1 card with TotalMatchCount 3
                // passes 3 >= 1 + 2 and ends with 3 cards, for six in total.
                if (randomCategory.TotalMatchCount >= randomCategory.CardCount + remainder)
                {
                    randomCategory.CardCount += remainder;
                }
            }
        }

        /// <summary>
        /// Toggles the "flirty" theme. The kinky, toys, extreme and movies handlers below repeat
        /// these steps with their own tag and flag.
        /// </summary>
        private void ExecuteFlirtySelectCommand()
        {
            // The flag is flipped first. The loop below then adds the tagged IDs when turning on,
            // or removes them and zeroes their counts when turning off.
            FlirtySelected = !FlirtySelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("flirty")).ToList();
            foreach (var category in selectedCategories)
            {
                if (FlirtySelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            // Categories with no matches are pruned whichever way the flag went. If none of the
            // theme's categories has a match, the flag is cleared and a warning is shown, with no
            // redistribution.
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                FlirtySelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            // The limit counts list entries, duplicates included. Going past six undoes this
            // theme's additions and zeroes its counts, while the other categories keep their
            // current counts because no recalculation runs.
            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                FlirtySelected = false;
                return;
            }

            // Redistribution rewrites the counts of every selected theme, not just this one.
            CalculateMatchesForCategories();

            // After the redistribution, the flag is cleared if any category of this theme that has
            // matches ended with no cards. The IDs remain in CategoryIdList, however.
            foreach (var category in selectedCategories)
            {
                if (category.CardCount == 0 && category.TotalMatchCount > 0)
                {
                    FlirtySelected = false;
                }
            }
        }

        /// <summary>
        /// Same steps as the flirty handler, for the "downtobusiness" tag, except for the final
        /// check on the flag.
        /// </summary>
        private void ExecuteDownToBusinessSelectCommand()
        {
            DownToBusinessSelected = !DownToBusinessSelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("downtobusiness")).ToList();
            foreach (var category in selectedCategories)
            {
                if (DownToBusinessSelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                DownToBusinessSelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                DownToBusinessSelected = false;
                return;
            }            

            CalculateMatchesForCategories();

            // Here the flag is cleared only when no category of the theme received a card. The
            // other handlers clear theirs when any of their categories with matches got none.
            var countFound = false;
            foreach (var category in selectedCategories.Where(x => x.Tags.Contains("downtobusiness")).ToList())
            {
                if (category.CardCount > 0)
                {
                    countFound = true;
                }
            }

            if (!countFound)
            {
                DownToBusinessSelected = false;
            }
        }

        /// <summary>
        /// Same steps as the flirty handler, for the "kinky" tag and KinkySelected.
        /// </summary>
        private void ExecuteKinkySelectCommand()
        {
            KinkySelected = !KinkySelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("kinky")).ToList();
            foreach (var category in selectedCategories)
            {
                if (KinkySelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                KinkySelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                KinkySelected = false;
                return;
            }

            CalculateMatchesForCategories();

            foreach (var category in selectedCategories)
            {
                if (category.CardCount == 0 && category.TotalMatchCount > 0)
                {
                    KinkySelected = false;
                }
            }
        }

        /// <summary>
        /// Same steps as the flirty handler, for the "toys" tag and ToysSelected.
        /// </summary>
        private void ExecuteToysSelectCommand()
        {
            ToysSelected = !ToysSelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("toys")).ToList();
            foreach (var category in selectedCategories)
            {
                if (ToysSelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                ToysSelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                ToysSelected = false;
                return;
            }

            CalculateMatchesForCategories();

            foreach (var category in selectedCategories)
            {
                if (category.CardCount == 0 && category.TotalMatchCount > 0)
                {
                    ToysSelected = false;
                }
            }
        }

        /// <summary>
        /// Same steps as the flirty handler, for the "extreme" tag and ExtremeSelected.
        /// </summary>
        private void ExecuteExtremeSelectCommand()
        {
            ExtremeSelected = !ExtremeSelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("extreme")).ToList();
            foreach (var category in selectedCategories)
            {
                if (ExtremeSelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                ExtremeSelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                ExtremeSelected = false;
                return;
            }

            CalculateMatchesForCategories();

            foreach (var category in selectedCategories)
            {
                if (category.CardCount == 0 && category.TotalMatchCount > 0)
                {
                    ExtremeSelected = false;
                }
            }
        }

        /// <summary>
        /// Same steps as the flirty handler, for the "movies" tag and MoviesSelected.
        /// </summary>
        private void ExecuteMoviesSelectCommand()
        {
            MoviesSelected = !MoviesSelected;
            var selectedCategories = CategoryList.Where(x => x.Tags.Contains("movies")).ToList();
            foreach (var category in selectedCategories)
            {
                if (MoviesSelected)
                {
                    CategoryIdList.Add(category.ID);
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
            }
            var matchesFound = false;
            foreach (var category in selectedCategories)
            {
                if (category.TotalMatchCount > 0)
                {
                    matchesFound = true;
                }
                else
                {
                    CategoryIdList.Remove(category.ID);
                }
            }

            if (!matchesFound)
            {
                MoviesSelected = false;
                DisplayToast("No matches available. Answer a few more questions and try again!", ToastType.Warning);
                return;
            }

            if (CategoryIdList.Count > 6)
            {
                foreach (var category in selectedCategories)
                {
                    CategoryIdList.Remove(category.ID);
                    category.CardCount = 0;
                }
                MoviesSelected = false;
                return;
            }

            CalculateMatchesForCategories();

            foreach (var category in selectedCategories)
            {
                if (category.CardCount == 0 && category.TotalMatchCount > 0)
                {
                    MoviesSelected = false;
                }
            }
        }

        /// <summary>
        /// Adds one card to the given category. For example, when counts already total 6 it stops
        /// with the maximum toast, and a category at 2 cards with TotalMatchCount 2 stops with the
        /// limit toast. An ID not in CategoryList makes First throw, and the exception is caught
        /// and logged.
        /// </summary>
        private void ExecuteIncreaseCategoryCountCommand(string categoryId)
        {
            try
            {
                var cardCount = CategoryList.Sum(x => x.CardCount);
                var currentCategoryCardCount = CategoryList.First(x => x.ID == categoryId).CardCount;
                var categoryTotalCount = CategoryList.First(x => x.ID == categoryId).TotalMatchCount;

                if(cardCount >= 6)
                {
                    DisplayToast("Maximum number of commands reached", ToastType.Warning);
                    return;
                }else if(currentCategoryCardCount == categoryTotalCount)
                {
                    DisplayToast("Category limit reached. Answer a few more questions and try again!", ToastType.Warning);
                    return;
                }


                if (cardCount < 6)
                {
                    for (var i = 0; i < CategoryList.Count; i++)
                    {
                        if (CategoryList[i].ID == categoryId)
                        {
                            CategoryList[i].CardCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Removes one card from the matching category, never going below zero. An unknown ID
        /// changes nothing. Theme flags and CategoryIdList are left as they are.
        /// </summary>
        private void ExecuteDecreaseCategoryCountCommand(string categoryId)
        {
            try
            {
                for (var i = 0; i < CategoryList.Count; i++)
                {
                    if (CategoryList[i].ID == categoryId)
                    {
                        if (CategoryList[i].CardCount > 0)
                        {
                            CategoryList[i].CardCount--;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Starts the game only when at least one card is assigned. A zero total returns without
        /// touching CanNavigate.
        /// </summary>
        private async void ExecuteContinueCommand()
        {
            var cardCount = CategoryList.Sum(x => x.CardCount);
            if (cardCount <= 0)
            {
                return;
            }

            CanNavigate = false;
            try
            {
                var selectedCategories = new List<string>();
                foreach (var category in CategoryList)
                {
                    if (category.CardCount > 0)
                    {
                        selectedCategories.Add(category.ID);
                    }
                }

                // The play count is raised on the current user's metadata object, and that whole
                // object is written to the user document's "metadata" field. The achievement
                // checks below use the raised count.
                var firebaseUserMetadata = _firebaseService.CurrentFirebaseUser.Value.Metadata;
                firebaseUserMetadata.RGPlayCount += 1;

                await CrossCloudFirestore.Current
                       .Instance
                       .GetCollection(FirebaseUser.CollectionPath)
                       .GetDocument(_firebaseService.UserId.Value)
                       .UpdateDataAsync(new FieldPath("metadata"), firebaseUserMetadata);


                // Achievement 8 is requested once the count reaches 5, and 9 once it reaches 75,
                // each only when the user doesn't already hold it. AddAchievement is not called
                // when neither applies.
                var achievementList = new List<int>();
                if(!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(8) && firebaseUserMetadata.RGPlayCount >= 5)
                {
                    achievementList.Add(8);
                }
                if (!_firebaseService.CurrentFirebaseUser.Value.AchievementList.Contains(9) && firebaseUserMetadata.RGPlayCount >= 75)
                {
                    achievementList.Add(9);
                }
                if(achievementList.Count > 0)
                {
                    await _firebaseService.AddAchievement(achievementList.ToArray());
                }

                // The full list is passed, categories with zero cards included, together with the
                // partner.
                var categoryCardParameters = new NavigationParameters();
                categoryCardParameters.Add("CategoryList", CategoryList);
                categoryCardParameters.Add("SelectedPartner", SelectedPartner);

                await _navigationService.NavigateAsync("RandomGamePage", categoryCardParameters);
            }
            catch (Exception e)
            {
                // Failures from Firestore, achievements or navigation are logged and not rethrown,
                // and CanNavigate is restored either way so Continue can be tapped again.
                LogError(e);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Shows a loading page while it loads categories and their match counts. It runs only from
        /// OnNavigatedTo, and only while CategoryList is empty.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                await ShowLoadingPage();

                // Local answers are deleted only while the "AnswersRefreshed" preference is
                // absent. Setting it afterwards means this step runs once rather than on every
                // load.
                if (!Preferences.ContainsKey("AnswersRefreshed"))
                {
                    await _questionnaireService.DeleteLocalAnswersAsync();
                    Preferences.Set("AnswersRefreshed", true);
                }

                var categories = JsonHelper.Instance.Populate<List<Category>>("categories");

                // The user's answers and, for a connected partner, the partner's answers are
                // updated concurrently. Both must finish before match counts are read.
                var taskList = new List<Task>()
                {
                    _questionnaireService.UpdateCurrentUserLatestAnswersAsync(_firebaseService.UserId.Value, SelectedPartner.ID)
                };
                if (SelectedPartner.IsConnected)
                {
                    taskList.Add(_questionnaireService.UpdateSelectedPartnersLatestAnswersAsync(SelectedPartner));
                }
                
                await Task.WhenAll(taskList.ToArray());

                // Index records each category's position in the loaded order. Match counts are
                // fetched one category at a time.
                var count = 0;
                foreach (var category in categories)
                {
                    category.Index = count++;
                    var matchCount = await _questionnaireService.GetMatchCountByCategoryIdForRandomGame(SelectedPartner.ID, SelectedPartner.CurrentUserDocumentId, category.ID);
                    category.TotalMatchCount = matchCount;
                }

                // Items are appended, not replaced. This is why Refresh runs only on an empty
                // list.
                CategoryList.AddRange(categories, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                
                await HideLoadingPage();
            }
            catch (Exception e)
            {
                // On any failure the loading page is hidden, the page navigates back, and the
                // error is logged with the user ID.
                await HideLoadingPage();
                await _navigationService.GoBackAsync();
                LogError(e, new[] { "UserId: " + _firebaseService.UserId.Value });
            }
        }

        /// <summary>
        /// The first visit loads the data. Later visits, such as returning from the game, keep the
        /// loaded categories and match counts but reset card counts, theme flags, customize
        /// controls and CategoryIdList, so each selection starts from scratch.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if(CategoryList.Count == 0)
            {
                await Refresh();
            }
            else
            {
                for (var i = 0; i < CategoryList.Count; i++)
                {
                    CategoryList[i].CardCount = 0;
                }
                FlirtySelected = false;
                DownToBusinessSelected = false;
                KinkySelected = false;
                ToysSelected = false;
                ExtremeSelected = false;
                MoviesSelected = false;
                ShowCustomizeOptions = false;
                ShowCustomizeOptionsButton = false;

                CategoryIdList.Clear();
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
    }
}
