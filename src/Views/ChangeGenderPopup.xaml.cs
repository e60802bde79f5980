/*
 * Popup page whose layout and content come entirely from its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeGenderPopup : PopupPage
    {
        public ChangeGenderPopup()
        {
            // Builds the XAML-defined elements; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
