/*
 * Lists a partner's answers for one category and lets the user open ChangeAnswerPopup to edit one
 * of them. CategoryId, CategoryName and SelectedPartner arrive as navigation parameters, and
 * Refresh loads the answers from the local store. When the popup goes back, OnNavigatedTo does one
 * of two things. It swaps a returned EditedAnswer into the list in place, or it reloads or keeps
 * the list according to the IsUpdatingAnswer flag the popup adds on leaving.
 */
using ZenroTix.Enums;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZenroTix.ViewModels
{
    public class ChangeAnswerPageViewModel : BaseViewModel
    {
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IFirebaseService _firebaseService;

        /// <summary>
        /// The command parameter is a question id. The matching answer and SelectedPartner are sent
        /// to ChangeAnswerPopup as AnswerToEdit and SelectedPartner, the same names that popup's
        /// properties carry.
        /// </summary>
        public DelegateCommand<object> ChangeAnswerCommand => new DelegateCommand<object>(ExecuteChangeAnswerCommand);
        /// <summary>
        /// The command is enabled only while CanNavigate is true. The close handler clears it for
        /// the awaited back navigation, so a second tap during that time is ignored.
        /// </summary>
        public DelegateCommand CloseModalCommand => new DelegateCommand(ExecuteCloseModalCommand).ObservesCanExecute(() => CanNavigate);

        private ObservableRangeCollection<Answer> _categoryAnswerList = new ObservableRangeCollection<Answer>();
        public ObservableRangeCollection<Answer> CategoryAnswerList
        {
            get => _categoryAnswerList;
            set => SetProperty(ref _categoryAnswerList, value);
        }

        private string _categoryId;
        /// <summary>
        /// Read from a navigation parameter of the same name when one is passed; it isn't marked
        /// required.
        /// </summary>
        [AutoInitialize(false)]
        public string CategoryId
        {
            get => _categoryId;
            set => SetProperty(ref _categoryId, value);
        }

        private string _categoryName;
        [AutoInitialize(false)]
        public string CategoryName
        {
            get => _categoryName;
            set => SetProperty(ref _categoryName, value);
        }

        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public ChangeAnswerPageViewModel(INavigationService navigationService, 
                                         IFirebaseService firebaseService,
                                         IQuestionnaireService questionnaireService)
            : base (navigationService)
        {
            _questionnaireService = questionnaireService;
            _firebaseService = firebaseService;
        }

        private async void ExecuteCloseModalCommand()
        {
            CanNavigate = false;
            await _navigationService.GoBackAsync(useModalNavigation: true);
            CanNavigate = true;
        }

        private async void ExecuteChangeAnswerCommand(object id)
        {
            // The parameter is cast to string, so it must be a string id. With no matching
            // QuestionId, FirstOrDefault yields null and the popup receives a null AnswerToEdit.
            var selectedAnswer = CategoryAnswerList.FirstOrDefault(x => x.QuestionId == (string)id);
            var navigationParams = new NavigationParameters
            {
                { "SelectedPartner", SelectedPartner },
                { "AnswerToEdit", selectedAnswer }
            };
            await _navigationService.NavigateAsync("ChangeAnswerPopup", navigationParams);
        }

        public void OnChangeAnswerPopupClosed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// SelectedPartner must be set before this runs, since its ID and Nickname are read. The
        /// loading page covers both the local query and the list rebuild.
        /// </summary>
        private async Task Refresh()
        {
            await ShowLoadingPage();
            var answers = await _questionnaireService.GetLocalAnswersByCategoryAsync(CategoryId, SelectedPartner.ID);
            // The list is cleared first, so a refresh on an already filled list shows each answer
            // once.
            CategoryAnswerList.Clear();
            // The partner nickname is inserted first and link text is then removed from that
            // result, so both transforms apply to every answer added.
            CategoryAnswerList.AddRange(ListHelpers.RemoveLinkText(ListHelpers.InsertPartnerName(answers, SelectedPartner.Nickname)));
            await HideLoadingPage();
        }

        #region -- Overrides
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // An edited answer from the popup replaces the entry with the same QuestionId at its
            // index, so list order is kept. The first match wins; with no match the list is left
            // unchanged and nothing is reloaded.
            if (parameters.ContainsKey("EditedAnswer"))
            {
                var editedAnswer = (Answer)parameters["EditedAnswer"];

                for (int i = 0; i < CategoryAnswerList.Count; i++)
                {
                    if (CategoryAnswerList[i].QuestionId == editedAnswer.QuestionId)
                    {
                        CategoryAnswerList[i] = editedAnswer;
                        break;
                    }
                }
            }
            else if (!parameters.ContainsKey("IsUpdatingAnswer") || (parameters.ContainsKey("IsUpdatingAnswer") && (bool)parameters["IsUpdatingAnswer"]))
            {
                // Reached when IsUpdatingAnswer is missing or true. Only an explicit false, which
                // the popup sends when nothing was saved, keeps the current list without a reload.
                await Refresh();
            }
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
