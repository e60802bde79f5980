/*
 * Drives a popup that edits a random-game timer given as minute and second values. OnNavigatedTo
 * fills both values from the incoming "Timer" parameter, and each value's setter rebuilds its
 * display label. Saving writes whole minutes, seconds and the total in milliseconds onto Timer and
 * goes back. OnNavigatedFrom then puts Timer into the parameters handed to the previous page.
 */
using ZenroTix.Models;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;

namespace ZenroTix.ViewModels
{
    public class SetCommandTimerPopupViewModel : BaseViewModel
    {
        private double _minutesValue;
        private double _secondsValue;
        private bool _isSecondsChecked;
        private bool _isMinutesChecked;
        private string _minutesLabel;
        private string _secondsLabel;
        private RandomGameTimer _timer;

        public DelegateCommand SaveTimerCommand => new DelegateCommand(ExecuteSaveTimerCommand).ObservesCanExecute(() => CanNavigate);

        public double MinutesValue
        {
            get { return _minutesValue; }
            // The label is updated before the value. For example, 60 shows "1 hour" and 15 shows
            // "15 minutes".
            set { MinutesLabel = string.Format("{0} {1}", value == 60 ? 1 : value, value < 60 ? "minutes" : "hour"); SetProperty(ref _minutesValue, value); }
        }

        public double SecondsValue
        {
            get { return _secondsValue; }
            // For example, 30 shows "30 seconds".
            set { SecondsLabel = string.Format("{0} seconds", value); SetProperty(ref _secondsValue, value); }
        }

        public bool IsSecondsChecked
        {
            get { return _isSecondsChecked; }
            set { SetProperty(ref _isSecondsChecked, value); }
        }

        public bool IsMinutesChecked
        {
            get { return _isMinutesChecked; }
            set { SetProperty(ref _isMinutesChecked, value); }
        }

        public string MinutesLabel
        {
            get { return _minutesLabel; }
            set { SetProperty(ref _minutesLabel, value); }
        }

        public string SecondsLabel
        {
            get { return _secondsLabel; }
            set { SetProperty(ref _secondsLabel, value); }
        }

        /// <summary>
        /// Filled from the "Timer" navigation parameter; AutoInitialize(false) only marks it as not
        /// required. OnNavigatedTo reads the same parameter to fill the sliders.
        /// </summary>
        [AutoInitialize(false)]
        public RandomGameTimer Timer
        {
            get { return _timer; }
            set { SetProperty(ref _timer, value); }
        }

        public SetCommandTimerPopupViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// Timer must be non-null here. Example: 2 minutes and 30 seconds give Minutes 2, Seconds
        /// 30 and TimeMilliseconds (int)(2 * 60 + 30) * 1000 = 150000.
        /// </summary>
        private async void ExecuteSaveTimerCommand()
        {
            CanNavigate = false;
            Timer.Minutes = (int)MinutesValue;
            Timer.Seconds = (int)SecondsValue;
            Timer.TimeMilliseconds = (int)(MinutesValue * 60 + SecondsValue) * 1000;
            await _navigationService.GoBackAsync();
            CanNavigate = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = true;
            if (parameters.ContainsKey("Timer"))
            {
                var timerValue = (RandomGameTimer)parameters["Timer"];
                    MinutesValue = timerValue.Minutes;
                    // A stored zero for seconds is shown as 5. A 3-minute timer therefore opens at
                    // 3 minutes 5 seconds and is saved that way unless the user changes it.
                    SecondsValue = timerValue.Seconds == 0 ? 5 : timerValue.Seconds;
            }

            IsBusy = false;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Timer is added on every exit, including one that does not go through Save.
            parameters.Add("Timer", Timer);
        }

        public override void OnResume()
        {
        }

        public override void Destroy()
        {
        }
    }
}
