using ZenroTix.Controls;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardOnBoardingPage : ContentPage
    {
        public DashboardOnBoardingPage(INavigationService navigationService)
        {
            InitializeComponent();
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// Builds the prompt and the two icons in a grid anchored to the bottom of its parent.
        /// </summary>
        private View CreateGenderSelectionView()
        {
            var grid = new Grid
            {
                RowSpacing = 15,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 40)
            };
            // Row 0 holds the prompt spanning both columns; row 1 holds one icon per star column,
            // so the two icons split the width equally.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // One medium size is shared by the label and its spans so the bold and plain parts of
            // the prompt match.
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span
            {
                Text = "You",
                FontFamily = (string)FindResource("AppBoldFontFamily"),
                FontSize = mediumSize
            });
            // A separate plain span keeps the space out of the bold font span.
            formattedText.Spans.Add(new Span { Text = " " });
            formattedText.Spans.Add(new Span { Text = "have a...", FontSize = mediumSize });

            var prompt = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = mediumSize,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = formattedText
            };
            Grid.SetRow(prompt, 0);
            Grid.SetColumn(prompt, 0);
            Grid.SetColumnSpan(prompt, 2);
            grid.Children.Add(prompt);

            grid.Children.Add(CreateGenderIcon(0, "\uE913",
                "BindingContext.SelectCurrentUserMaleCommand",
                "BindingContext.IsCurrentUserMaleSelected"));
            grid.Children.Add(CreateGenderIcon(1, "\uE912",
                "BindingContext.SelectCurrentUserFemaleCommand",
                "BindingContext.IsCurrentUserFemaleSelected"));

            return grid;
        }

        private GradientLabel CreateGenderIcon(int column, string glyph, string commandPath, string selectedPath)
        {
            var icon = new GradientLabel
            {
                Style = (Style)FindResource("BrandIcon"),
                Text = glyph,
                FontSize = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(icon, 1);
            Grid.SetColumn(icon, column);
            // Both gradient stops start as the same base colour so an unselected icon reads as
            // plain; dynamic resources let a theme change recolour it.
            icon.SetDynamicResource(GradientLabel.TextColor1Property, "BaseTextColor");
            icon.SetDynamicResource(GradientLabel.TextColor2Property, "BaseTextColor");

            var tap = new TapGestureRecognizer();
            // Bindings use the page as source with a "BindingContext." path, so they follow
            // whatever view model is assigned to the page later, not the icon's own context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
            icon.GestureRecognizers.Add(tap);

            // The trigger compares the bound bool against the string "True"; Xamarin.Forms
            // converts the value to the bound type before comparing, so only a true selection
            // applies the gradient.
            var selectedTrigger = new DataTrigger(typeof(GradientLabel))
            {
                Binding = new Binding(selectedPath, source: this),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = GradientLabel.TextColor1Property,
                Value = new DynamicResource("BrandColorOrange")
            });
            selectedTrigger.Setters.Add(new Setter
            {
                Property = GradientLabel.TextColor2Property,
                Value = new DynamicResource("BrandColorPurple")
            });
            icon.Triggers.Add(selectedTrigger);

            return icon;
        }

        /// <summary>
        /// Page resources win over application resources; returns null when neither has the key, so
        /// callers' casts yield null rather than throwing.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
