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
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }
        }

        private void ListView_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            // Only on Drop: Index values are swapped before MoveTo, while OldIndex and NewIndex
            // still address the entries' pre-move positions.
            if (e.Action == DragAction.Drop)
            {
                ViewModel.MatchTimerList[e.OldIndex].Index = e.NewIndex;//Set Index for MatchTimers Saving.
                ViewModel.MatchTimerList[e.NewIndex].Index = e.OldIndex;

                (ViewModel.MatchTimerList).MoveTo(e.OldIndex, e.NewIndex);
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
