/*
 * Edits the intensity of one answer from a popup. The command parameter is the chosen intensity as
 * a string. When it differs from AnswerToEdit.Intensity, the new value is saved through the
 * questionnaire service, copied onto the answer and returned to the previous page as EditedAnswer.
 * On leaving, OnNavigatedFrom adds IsUpdatingAnswer to the same parameters, and the previous page
 * uses it to decide whether to reload.
 */
using ZenroTix.Enums;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;

namespace ZenroTix.ViewModels
{
    public class ChangeAnswerPopupViewModel : BaseViewModel
    {
        private readonly IQuestionnaireService _questionnaireService;

        public DelegateCommand<object> ChangeAnswerCommand => new DelegateCommand<object>(ExecuteChangeAnswerCommand);

        /// <summary>
        /// Set to true only after the intensity update call returns, so a failed save leaves it
        /// false.
        /// </summary>
        private bool IsUpdatingAnswer { get; set; }

        private Answer _answerToEdit;
        [AutoInitialize(false)]
        public Answer AnswerToEdit
        {
            get => _answerToEdit;
            set => SetProperty(ref _answerToEdit, value);
        }

        private Partner _selectedPartner;
        [AutoInitialize(false)]
        public Partner SelectedPartner
        {
            get => _selectedPartner;
            set => SetProperty(ref _selectedPartner, value);
        }

        public ChangeAnswerPopupViewModel(INavigationService navigationService,
                                          IQuestionnaireService questionnaireService)
            : base (navigationService)
        {
            _questionnaireService = questionnaireService;
        }

        private async void ExecuteChangeAnswerCommand(object intensity)
        {
            // The loading page is hidden only where it was shown: hiding pops whatever popup is on
            // top, this one included.
            var isLoadingPageShown = false;
            try
            {
                // int.Parse throws on a non-numeric string, and the catch then goes back without
                // parameters. Example: "4" becomes 4.
                var convertedIntensity = int.Parse((string)intensity);
                var navigationParameters = new NavigationParameters();

                // Picking the current intensity writes nothing and goes back with empty
                // parameters. The previous page then receives IsUpdatingAnswer false and keeps its
                // list.
                if (convertedIntensity != AnswerToEdit.Intensity)
                {
                    await ShowLoadingPage();
                    isLoadingPageShown = true;
                    // The store is written before the in-memory answer changes, so if this call
                    // throws, the shown answer keeps its old intensity.
                    await _questionnaireService.UpdateAnswerIntensityAsync(AnswerToEdit.DocumentId, convertedIntensity);
                    IsUpdatingAnswer = true;
                    AnswerToEdit.Intensity = convertedIntensity;
                    navigationParameters.Add("EditedAnswer", AnswerToEdit);
                    await HideLoadingPage();
                }

                await _navigationService.GoBackAsync(navigationParameters);
            }
            catch (Exception ex)
            {
                if (isLoadingPageShown)
                    await HideLoadingPage();
                // Goes back without EditedAnswer, so the previous page reloads or keeps its list
                // only by the IsUpdatingAnswer flag.
                await _navigationService.GoBackAsync();
                LogError(ex);
            }
        }

        #region Overrides
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Added to the parameters of the back navigation. The previous page reloads when this
            // is true and keeps its list when it is false.
            parameters.Add("IsUpdatingAnswer", IsUpdatingAnswer);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            
        }

        public override void OnResume()
        {

        }
        #endregion
    }
}
