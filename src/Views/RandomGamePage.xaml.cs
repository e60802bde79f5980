using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenroTix.ViewModels;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RandomGamePage : ContentPage
    {
        RandomGamePageViewModel ViewModel => BindingContext as RandomGamePageViewModel;
        public RandomGamePage()
        {
            InitializeComponent();
        }

        private void ListView_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            // Only on Drop: the timers move with their prompts, then each takes its new position as
            // its Index, so the rows between the two positions keep their timers too.
            if (e.Action == DragAction.Drop)
            {
                ViewModel.MatchTimerList.MoveTo(e.OldIndex, e.NewIndex);

                for (var index = 0; index < ViewModel.MatchTimerList.Count; index++)
                {
                    ViewModel.MatchTimerList[index].Index = index;//Set Index for MatchTimers Saving.
                }
            }
        }

        /// <summary>
        /// Closes the swiped row; the same tap also runs DeleteItemCommand bound in XAML.
        /// </summary>
        private void SwipeAction_Tapped(object sender, EventArgs e)
        {
            ListView.ResetSwipe(false);
        }
    }
}
