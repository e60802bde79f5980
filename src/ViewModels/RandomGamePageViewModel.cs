/*
 * Builds a shuffled deck of prompt cards for the selected partner and reads them aloud one at a
 * time, with a wait between them. On first navigation the random buffer is created, the prompts of
 * each category whose CardCount is above zero are fetched, and CardCount distinct prompts per
 * category are drawn with rejection-sampled cryptographic random numbers, each card's
 * DisplayCommand being rewritten with the user's or the partner's name. Cards can be swapped for
 * unused prompts of the same category, deleted, or given a wait time through a popup that hands
 * the edited RandomGameTimer back to OnNavigatedTo. Playback walks a queue of unplayed cards:
 * mainTimer's Elapsed event, attached in OnAppearing and detached in Destroy, speaks the next
 * card, and a pause stores the time already waited so play can resume.
 */
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Helpers.Extensions;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace ZenroTix.ViewModels
{
    public class RandomGamePageViewModel : BaseViewModel
    {
        private readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;

        /// <summary>
        /// These properties use expression bodies, so each read builds a new DelegateCommand. Every
        /// command observes CanNavigate, so all of them are disabled while a handler has set it to
        /// false.
        /// </summary>
        public DelegateCommand<object> RefreshMatchCommand => new DelegateCommand<object>(ExecuteRefreshMatchCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand<object> DeleteItemCommand => new DelegateCommand<object>(ExecuteDeleteItemCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand TextToSpeechCommand => new DelegateCommand(ExecuteTextToSpeechCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand PauseAudioCommand => new DelegateCommand(ExecutePauseAudioCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand<object> SetTimerCommand => new DelegateCommand<object>(ExecuteSetTimerCommand).ObservesCanExecute(() => CanNavigate);
        public DelegateCommand ViewRandomGameHelpCommand => new DelegateCommand(ExecuteViewRandomGameHelpCommand).ObservesCanExecute(() => CanNavigate);

        private ObservableRangeCollection<Match> _randomizedMatchList = new ObservableRangeCollection<Match>();

        /// <summary>
        /// Maps a category ID to every prompt fetched for it. Refresh adds an entry only the first
        /// time a category is seen, and RefreshSingleMatch draws replacements from the same list.
        /// </summary>
        public Dictionary<string, List<Match>> MatchesCollection { get; set; } = new Dictionary<string, List<Match>>();

        /// <summary>
        /// For each category, the indexes into its MatchesCollection list that have already been
        /// drawn. A category is exhausted when this list is as long as its prompt list.
        /// </summary>
        private Dictionary<string, List<int>> GeneratedRandomCategoryNumbers { get; set; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// Holds one timer per card. A timer's Index is its card's position in RandomizedMatchList,
        /// so a deletion must shift the later entries down.
        /// </summary>
        public List<RandomGameTimer> MatchTimerList = new List<RandomGameTimer>();

        // RNG fields
        private readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();
        /// <summary>
        /// Four bytes refilled from _rng on each draw. InitializeBuffer creates the array, and it
        /// has to run before the first GetRandomNumber call.
        /// </summary>
        private byte[] _uInt32Buffer;

        /// <summary>
        /// Prompts that have been spoken and waited out. The text-to-speech command leaves them out
        /// of its queue, so pressing play again continues with the cards not yet played.
        /// </summary>
        private readonly List<Match> PlayedMatches = new List<Match>();

        private readonly TimerPlus mainTimer = new TimerPlus();

        /// <summary>
        /// Milliseconds already waited on the current prompt before one or more pauses. A value
        /// above zero puts PlayNextCommand into resume mode.
        /// </summary>
        private double ElapsedTimerTime;
        private Match CurrentAudioMatch = new Match();
        /// <summary>
        /// Once set, PlayNextCommand no longer speaks, because DelayBetweenCommands speaks each
        /// later prompt before arming its wait.
        /// </summary>
        private bool HasPlayedFirstMatch;

        /// <summary>
        /// The playback queue of unplayed cards, kept in list order. Index 0 is the prompt being
        /// spoken or waited on.
        /// </summary>
        private readonly List<Match> TempMatchList = new List<Match>(); 

        private readonly SpeechOptions settings = new SpeechOptions
        {
            Volume = 1.0f,
            Pitch = 1.0f
        };

        public ObservableRangeCollection<Match> RandomizedMatchList
        {
            get => _randomizedMatchList;
            set => SetProperty(ref _randomizedMatchList, value);
        }

        private ObservableRangeCollection<Category> _categoryList = new ObservableRangeCollection<Category>();

        private bool _audioInProgress = false;

        public bool AudioInProgress
        {
            get => _audioInProgress;
            set => SetProperty(ref _audioInProgress, value);
        }

        [AutoInitialize(false)]
        public ObservableRangeCollection<Category> CategoryList
        {
            get => _categoryList;
            set => SetProperty(ref _categoryList, value);
        }

        private Partner _selectedPartner;

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public RandomGamePageViewModel(INavigationService navigationService, IFirebaseService firebaseService,
            IQuestionnaireService questionnaireService) : base(navigationService)
        {
            _firebaseService = firebaseService;
            _questionnaireService = questionnaireService;
        }

        public override void OnAppearing()
        {
            // OnAppearing runs on each appearance, so the handler is taken off before it is added,
            // to be attached once; Destroy removes it.
            mainTimer.Elapsed -= DelayBetweenCommands;
            mainTimer.Elapsed += DelayBetweenCommands;

            // With AutoReset off, the timer fires once per prompt, and PlayNextCommand starts it
            // again for the next one.
            mainTimer.AutoReset = false;
        }

        private async void ExecuteViewRandomGameHelpCommand()
        {
            // Turning CanNavigate off disables every command while the help page is being opened.
            CanNavigate = false;

            await _navigationService.NavigateAsync("RandomGameHelpPage");

            CanNavigate = true;
        }

        /// <summary>
        /// Looks up the card's timer by its list position and passes it to the popup under the
        /// "Timer" key. OnNavigatedTo writes the returned timer back into MatchTimerList.
        /// </summary>
        private async void ExecuteSetTimerCommand(object match)
        {
            CanNavigate = false;
            try
            {
                var selectedMatch = (Match)match;

                int indexOfMatch = RandomizedMatchList.IndexOf(selectedMatch);

                // When no timer has this position, null is passed to the popup.
                var timer = MatchTimerList.FirstOrDefault(x => x.Index == indexOfMatch);

                NavigationParameters navparams = new NavigationParameters
                {
                    {"Timer", timer }
                };

                await _navigationService.NavigateAsync("SetCommandTimerPopup", navparams);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            CanNavigate = true;
        }
     
        /// <summary>
        /// Rebuilds the queue from RandomizedMatchList in display order, skipping played prompts.
        /// When nothing is left, PlayNextCommand turns AudioInProgress off at once.
        /// </summary>
        private async void ExecuteTextToSpeechCommand()
        {
            TempMatchList.Clear();

            foreach (var match in RandomizedMatchList)
            {
                if (!PlayedMatches.Contains(match))
                {
                    TempMatchList.Add(match);
                }
            }

            AudioInProgress = true;

            await PlayNextCommand();
        }

        /// <summary>
        /// Speaks the first prompt once, then arms mainTimer for the current prompt's time. When
        /// ElapsedTimerTime is set by a pause, it resumes for the rest of the prompt's time and
        /// returns without speaking.
        /// </summary>
        private async Task PlayNextCommand()
        {
            if (TempMatchList.Count == 0)
            {
                AudioInProgress = false;
                return;
            }

            // The head card's position in the displayed list is the key for its timer.
            int indexOfMatch = RandomizedMatchList.IndexOf(TempMatchList[0]);

            RandomGameTimer timer = MatchTimerList.FirstOrDefault(x => x.Index == indexOfMatch);

            // if we are playing the same match after pausing
            if(ElapsedTimerTime > 0)
            {
                if(timer != null && (timer.Minutes > 0 || timer.Seconds >= 5))
                {
                    // ElapsedTimerTime holds the time already waited over every pause, and it is
                    // subtracted from the full time here.
                    mainTimer.Interval = timer.TimeMilliseconds - (ElapsedTimerTime > 0 ? ElapsedTimerTime : 0);
                }
                else
                {
                    // Without a usable timer the wait defaults to 30000 ms. For example, after
                    // 12000 ms waited before a pause, the resumed wait is 18000 ms.
                    mainTimer.Interval = 30000 - (ElapsedTimerTime > 0 ? ElapsedTimerTime : 0);
                }

                mainTimer.Start();

                return;
            }

            if (!HasPlayedFirstMatch)
            {
                CurrentAudioMatch = TempMatchList[0];

                await TextToSpeech.SpeakAsync(CurrentAudioMatch.DisplayCommand, settings);

                HasPlayedFirstMatch = true;
            }

            // If no timer entry matches the position, mainTimer is not started for this prompt.
            if(timer != null && ElapsedTimerTime <= 0)
            {
                // Timers under five seconds with zero minutes fall back to the 30000 ms default.
                if(timer.Minutes > 0 || timer.Seconds >= 5)
                {
                    mainTimer.Interval = timer.TimeMilliseconds;
                }
                else
                {
                    mainTimer.Interval = 30000;
                }

                mainTimer.Start();
            }
        }

        /// <summary>
        /// Runs when a prompt's wait ends. It moves the current card to PlayedMatches, takes it off
        /// the queue, speaks the new head, and then calls PlayNextCommand, which arms the new wait
        /// without speaking again because HasPlayedFirstMatch is already set.
        /// </summary>
        private async void DelayBetweenCommands(object sender, EventArgs e)
        {
            mainTimer.Stop();

            // The prompt is done, so the time waited over its pauses is cleared.
            ElapsedTimerTime = 0;

            PlayedMatches.Add(CurrentAudioMatch);

            TempMatchList.Remove(CurrentAudioMatch);

            if (TempMatchList.Count == 0)
            {
                AudioInProgress = false;
                return;
            }

            CurrentAudioMatch = TempMatchList[0];

            await TextToSpeech.SpeakAsync(CurrentAudioMatch.DisplayCommand, settings);

            ElapsedTimerTime = 0;

            // A pause while the prompt was spoken leaves its timer off; play starts it.
            if (!AudioInProgress)
            {
                return;
            }

            await PlayNextCommand();
        }

        /// <summary>
        /// Keeps the time already waited, so PlayNextCommand resumes the same prompt for the time
        /// left.
        /// </summary>
        private void ExecutePauseAudioCommand()
        {
            CanNavigate = false;

            try
            {
                mainTimer.Stop();

                // For example, with Interval 30000 and TimeLeft 18000, 12000 is stored and the
                // resume waits 18000. A second pause with 8000 left adds 10000, making 22000, so
                // the next resume waits 8000.
                ElapsedTimerTime += mainTimer.Interval - mainTimer.TimeLeft;

                AudioInProgress = false;
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Swaps one card for an unused prompt of its category.
        /// </summary>
        private void ExecuteRefreshMatchCommand(object match)
        {
            CanNavigate = false;

            Match matchToRefresh = (Match)match;

            try
            {
                RefreshSingleMatch(matchToRefresh);               
            }
            catch (Exception ex)
            {
                LogError(ex);            
            }
            finally
            {
                // Sits in finally, so CanRefresh is cleared for all of the category's cards even
                // when the category was exhausted or an error was logged.
                foreach(var randomMatch in RandomizedMatchList)
                {
                    if(randomMatch.CategoryId == matchToRefresh.CategoryId)
                    {
                        randomMatch.CanRefresh = false;
                    }
                }
            }

            CanNavigate = true;
        }

        /// <summary>
        /// For example, deleting the card at position 2 of 5 removes timer 2, and timers 3 and 4
        /// become 2 and 3.
        /// </summary>
        private void ExecuteDeleteItemCommand(object match)
        {
            CanNavigate = false;
            try
            {
                Match selectedMatch = (Match)match;

                // The card's timer goes with it, and later timers move down one position with
                // their cards.
                if (match != null)
                {
                    // The position is read before Remove, because afterwards the card is no longer
                    // in the list.
                    int index = RandomizedMatchList.IndexOf(selectedMatch);

                    RandomizedMatchList.Remove(selectedMatch);

                    MatchTimerList.RemoveAll(x => x.Index == index);

                    foreach (var timer in MatchTimerList.Where(x => x.Index > index))
                    {
                        timer.Index--;
                    }
                }

            }
            catch (Exception ex)
            {
                LogError(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Fetches prompts for each category with cards, then draws cards only for categories that
        /// have no draw list yet. A repeated call therefore adds no duplicate cards for categories
        /// already dealt.
        /// </summary>
        private async Task Refresh()
        {
            try
            {
                await ShowLoadingPage();

                foreach (Category category in CategoryList)
                {
                    if (category.CardCount > 0)
                    {
                        // get all matches for selected category
                        List<Match> matches = await _questionnaireService.GetMatchesByCategoryIdForRandomGame(_firebaseService.CurrentFirebaseUser.Value.FirstName,
                                                                                                              SelectedPartner, category.ID);
                        
                        if (!MatchesCollection.ContainsKey(category.ID))
                            MatchesCollection.Add(category.ID, matches);
                    }
                }                

                // generate randomized matches per selected category
                foreach(var matchCollection in MatchesCollection)
                {
                    if (!GeneratedRandomCategoryNumbers.ContainsKey(matchCollection.Key))
                    {
                        GeneratedRandomCategoryNumbers.Add(matchCollection.Key, new List<int>());
                        GenerateMatches(matchCollection.Value, CategoryList.First(x => x.ID == matchCollection.Key));
                    }
                }

                await HideLoadingPage();
            }
            catch (Exception ex)
            {
                // The loading page is hidden on the error path as well, so it does not stay on
                // screen after a failure.
                await HideLoadingPage();

                LogError(ex);
            }
        }

        private void RefreshSingleMatch(Match matchToRefresh)
        {
            List<Match> matches = MatchesCollection[matchToRefresh.CategoryId];

            // If every index of the category has been drawn, a warning toast is shown and the card
            // is left as it is.
            if (matches.Count == GeneratedRandomCategoryNumbers[matchToRefresh.CategoryId].Count)
            {
                BaseViewModel.DisplayToast("No more matches available for this category", ToastType.Warning);
                return;
            }

            int randomIndex = GenerateRandomMatchNumber(matchToRefresh.CategoryId, matches.Count);

            Match randomMatch = matches[randomIndex];
            randomMatch.CategoryName = matchToRefresh.CategoryName;

            int randomCategoryThreshold = 0;

            // Only the fifth draw is kept. Values run from 100 to 200, so 51 of the 101 possible
            // values give side 0 (the current user's actions) and 50 give side 1 (the partner's
            // actions).
            for (int i = 0; i < 5; i++)
            {
                randomCategoryThreshold = GetRandomNumber(100, 201);
            }

            int firstOrSecond = randomCategoryThreshold <= 150 ? 0 : 1;           

            randomMatch = ReplacePartnerName(randomMatch, firstOrSecond);

            int indexOfRandomMatchNeedsRefresh = RandomizedMatchList.IndexOf(matchToRefresh);

            // The replacement goes into the same position, so the card's timer, which is keyed by
            // position, stays with it.
            RandomizedMatchList[indexOfRandomMatchNeedsRefresh] = randomMatch;
        }

        /// <summary>
        /// Adds CardCount prompts from this category to RandomizedMatchList. Each timer's Index is
        /// its prompt's position in RandomizedMatchList.
        /// </summary>
        private void GenerateMatches(List<Match> categoryMatchList, Category category)
        {
            // Each draw removes an index from the category's pool through
            // GenerateRandomMatchNumber, so no prompt is dealt twice within a category. The Match
            // object from the fetched list is itself modified and added.
            for (int i = 0; i < category.CardCount; i++)
            {
                // generate random match
                int randomIndex = GenerateRandomMatchNumber(category.ID, categoryMatchList.Count);

                Match randomMatch = categoryMatchList[randomIndex];
                randomMatch.CategoryName = category.Name;
                randomMatch.CanRefresh = true;

                int randomCategoryThreshold = 0;

                for (int j = 0; j < 5; j++)
                {
                    randomCategoryThreshold = GetRandomNumber(100, 201);
                }

                int firstOrSecond = randomCategoryThreshold <= 150 ? 0 : 1;

                randomMatch = ReplacePartnerName(randomMatch, firstOrSecond);

                RandomizedMatchList.Add(randomMatch);

                // Right after Add, Count minus 1 is the new card's position.
                MatchTimerList.Add(new RandomGameTimer { Index = RandomizedMatchList.Count - 1 });
            }
        }

        /// <summary>
        /// Side 0 reads CurrentUserAction and side 1 reads PartnerAction. If both give and receive
        /// are listed, a random draw picks whose name the helper puts into the command. If only one
        /// action is listed, one name is put in front and the other goes into the lowered command.
        /// When no branch matches, DisplayCommand is left unchanged.
        /// </summary>
        private Match ReplacePartnerName(Match randomMatch, int randomPartner)
        {
            string currentUserName = StringHelpers.GetDisplayName(SelectedPartner.CurrentUserNickname, _firebaseService.CurrentFirebaseUser.Value.FirstName);

            if (randomPartner == 0)
            {
                if (randomMatch.CurrentUserAction.Contains("give") && randomMatch.CurrentUserAction.Contains("receive"))
                {
                    int randomState = GetRandomNumber(100, 201) <= 150 ? 0 : 1;

                    randomMatch.DisplayCommand = randomState == 0 ?
                        StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, currentUserName)) :
                        StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, SelectedPartner.Nickname));
                }
                else if (randomMatch.CurrentUserAction.Count == 1 && randomMatch.CurrentUserAction.Contains("give"))
                {
                    // For example, with the user name Kim and the nickname Lee, this gives "Kim, "
                    // followed by the lowered command. The next line changes "lee" back to "Lee",
                    // because ToLower also lowered the inserted nickname.
                    randomMatch.DisplayCommand = currentUserName.Trim() + ", " + StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, SelectedPartner.Nickname)).ToLower();
                    randomMatch.DisplayCommand = randomMatch.DisplayCommand.Replace(SelectedPartner.Nickname.ToLower(), SelectedPartner.Nickname);
                }
                else if (randomMatch.CurrentUserAction.Count == 1 && randomMatch.CurrentUserAction.Contains("receive"))
                {
                    randomMatch.DisplayCommand = SelectedPartner.Nickname.Trim() + ", " + StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, currentUserName)).ToLower();
                    randomMatch.DisplayCommand = randomMatch.DisplayCommand.Replace(currentUserName.ToLower(), currentUserName);
                }
            }
            else
            {
                if (randomMatch.PartnerAction.Contains("give") && randomMatch.PartnerAction.Contains("receive"))
                {
                    int randomState = GetRandomNumber(100, 201) <= 150 ? 0 : 1;

                    randomMatch.DisplayCommand = randomState == 0 ?
                        StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, SelectedPartner.Nickname)) :
                        StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, currentUserName));
                }
                else if (randomMatch.PartnerAction.Count == 1 && randomMatch.PartnerAction.Contains("give"))
                {
                    randomMatch.DisplayCommand = SelectedPartner.Nickname.Trim() + ", " + StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, currentUserName)).ToLower();
                    randomMatch.DisplayCommand = randomMatch.DisplayCommand.Replace(currentUserName.ToLower(), currentUserName);
                }
                else if (randomMatch.PartnerAction.Count == 1 && randomMatch.PartnerAction.Contains("receive"))
                {
                    randomMatch.DisplayCommand = currentUserName.Trim() + ", " + StringHelpers.ReplaceDisplayCommandErrors(StringHelpers.ReplacePlaceholderWithPartnerName(randomMatch.Command, SelectedPartner.Nickname)).ToLower();
                    randomMatch.DisplayCommand = randomMatch.DisplayCommand.Replace(SelectedPartner.Nickname.ToLower(), SelectedPartner.Nickname);
                }
            }

            return randomMatch;
        }

        /// <summary>
        /// Draws indexes in the range 0 to maxTo minus 1 until one is not yet used for the
        /// category, then records it. For example, with maxTo 4 and {0, 2} used, draws repeat until
        /// 1 or 3 comes up.
        /// </summary>
        private int GenerateRandomMatchNumber(string categoryId, int maxTo)
        {
            int randomIndex;

            bool anyMatch;

            do
            {
                randomIndex = GetRandomNumber(0, maxTo);
                anyMatch = GeneratedRandomCategoryNumbers[categoryId].Contains(randomIndex);

            }
            while (anyMatch);

            GeneratedRandomCategoryNumbers[categoryId].Add(randomIndex);

            return randomIndex;
        }

        /// <summary>
        /// Called from OnNavigatedTo before Refresh, because GetRandomNumber fills _uInt32Buffer
        /// without creating it.
        /// </summary>
        private void InitializeBuffer()
        {
            // (Re)-create a fresh buffer if necessary
            if (_uInt32Buffer == null || _uInt32Buffer.Length != 4)
            {
                _uInt32Buffer = new byte[4];
            }

            // Fill buffer with a fresh set of random bytes
            _rng.GetBytes(_uInt32Buffer);
        }

        /// <summary>
        /// Returns a uniform integer from minValue up to maxValue minus 1. Values at the top of the
        /// 32-bit range are rejected so that the accepted count is a multiple of range and the
        /// modulo favours no result.
        /// </summary>
        private int GetRandomNumber(int minValue, int maxValue)
        {
            unchecked
            {
                long range = maxValue - minValue;
                uint scaleFactor;
                long bottom;

                const long max = 1 + (long)uint.MaxValue;

                do
                {
                    _rng.GetBytes(_uInt32Buffer);

                    scaleFactor = BitConverter.ToUInt32(_uInt32Buffer, 0);

                    // For example, with range 101, 2^32 mod 101 is 68, so draws at or above
                    // 4294967228 are redrawn, and 100 plus the remainder gives a value from 100 to
                    // 200.
                    bottom = max % range;
                }
                while (scaleFactor >= max - bottom);

                return minValue + (int)(scaleFactor % range);
            }
        }

        #region Navigation

        /// <summary>
        /// Handles three cases. Returning from the timer popup replaces the timer that has the same
        /// Index. Returning with "ViewedHelp" changes nothing. Any other arrival creates the random
        /// buffer and deals the deck.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Timer"))
            {
                RandomGameTimer timer = (RandomGameTimer)parameters["Timer"];

                // The returned timer is matched by Index rather than by reference, so the entry is
                // replaced with the object the popup sent back.
                int indexof = MatchTimerList.FindIndex(x => x.Index == timer.Index);

                if (indexof > -1)
                {
                    MatchTimerList[indexof] = timer;
                }
            }
            else if (!parameters.ContainsKey("ViewedHelp"))
            {
                InitializeBuffer();
                await Refresh();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters) {}
        #endregion

        public override void OnResume() {}

        public override void Destroy()
        {
            // Removes the handler added in OnAppearing, so the timer no longer calls
            // DelayBetweenCommands on this view model.
            mainTimer.Elapsed -= DelayBetweenCommands;
        }
    }
}
