/*
 * Runs a three-answer questionnaire screen. Tapping an answer hides the question, shrinks the
 * tapped button, disables the other two and sends a numeric answer to the view model. When the
 * view model raises UpdateQuestionText, the handler refills the labels on the main thread, grows
 * the button back and re-enables the rest. OnAppearing subscribes that handler and Destroy removes
 * it.
 */
using ZenroTix.Controls;
using ZenroTix.ViewModels;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairePage : ContentPage, IDestructible
    {
        /// <summary>
        /// Last tapped button, restored by UpdateQuestionText; null until the first tap.
        /// </summary>
        private Button clickedButton;

        private QuestionnairePageViewModel ViewModel => BindingContext as QuestionnairePageViewModel;

        /// <summary>
        /// ClassId of the last tapped button, which tells ShowHideAnswerButtons which two buttons
        /// to change. While it is empty, that method changes nothing.
        /// </summary>
        private string clickedButtonName = string.Empty;

        public QuestionnairePage()
        {
            InitializeComponent();
        }

        private async void AnswerButton_Clicked(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                clickedButtonName = button.ClassId;

                // Disabling the other buttons before the awaited animation stops a second answer
                // from being sent while this one is in progress.
                ShowHideAnswerButtons(false);
                clickedButton = button;

                QuestionLayout.IsVisible = false;

                await button.ScaleTo(0, 350, Easing.SinIn);

                // NoButton sends "1", MaybeButton "2" and YesButton "3". Any other ClassId sends
                // nothing, so the question stays hidden.
                switch (button.ClassId)
                {
                    case "NoButton":
                        ViewModel.AnswerQuestionCommand.Execute("1");
                        break;
                    case "MaybeButton":
                        ViewModel.AnswerQuestionCommand.Execute("2");
                        break;
                    case "YesButton":
                        ViewModel.AnswerQuestionCommand.Execute("3");
                        break;
                }


            }
        }

        protected override void OnAppearing()
        {
            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            ViewModel.UpdateQuestionText -= UpdateQuestionText;
            ViewModel.UpdateQuestionText += UpdateQuestionText;

            // On a first visit clickedButtonName is still empty, so the re-enable call has no
            // effect. The question stays hidden until the view model raises UpdateQuestionText.
            if (ViewModel.CurrentQuestionIndex == 0)
            {
                QuestionLayout.IsVisible = false;
                ShowHideAnswerButtons(true);
            }

            base.OnAppearing();
        }

        public void UpdateQuestionText()
        {
            try
            {
                // The label updates and animations are posted to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        // A question with no definition uses the single label. Otherwise the text
                        // is split into three parts so the definition word gets its own text
                        // element.
                        if (string.IsNullOrEmpty(ViewModel.CurrentQuestion.Definition))
                        {
                            QuestionLabel.Text = $"...{ViewModel.CurrentQuestion.QuestionText}?";
                        }
                        else
                        {
                            Part1Text.Text = $"...{ViewModel.QuestionTextPartOne}";
                            Part2Text.Text = ViewModel.QuestionTextDefinitionWord;
                            Part3Text.Text = $"{ViewModel.QuestionTextPartThree}?";
                        }

                        QuestionLayout.IsVisible = true;

                        if (clickedButton != null)
                        {
                            await clickedButton.ScaleTo(1, 250, Easing.SinOut);
                        }

                        ShowHideAnswerButtons(true);
                    });

            }
            catch (Exception e)
            {
                CrossFirebaseCrashlytics.Current.LogException(e);
            }
        }

        /// <summary>
        /// Only the two buttons other than the tapped one are changed; the tapped button is hidden
        /// by scaling instead. For example, passing false after a YesButton tap disables No and
        /// Maybe.
        /// </summary>
        private void ShowHideAnswerButtons(bool isEnabled)
        {
            if (isEnabled)
            {
                switch (clickedButtonName)
                {
                    case "NoButton":
                        {
                            MaybeButton.IsEnabled = true;
                            YesButton.IsEnabled = true;
                            break;
                        }
                    case "MaybeButton":
                        {
                            NoButton.IsEnabled = true;
                            YesButton.IsEnabled = true;
                            break;
                        }
                    case "YesButton":
                        {
                            NoButton.IsEnabled = true;
                            MaybeButton.IsEnabled = true;
                            break;
                        }
                }

            }
            else
            {
                switch (clickedButtonName)
                {
                    case "NoButton":
                        {
                            MaybeButton.IsEnabled = false;
                            YesButton.IsEnabled = false;
                            break;
                        }
                    case "MaybeButton":
                        {
                            NoButton.IsEnabled = false;
                            YesButton.IsEnabled = false;
                            break;
                        }
                    case "YesButton":
                        {
                            NoButton.IsEnabled = false;
                            MaybeButton.IsEnabled = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Prism calls this when the page is torn down. Unsubscribing stops the view model from
        /// calling into the page afterward.
        /// </summary>
        public void Destroy()
        {
            ViewModel.UpdateQuestionText -= UpdateQuestionText;
        }
    }
}
