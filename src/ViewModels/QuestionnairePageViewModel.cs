/*
 * Runs a category questionnaire for one selected partner. On navigation it loads the saved answers
 * for the category, queues the unanswered questions as Answer objects and shows them one at a
 * time. Each intensity choice saves the current answer and moves on until the queue is empty and
 * HasCompletedCategory is set. Category, SelectedPartner and the Firebase user must be set before
 * Refresh runs, and UpdateQuestionText must be assigned, since it is invoked without a null check
 * after each question change.
 */
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using ZenroTix.Views;
using Plugin.CloudFirestore;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZenroTix.ViewModels
{
    public class QuestionnairePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback invoked after Refresh or an answer moves CurrentQuestion to a new item.
        /// </summary>
        public Action UpdateQuestionText;
        readonly IFirebaseService _firebaseService;
        private readonly IQuestionnaireService _questionnaireService;

        /// <summary>
        /// Index into CategoryQuestionList; it stays at zero until the first answer is saved, and
        /// OnNavigatedTo only reloads while it is zero.
        /// </summary>
        private Answer _currentQuestion;
        private int _currentQuestionIndex;
        private bool _hasCompletedCategory;
        private string _questionTextPartOne;
        private string _questionTextDefinitionWord;
        private string _questionTextPartThree;
        private Category _category;
        private Partner _selectedPartner;
        private ObservableRangeCollection<Answer> _categoryQuestionList = new ObservableRangeCollection<Answer>();

        /// <summary>
        /// These command properties build a new DelegateCommand on every get.
        /// OpenChangeAnswersCommand is enabled only while CanNavigate is true.
        /// </summary>
        public DelegateCommand<object> AnswerQuestionCommand =>
          new DelegateCommand<object>(ExecuteAnswerQuestionCommand);

        public DelegateCommand ShowDefinitionTextCommand =>
            new DelegateCommand(ExecuteShowDefinitionTextCommand);

        public DelegateCommand OpenChangeAnswersCommand =>
                   new DelegateCommand(ExecuteOpenChangeAnswerPageCommand).ObservesCanExecute(() => CanNavigate);

        public ObservableRangeCollection<Answer> CategoryQuestionList
        {
            get => _categoryQuestionList;
            set => SetProperty(ref _categoryQuestionList, value);
        }

        public Answer CurrentQuestion
        {
            get => _currentQuestion;
            // Setting a question writes the partner's nickname into its text and then rebuilds the
            // three text parts, so SelectedPartner must be non-null whenever a non-null value is
            // assigned.
            set
            {
                if (value != null)
                {
                    value.QuestionText = StringHelpers.ReplacePlaceholderWithPartnerName(value.QuestionText, SelectedPartner.Nickname);
                }

                SetProperty(ref _currentQuestion, value);

                SetDefinitionText();
            }
        }

        public int CurrentQuestionIndex
        {
            get => _currentQuestionIndex;
            set => SetProperty(ref _currentQuestionIndex, value);
        }

        public bool HasCompletedCategory
        {
            get => _hasCompletedCategory;
            set => SetProperty(ref _hasCompletedCategory, value);
        }

        public string QuestionTextPartOne
        {
            get => _questionTextPartOne;
            set => SetProperty(ref _questionTextPartOne, value);
        }

        public string QuestionTextDefinitionWord
        {
            get => _questionTextDefinitionWord;
            set => SetProperty(ref _questionTextDefinitionWord, value);
        }

        public string QuestionTextPartThree
        {
            get => _questionTextPartThree;
            set => SetProperty(ref _questionTextPartThree, value);
        }

        [AutoInitialize(false)]
        public Category Category { get => _category; set => SetProperty(ref _category, value); }
        [AutoInitialize(false)]
        public Partner SelectedPartner { get => _selectedPartner; set => SetProperty(ref _selectedPartner, value); }
        int SaveCount = 0;

        public QuestionnairePageViewModel(INavigationService navigationService,
            IFirebaseService firebaseService, IQuestionnaireService questionnaireService)
            : base(navigationService)
        {
            _firebaseService = firebaseService;
            _questionnaireService = questionnaireService;
        }

        /// <summary>
        /// Builds an unanswered Answer from a JSON question, tagged with the current category,
        /// partner and user id. Action and Type are also flattened with commas into LocalAction and
        /// LocalType.
        /// </summary>
        private Answer ConvertQuestionToAnswer(Question question)
        {
            return new Answer
            {
                QuestionText = question.QuestionText,
                Action = question.Action,
                CategoryId = Category.ID,
                Command = question.Command,
                Definition = question.Definition,
                DefinitionWord = question.DefinitionWord,
                IncludeInGame = true,
                DoneIt = false,
                LocalAction = string.Join(",", question.Action),
                LocalType = string.Join(",", question.Type),
                Order = question.Order,
                QuestionId = question.QuestionId,
                RelatedQuestionId = question.RelatedQuestionId,
                Type = question.Type,
                SelectedPartnerId = SelectedPartner.ID,
                UserId = _firebaseService.UserId.Value,
                WinkText = question.WinkText
            };
        }

        private async void ExecuteShowDefinitionTextCommand()
        {
            var popup = new DefinitionPopup(CurrentQuestion.Definition);
            await PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Passes the category id, the category name and the partner object so the change-answer
        /// page can reload the same set.
        /// </summary>
        private async void ExecuteOpenChangeAnswerPageCommand()
        {
            var navigationParams = new NavigationParameters
            {
                { "CategoryId", Category.ID },
                { "CategoryName", Category.Name },
                { "SelectedPartner", SelectedPartner }
            };

            await _navigationService.NavigateAsync("ChangeAnswerPage", navigationParams);
        }

        /// <summary>
        /// The intensity arrives as a string command parameter and is parsed to an int. For
        /// example, "3" stores Intensity 3, while text that does not parse gives 0 and nothing is
        /// saved. A parameter that is not a string makes the cast throw, which lands in the catch
        /// and navigates back.
        /// </summary>
        private async void ExecuteAnswerQuestionCommand(object intensity)
        {
            // With no current question or list, the page resets to the start and reloads instead
            // of saving.
            if (CurrentQuestion == null || CategoryQuestionList == null)
            {
                IsBusy = false;
                CurrentQuestionIndex = 0;
                await Refresh();
                return;
            }

            // SaveCount is raised on every call that passes the null check and is reset to zero
            // only after a positive intensity has been saved. A second tap while a save is pending
            // therefore sees a count above 1 and returns.
            SaveCount++;
            if (IsBusy || SaveCount > 1 || intensity == null)
            {
                return;
            }

            IsBusy = true;

            try
            {
                if (SaveCount == 1)
                {
                    int.TryParse((string)intensity, out var intensityValue);

                    if (intensityValue > 0)
                    {
                        CurrentQuestion.Intensity = intensityValue;
                        // Seconds and nanoseconds are copied from the same Timestamp, so the
                        // stored fields all describe one instant.
                        CurrentQuestion.ServerDateAnswered = new Timestamp(DateTime.Now);
                        CurrentQuestion.DateAnswered = new Timestamp(DateTime.Now).ToDateTime();
                        CurrentQuestion.TimestampSeconds = CurrentQuestion.ServerDateAnswered.Seconds;
                        CurrentQuestion.TimestampNanoseconds = CurrentQuestion.ServerDateAnswered.Nanoseconds;

                        // The nickname inserted by the CurrentQuestion setter is swapped for "X"
                        // before saving, so the stored text does not carry the partner's name.
                        CurrentQuestion.QuestionText = CurrentQuestion.QuestionText.Replace(SelectedPartner.Nickname, "X");

                        await _questionnaireService.SaveAnswerAsync(CurrentQuestion);

                        CurrentQuestionIndex++;

                        // Example: with 5 queued questions, saving index 4 raises the index to 5,
                        // which is not below 5, so the list is cleared and the category is marked
                        // complete.
                        if (CurrentQuestionIndex < CategoryQuestionList.Count)
                        {
                            CurrentQuestion = CategoryQuestionList[CurrentQuestionIndex];
                            UpdateQuestionText.Invoke();
                        }
                        else
                        {
                            CategoryQuestionList.Clear();
                            HasCompletedCategory = true;
                        }

                        SaveCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while saving leaves the page and logs the error. The finally block
                // still clears IsBusy.
                await _navigationService.GoBackAsync();

                LogError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Splits the question text around the first DefinitionWord so the view can show that word
        /// apart from the rest. Text before the word becomes part one and text after it becomes
        /// part three. If the word is missing, part one is the whole text and part three is empty.
        /// If the question has no definition, the earlier parts are left unchanged.
        /// </summary>
        private void SetDefinitionText()
        {
            if (CurrentQuestion == null
                || string.IsNullOrEmpty(CurrentQuestion.Definition)
                || string.IsNullOrEmpty(CurrentQuestion.DefinitionWord))
            {
                return;
            }

            try
            {
                var questionParts = CurrentQuestion.QuestionText.Split(
                    new string[] { CurrentQuestion.DefinitionWord },
                    System.StringSplitOptions.None);

                if (questionParts.Length > 0)
                {
                    QuestionTextPartOne = questionParts[0];
                    QuestionTextDefinitionWord = CurrentQuestion.DefinitionWord;
                    QuestionTextPartThree = questionParts.Length > 1 ? questionParts[1] : string.Empty;
                }
            }
            catch (Exception ex)
            {
                QuestionTextPartOne = CurrentQuestion.QuestionText;
                QuestionTextDefinitionWord = "";
                QuestionTextPartThree = "";

                LogError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the queue from local data and works out completion by comparing the
        /// saved-answer count with the category's total question count for this pair of genders.
        /// </summary>
        async Task Refresh()
        {
            try
            {
                await ShowLoadingPage();

                if (CategoryQuestionList == null)
                {
                    CategoryQuestionList = new ObservableRangeCollection<Answer>();
                }

                CategoryQuestionList.Clear();

                var localAnswers = await _questionnaireService.GetLocalAnswersByCategoryAsync(Category.ID, SelectedPartner.ID);
                var localAnswerCount = localAnswers.Count;
                var totalQuestionCount = QuestionnaireHelpers.GetCategoryQuestionCount(Category, _firebaseService.CurrentFirebaseUser.Value.Gender, SelectedPartner.Gender);

                if (localAnswerCount == totalQuestionCount)
                {
                    HasCompletedCategory = true;
                }
                else if (localAnswerCount < totalQuestionCount)
                {
                    HasCompletedCategory = false;

                    var startAtOrder = 0;

                    // Resumes after the highest saved Order. For example, with saved orders 1 to
                    // 4, only questions with Order greater than 4 are queued. With no saved
                    // answers, every question with a positive Order is queued.
                    if(localAnswerCount > 0)  
                    {
                        startAtOrder = localAnswers.Max(x => x.Order);
                    }

                    // Questions are read from JSON keyed by the category id and the pairing code,
                    // for example "{id}-mf".
                    var nextQuestions = JsonHelper.Instance.Populate<List<Question>>($"{Category.ID}-{GetQuestionnaireType(_firebaseService.CurrentFirebaseUser.Value.Gender, SelectedPartner.Gender)}")
                        .Where(x => x.Order > startAtOrder)
                        .ToList();

                    foreach (var nextQuestion in nextQuestions)
                    {
                        CategoryQuestionList.Add(ConvertQuestionToAnswer(nextQuestion));
                    }

                    // A total that reports unanswered questions but finds none past the last order
                    // still counts as completed.
                    if (CategoryQuestionList.Count > 0)
                    {
                        CurrentQuestion = CategoryQuestionList[0];
                        UpdateQuestionText.Invoke();
                    }
                    else 
                    {
                        HasCompletedCategory = true;
                    }
                }
                else
                    HasCompletedCategory = true;

                // The loading page is hidden on both the success and the error path.
                await HideLoadingPage();
            }
            catch (Exception ex)
            {
                await HideLoadingPage();
                LogError(ex);
            }
        }

        /// <summary>
        /// Maps the two genders to a pairing code. Male with female or female with male gives "mf",
        /// male with male gives "mm", and female with female gives "ff". Any other combination
        /// gives an empty string.
        /// </summary>
        public string GetQuestionnaireType(string userGender, string partnerGender)
        {
            switch (userGender)
            {
                case "male":
                    if (partnerGender == "female")
                        return "mf";
                    if (userGender == "female" && partnerGender == "male")
                        return "mf";
                    if (partnerGender == "male")
                        return "mm";
                    break;
                case "female":
                    if (partnerGender == "male" ||
                        userGender == "female" && partnerGender == "male")
                        return "mf";
                    if (partnerGender == "female")
                        return "ff";
                    break;
            }

            return string.Empty;
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Returning from another page after at least one answer keeps the current position
            // instead of reloading.
            if (CurrentQuestionIndex == 0)
            {
                await Refresh();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Resuming the app leaves this page rather than continuing the questionnaire.
        /// </summary>
        public async override void OnResume()
        {
            await _navigationService.GoBackAsync();
        }

        public override void Destroy()
        {
        }
    }
}
