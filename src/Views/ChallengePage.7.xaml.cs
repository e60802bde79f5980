using Prism.Navigation;
using ZenroTix.Services;
using ZenroTix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using ZenroTix.Domain.Interfaces;
namespace ZenroTix.Views
{
    public partial class ChallengePage : ContentPage, IDestructible
    {
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Falls back to application resources when the page has none or lacks the key; the
            // indexer throws if the key is missing there too.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one swipeable reward row; the delete action appears only from the right side.
        /// </summary>
        private View CreateRewardItemView()
        {
            var deleteLabel = new Label
            {
                Style = (Style)FindResource("FontIconFill"),
                Text = "\uEA15",
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 22,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            deleteLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorOrange");

            var deleteItem = new SwipeItemView { Content = deleteLabel };
            // The binding source is the page, not the item, because each row's BindingContext is
            // the reward; the command lives on the page's view model.
            deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("BindingContext.DeleteRewardCommand", source: this));
            // Without a source this binds against the row's reward, so the command receives that
            // reward's Id.
            deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("Id"));

            // Closing after invoke keeps a swiped row from staying open once its reward is
            // deleted.
            var rightItems = new SwipeItems { SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close };
            rightItems.Add(deleteItem);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var pointsCircle = new Ellipse
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                StrokeThickness = 1
            };
            pointsCircle.SetDynamicResource(Shape.StrokeProperty, "OrangeColorSolidBrush");
            pointsCircle.SetDynamicResource(Shape.FillProperty, "BasePageColor");
            // The circle and points label share column 0 so the number sits centred inside the
            // ring; the label is added after, drawing on top.
            Grid.SetColumn(pointsCircle, 0);
            grid.Children.Add(pointsCircle);

            var pointsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            pointsLabel.SetBinding(Label.TextProperty, new Binding("PointCost"));
            pointsLabel.SetBinding(Label.FontSizeProperty, new Binding("PointCost", converter: new ChallengePointsFontSizeConverter()));
            Grid.SetColumn(pointsLabel, 0);
            grid.Children.Add(pointsLabel);

            var textStack = new StackLayout { Margin = new Thickness(12) };
            Grid.SetColumn(textStack, 1);

            var textLabel = new Label { VerticalOptions = LayoutOptions.Center };
            textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textStack.Children.Add(textLabel);

            var redeemedLabel = new Label
            {
                FontSize = 13,
                Text = "Not redeemed"
            };
            redeemedLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorOrange");

            // The trigger compares against the string "True"; Xamarin.Forms converts the bound
            // boolean for comparison, so a false or null IsRedeemed leaves the default text and
            // colour.
            var redeemedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsRedeemed"),
                Value = "True"
            };
            redeemedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Redeemed" });
            // A DynamicResource value keeps the green tracking theme changes while the trigger is
            // active.
            redeemedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("BrandColorGreen") });
            redeemedLabel.Triggers.Add(redeemedTrigger);
            textStack.Children.Add(redeemedLabel);

            grid.Children.Add(textStack);

            var swipeView = new SwipeView
            {
                RightItems = rightItems,
                Content = grid
            };
            return swipeView;
        }
    }
}
