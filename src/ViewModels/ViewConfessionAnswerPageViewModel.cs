/*
 * Backs a page that shows one confession answer in two segments. The partner's answer is fetched
 * on arrival, and community answers are fetched on the first switch to segment 1. Neither path
 * assigns ConfessionAnswer or SelectedPartner in this class, and both paths dereference them, so a
 * null one throws and the exception is logged. Community answers load in pages: each later page is
 * requested with the DateAnswered of the last loaded item, until a page comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;

namespace ZenroTix.ViewModels
{
    public class ViewConfessionAnswerPageViewModel : BaseViewModel
    {
        private readonly IConfessionService _confessionService;

        private string _confessionAnswerText;
        private ConfessionAnswer _partnerAnswer;
        private int _selectedViewIndex;

        private Partner _selectedPartner;

        public DelegateCommand SegmentControlSelectionCommand => new DelegateCommand(ExecuteSegmentControlSelectionCommand);

        public string ConfessionAnswerText
        {
            get => _confessionAnswerText;
            set => SetProperty(ref _confessionAnswerText, value);
        }

        [AutoInitialize(false)]
        public ConfessionAnswer PartnerAnswer
        {
            get => _partnerAnswer;
            set => SetProperty(ref _partnerAnswer, value);
        }

        public int SelectedViewIndex
        {
            get => _selectedViewIndex;
            set => SetProperty(ref _selectedViewIndex, value);
        }

        private InfiniteScrollCollection<CommunityConfessionAnswer> _communityConfessionAnswers = new InfiniteScrollCollection<CommunityConfessionAnswer>();
        public InfiniteScrollCollection<CommunityConfessionAnswer> CommunityConfessionAnswers
        {
            get => _communityConfessionAnswers;
            set => SetProperty(ref _communityConfessionAnswers, value);
        }

        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        private ConfessionAnswer _confessionAnswer;

        [AutoInitialize(false)]
        public ConfessionAnswer ConfessionAnswer
        {
            get => _confessionAnswer;
            set => SetProperty(ref _confessionAnswer, value);
        }
        /// <summary>
        /// Shared by the segment command and the load-more callback. It is reset to true on each
        /// first load and set to false by the first empty page, after which loading more returns
        /// nothing without calling the service.
        /// </summary>
        private bool HasMoreCommunityAnswers;

        public ViewConfessionAnswerPageViewModel(INavigationService navigationService, IConfessionService confessionsService) : base(navigationService)
        {
            _confessionService = confessionsService;
            SelectedViewIndex = 0;
        }

        private async void ExecuteSegmentControlSelectionCommand()
        {
            CanNavigate = false;

            try
            {
                // Loads only when segment 1 is selected and the list is empty, so later switches
                // reuse the loaded answers. If the first page came back empty, the next switch to
                // segment 1 fetches again.
                if (SelectedViewIndex == 1 && CommunityConfessionAnswers.Count == 0)
                {
                    HasMoreCommunityAnswers = true;
                    var answers = await _confessionService.GetCommunityConfessionAnswers(ConfessionAnswer.ConfessionOrder);
                    // The collection is replaced rather than filled in place. The callback reads
                    // CommunityConfessionAnswers through the property, so it sees this new
                    // collection.
                    CommunityConfessionAnswers = new InfiniteScrollCollection<CommunityConfessionAnswer>()
                    {
                        OnLoadMore = async () =>
                        {
                            if (HasMoreCommunityAnswers)
                            {
                                // The last item's DateAnswered is the cursor for the next page; an
                                // empty collection yields an empty page without calling the
                                // service.
                                var lastItem = CommunityConfessionAnswers.LastOrDefault();
                                if (lastItem != null)
                                {
                                    var moreItems = await _confessionService.GetCommunityConfessionAnswers(ConfessionAnswer.ConfessionOrder, lastItem.DateAnswered);
                                    if (moreItems.Count == 0)
                                    {
                                        HasMoreCommunityAnswers = false;
                                        return new List<CommunityConfessionAnswer>();
                                    }
                                    return moreItems;
                                }
                                return new List<CommunityConfessionAnswer>();
                            }
                            return new List<CommunityConfessionAnswer>();
                        }
                    };
                    // The first page is added only after the load-more callback has been attached.
                    CommunityConfessionAnswers.AddRange(answers);
                }
            }
            catch (Exception ex)
            {
                // Extra notes record which of the two values was null, which tells a missing
                // ConfessionAnswer apart from other failures.
                var errors = new List<string>
                {
                    "Error on View Community answers"
                };
                if (CommunityConfessionAnswers == null)
                {
                    errors.Add("Community Confession Answers is null");
                }
                if (ConfessionAnswer == null)
                {
                    errors.Add("ConfessionAnswer is null");
                }
                LogError(ex, errors.ToArray());
            }

            CanNavigate = true;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await ShowLoadingPage();

            try
            {
                // If either SelectedPartner or ConfessionAnswer is null, the exception is logged
                // and PartnerAnswer keeps its earlier value. The loading page is hidden in either
                // case.
                PartnerAnswer = await _confessionService.GetPartnerAnswer(SelectedPartner.UserId, SelectedPartner, ConfessionAnswer.ConfessionOrder);
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            await HideLoadingPage();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Adds a ConfessionAnswer key with a null value to the parameters of the navigation
            // away from this page.
            parameters.Add("ConfessionAnswer", null);
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
    }
}
