using System;
using System.Collections.Generic;
using ZenroTix.ViewModels;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDashboardPage : ContentPage, IDestructible
    {
        MainDashboardPageViewModel ViewModel
        {
            get { return BindingContext as MainDashboardPageViewModel; }
        }
        public MainDashboardPage()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception)
            {
            }

        }

        public void Destroy()
        {
            
        }

        public double GetProportionCoordinate(double proportion)
        {
            return proportion * Height;
        }
        private async void DismissTopSheet()
        {
            // Math.Min(0, -1000) is -1000 and GetProportionCoordinate(0) is 0, so close is always
            // 0.
            var close = Math.Max(Math.Min(0, -1000), -(Math.Abs(GetProportionCoordinate(0))));
            ManagePartnerGrid.IsVisible = false;
            await bottomSheet.TranslateTo(bottomSheet.X, close, 400, Easing.SinOut);
        }
        private async void OpenTopSheet()
        {
            // With a height of 600, open is max(-1000, 600), so 600.
            var open = Math.Max(Math.Min(0, -1000), Math.Abs(GetProportionCoordinate(1)));
            await bottomSheet.TranslateTo(bottomSheet.X, open, 400, Easing.SinIn);
            // The grid is shown only after the slide finishes, but hidden before the close slide
            // starts.
            ManagePartnerGrid.IsVisible = true;

        }

        private async void SelectPartner_Tapped(object sender, EventArgs e)
        {
            // The arrow's rotation is the only record of whether the sheet is open: 180 means
            // open.
            if (ArrowLabel.Rotation == 180)
            {
                DismissTopSheet();
                await ArrowLabel.RotateTo(0, 400, Easing.SpringIn);
                ArrowLabel.Rotation = 0;
            }
            else
            {
                OpenTopSheet();
                await ArrowLabel.RotateTo(180, 400, Easing.SpringIn);
                ArrowLabel.Rotation = 180;
            }
        }

        private void Expander_Tapped(object sender, EventArgs e)
        {
            // Assumes the tapped label sits exactly four parents below its Expander; a change in
            // the header's layout nesting makes this cast throw.
            Expander expander = (Expander)((Label)sender).Parent.Parent.Parent.Parent;
            expander.IsExpanded = !expander.IsExpanded;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs each time the binding context changes, so the header's recognizers are cleared
        /// before adding one; without that, repeated changes would stack taps and fire navigation
        /// more than once. ClassId is passed as the page name.
        /// </summary>
        private void Expander_BindingContextChanged(object sender, EventArgs e)
        {
            var items = ((Expander)sender).Header.GestureRecognizers;
            if(items.Count > 0){
               ((Expander)sender).Header.GestureRecognizers.Remove(items[0]);
            }
            
            ((Expander)sender).Header.GestureRecognizers.Clear();
            ((Expander)sender).Header.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToPageCommand, CommandParameter = ((Expander)sender).ClassId });
        }
    }
}
