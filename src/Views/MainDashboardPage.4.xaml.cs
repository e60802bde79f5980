using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDashboardPage : ContentPage, IDestructible
    {
        private DataTemplate CreateCenteredTextTemplate()
        {
            // The factory runs once for every row the list creates, so each row gets its own label
            // bound to the whole item.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("."));
                return label;
            });
        }

        private DataTemplate CreatePartnerSelectionTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(20, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The button column is a fixed 75 units wide, and the nickname takes the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

                var nicknameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                nicknameLabel.SetBinding(Label.TextProperty, new Binding("Nickname"));
                Grid.SetColumn(nicknameLabel, 0);
                grid.Children.Add(nicknameLabel);

                var selectButton = new Button
                {
                    Text = "Select",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    HeightRequest = 30,
                    CornerRadius = 15,
                    Style = LookupStaticResource("PrimaryActionButtonStyle") as Style
                };
                // Each row's binding context is one partner item, so the command path is resolved
                // against the page ("source: this") to reach the page view model's
                // ChangePartnerCommand; the item's ID is passed as the parameter.
                selectButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangePartnerCommand", source: this));
                selectButton.SetBinding(Button.CommandParameterProperty, new Binding("ID"));
                Grid.SetColumn(selectButton, 1);
                grid.Children.Add(selectButton);

                // The fixed row height of 55 leaves room for the 30-high button.
                return new ViewCell
                {
                    Height = 55,
                    View = grid
                };
            });
        }

        /// <summary>
        /// Page resources win over application resources with the same key. The result is null when
        /// neither has the key, and then the button's Style is left null.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
