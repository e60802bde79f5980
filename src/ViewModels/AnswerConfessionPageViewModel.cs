/*
 * Collects the user's answer to one confession question and shows other users' community answers
 * to that question. ConfessionsPageViewModel opens this page with "Confession" and
 * "SelectedPartner" parameters. The submit command builds a ConfessionAnswer from them, saves it
 * through IConfessionService and goes back. OnNavigatedFrom then hands back the saved answer under
 * "ConfessionAnswer", or null when nothing was saved. The text setter decides whether the option
 * to share with the community is offered, and the segment command loads community answers page by
 * page the first time the second view is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class AnswerConfessionPageViewModel : BaseViewModel
    {
        #region Fields

        readonly IConfessionService _confessionService;
        readonly IFirebaseService _firebaseService;
        string _confessionAnswerText;
        int _selectedViewIndex;
        /// <summary>
        /// Becomes true once the answer reaches five words. The answer is saved for the community
        /// only when this and _shouldSaveCommunityAnswer are both true.
        /// </summary>
        bool _showSaveCommunityAnswer;
        bool _shouldSaveCommunityAnswer;
        /// <summary>
        /// Set only after SaveAnswer returns. OnNavigatedFrom uses it to decide whether
        /// ConfessionAnswer is passed back or null.
        /// </summary>
        bool DidSave;
        /// <summary>
        /// Gates OnLoadMore for the community list.
        /// </summary>
        bool HasMoreCommunityAnswers;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Each read builds a new command. The command is enabled while CanNavigate is true, and
        /// the segment command clears CanNavigate while it loads.
        /// </summary>
        public DelegateCommand SubmitAnswerCommand => new DelegateCommand(ExecuteSubmitAnswerCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand SegmentControlSelectionCommand => new DelegateCommand(ExecuteSegmentControlSelectionCommand);

        #endregion Commands

        #region Properties
        InfiniteScrollCollection<CommunityConfessionAnswer> _communityConfessionAnswers = new InfiniteScrollCollection<CommunityConfessionAnswer>();
        private Confession _confession;
        private ConfessionAnswer _confessionAnswer;
        private Partner _selectedPartner;

        public string ConfessionAnswerText
        {
            get { return _confessionAnswerText; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var wordCount = GetWordCount(value.Trim());

                    ShowSaveCommunityAnswer = wordCount >= 5;
                }

                SetProperty(ref _confessionAnswerText, value);
            }
        }

        public int SelectedViewIndex
        {
            get { return _selectedViewIndex; }
            set
            {
                SetProperty(ref _selectedViewIndex, value);
            }
        }

        public InfiniteScrollCollection<CommunityConfessionAnswer> CommunityConfessionAnswers
        {
            get { return _communityConfessionAnswers; }
            set { SetProperty(ref _communityConfessionAnswers, value); }
        }

        public bool ShowSaveCommunityAnswer
        {
            get { return _showSaveCommunityAnswer; }
            set { SetProperty(ref _showSaveCommunityAnswer, value); }
        }

        public bool ShouldSaveCommunityAnswer
        {
            get { return _shouldSaveCommunityAnswer; }
            set { SetProperty(ref _shouldSaveCommunityAnswer, value); }
        }

        /// <summary>
        /// The argument false marks these properties as not required for Prism's
        /// auto-initialization. ConfessionsPageViewModel sends navigation parameters whose keys
        /// match the Confession and SelectedPartner names.
        /// </summary>
        [AutoInitialize(false)]
        public Confession Confession
        {
            get { return _confession; }
            set { SetProperty(ref _confession, value); }
        }

        [AutoInitialize(false)]
        public ConfessionAnswer ConfessionAnswer
        {
            get { return _confessionAnswer; }
            set { SetProperty(ref _confessionAnswer, value); }
        }

        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get { return _selectedPartner; }
            set { SetProperty(ref _selectedPartner, value); }
        }
        #endregion Properties

        #region Constructors

        public AnswerConfessionPageViewModel(INavigationService navigationService,
                                     IFirebaseService firebaseService,
                                        IConfessionService confessionsService) : base(navigationService)
        {
            _confessionService = confessionsService;
            _firebaseService = firebaseService;

            SelectedViewIndex = 0;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns one plus the number of space, newline and tab characters, so text without any of
        /// them, including an empty string, counts as 1.
        /// </summary>
        static int GetWordCount(string text)
        {
            int wordCount = 1, index = 0;

            while (index < text.Length)
            {
                if (text[index] == ' ' || text[index] == '\n' || text[index] == '\t')
                    wordCount += 1;
                index++;
            }

            return wordCount;
        }

        /// <summary>
        /// Only view index 1 does any work. The community list is fetched only while it is empty,
        /// so later selections reuse it. CanNavigate stays false until the load ends or fails,
        /// which disables SubmitAnswerCommand meanwhile.
        /// </summary>
        async void ExecuteSegmentControlSelectionCommand()
        {
            CanNavigate = false;
            try
            {
                if (SelectedViewIndex == 1)
                {
                    if (CommunityConfessionAnswers == null)
                    {
                        CommunityConfessionAnswers = new InfiniteScrollCollection<CommunityConfessionAnswer>();
                    }
                    if (Confession == null)
                    {
                        // Without a confession there is no Order to query by, so the page is left
                        // instead.
                        await _navigationService.GoBackAsync(null, false, true);
                        return;
                    }
                    if (CommunityConfessionAnswers.Count == 0)
                    {
                        HasMoreCommunityAnswers = true;
                        var data = await _confessionService.GetCommunityConfessionAnswers(Confession.Order);
                        // The collection is replaced rather than filled so that OnLoadMore is
                        // attached when it is created. The first page is added after the
                        // assignment.
                        CommunityConfessionAnswers = new InfiniteScrollCollection<CommunityConfessionAnswer>
                        {
                            OnLoadMore = async () =>
                            {
                                // HasMoreCommunityAnswers is set true with the first page and false
                                // once a page comes back empty.
                                if (HasMoreCommunityAnswers)
                                {
                                    // The DateAnswered of the last loaded answer is the cursor for
                                    // the next page, so paging needs at least one item already in
                                    // the list. With none, an empty page is returned.
                                    var answeredConfession = CommunityConfessionAnswers.LastOrDefault();

                                    if (answeredConfession != null)
                                    {

                                        var moreAnswers = await _confessionService.GetCommunityConfessionAnswers(Confession.Order, answeredConfession.DateAnswered);

                                        if (moreAnswers.Count == 0)
                                        {
                                            HasMoreCommunityAnswers = false;

                                            return new List<CommunityConfessionAnswer>();
                                        }

                                        return moreAnswers;
                                    }

                                    return new List<CommunityConfessionAnswer>();
                                }

                                return new List<CommunityConfessionAnswer>();
                            }
                        };

                        CommunityConfessionAnswers.AddRange(data);
                    }
                }
            }
            catch (Exception ex)
            {
                // The log records which of the two objects was null when the failure happened.
                var lstInfo = new List<string> { "Error on View Community answers" };

                if (CommunityConfessionAnswers == null)
                    lstInfo.Add("Community Confession Answers is null");

                if (Confession == null)
                    lstInfo.Add("Confession is null");

                LogError(ex, lstInfo.ToArray());
            }
            CanNavigate = true;
        }

        /// <summary>
        /// Does nothing for empty text. Confession, SelectedPartner and the Firebase user id feed
        /// the answer, and DateAnswered is taken from the local clock.
        /// </summary>
        async void ExecuteSubmitAnswerCommand()
        {
            if (!string.IsNullOrEmpty(ConfessionAnswerText))
            {
                try
                {
                    await ShowLoadingPage();

                    var confessionAnswer = new ConfessionAnswer()
                    {
                        Answer = ConfessionAnswerText,
                        QuestionText = Confession.QuestionText,
                        UserId = _firebaseService.UserId.Value,
                        PartnerId = SelectedPartner.ID,
                        ConfessionOrder = Confession.Order,
                        DateAnswered = new Timestamp(DateTime.Now)
                    };

                    // Example: ShouldSaveCommunityAnswer is true but the text has only three
                    // words, so ShowSaveCommunityAnswer is false and the community flag passed is
                    // false.
                    ConfessionAnswer = await _confessionService.SaveAnswer(confessionAnswer, ShouldSaveCommunityAnswer && ShowSaveCommunityAnswer);

                    DidSave = true;

                    await HideLoadingPage();

                    await _navigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    // On failure the page stays open and ConfessionAnswer is cleared.
                    ConfessionAnswer = null;

                    await HideLoadingPage();

                    LogError(ex);
                }
            }

        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The key is added on every departure. ConfessionsPageViewModel treats a present key
            // with a null value as nothing to record and skips its refresh.
            parameters.Add("ConfessionAnswer", DidSave ? ConfessionAnswer : null);
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
        #endregion Methods
    }
}
