/*
 * Code-behind for a Prism-navigated page that shows challenges and rewards in four expanders, each
 * holding a bindable layout of rows. The constructor gives three of those layouts row templates
 * built in code; every row binds to fields of its list item and reaches page-level commands
 * through the page's BindingContext, the view model. The view model raises four events that the
 * page answers by re-measuring the matching expander; OnAppearing attaches the handlers and
 * Destroy removes them, so both must see the same view model. Header taps rotate an arrow label
 * between 0 and 180 degrees, and style and resource lookups search the page's resources before the
 * application's.
 */
using System;
using System.Linq;
using ZenroTix.Converters;
using ZenroTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Prism.Navigation;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePage : ContentPage, IDestructible
    {
        /// <summary>
        /// Null whenever BindingContext is not a ChallengePageViewModel; OnAppearing and Destroy
        /// dereference it unchecked, so the view model must be set before the page first appears.
        /// </summary>
        private ChallengePageViewModel ViewModel => BindingContext as ChallengePageViewModel;

        public ChallengePage()
        {
            // Must run before the template setup, because it assigns the named layouts and
            // expanders from the XAML; before it they are null.
            InitializeComponent();   

            // Three row templates are built in code; the received reward row is in the XAML. Each
            // row's BindingContext is an item of the list its layout is bound to.
            BindableLayout.SetItemTemplate(ReceivedChallengesLayout, CreateReceivedChallengeTemplate());
            var sentChallengeLoader = new SentChallengeLoader();
            // Must be set before any sent-challenge row is built. The page is the only entry, so
            // row lookups search the row itself, then this page, and for resources then the
            // application.
            sentChallengeLoader.parentValues = new object[] { this };
            // A DataTemplate built from a Func calls LoadDataTemplate once per item, so every row
            // gets its own fresh set of views.
            BindableLayout.SetItemTemplate(SentChallengesLayout, new DataTemplate(sentChallengeLoader.LoadDataTemplate));
            BindableLayout.SetItemTemplate(SentRewardsLayout, new DataTemplate(CreateRewardItemView));
        }

        protected override void OnAppearing()
        {
            // Handlers are taken off before they are attached, so each stays attached once after
            // the page disappears. Only Destroy detaches them.
            ViewModel.ForceUpdateSentExpander -= ForceUpdateSentExpander;
            ViewModel.ForceUpdateReceivedExpander -= ForceUpdateReceivedExpander;
            ViewModel.ForceUpdateSentRewardExpander -= ForceUpdateSentRewardExpander;
            ViewModel.ForceUpdateReceivedRewardExpander -= ForceUpdateReceivedRewardExpander;
            ViewModel.ForceUpdateSentExpander += ForceUpdateSentExpander;
            ViewModel.ForceUpdateReceivedExpander += ForceUpdateReceivedExpander;
            ViewModel.ForceUpdateSentRewardExpander += ForceUpdateSentRewardExpander;
            ViewModel.ForceUpdateReceivedRewardExpander += ForceUpdateReceivedRewardExpander;
        }

        protected override void OnDisappearing()
        {
        }

        /// <summary>
        /// Handler for the view model's event; ForceUpdateSize makes the expander recompute its
        /// size, so the height it shows follows rows added or removed after it was last measured.
        /// </summary>
        public void ForceUpdateSentExpander()
        {
            SentExpander.ForceUpdateSize();
        }

        public void ForceUpdateReceivedExpander()
        {
            ReceivedExpander.ForceUpdateSize();
        }

        public void ForceUpdateSentRewardExpander()
        {
            SentRewardsExpander.ForceUpdateSize();
        }

        public void ForceUpdateReceivedRewardExpander()
        {
            ReceivedRewardsExpander.ForceUpdateSize();
        }

        /// <summary>
        /// The arrow is found by position as child 3 of the grid named ReceivedHeaderGrid;
        /// reordering that grid's children changes which element rotates, and a non-Label there
        /// throws InvalidCastException. Collapsed goes to 0 degrees, expanded to 180, each over 400
        /// ms with SpringIn easing.
        /// </summary>
        async void ReceivedExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("ReceivedHeaderGrid");
            var arrowImage = (Label)grid.Children[3];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Same as the received handler, but this header grid holds the arrow at child index 4.
        /// </summary>
        async void SentExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("SentHeaderGrid");
            var arrowImage = (Label)grid.Children[4];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Reward counterpart of ReceivedExpander_Tapped, with the arrow at child index 3 of
        /// ReceivedRewardsHeaderGrid.
        /// </summary>
        async void ReceivedRewardsExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("ReceivedRewardsHeaderGrid");
            var arrowImage = (Label)grid.Children[3];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Reward counterpart of SentExpander_Tapped, with the arrow at child index 4 of
        /// SentRewardsHeaderGrid.
        /// </summary>
        async void SentRewardsExpander_Tapped(System.Object sender, System.EventArgs e)
        {
            var senderExpander = (Expander)sender;
            var grid = ((Element)senderExpander.Header).FindByName<Grid>("SentRewardsHeaderGrid");
            var arrowImage = (Label)grid.Children[4];
            if (!senderExpander.IsExpanded)
            {
                await arrowImage.RotateTo(0, 400, Easing.SpringIn);
            }
            else
            {
                await arrowImage.RotateTo(180, 400, Easing.SpringIn);
            }
        }

        /// <summary>
        /// Prism calls this through IDestructible when it tears the page down; it is the only place
        /// the four handlers are removed, so the view model stops holding the page.
        /// </summary>
        public void Destroy()
        {
            ViewModel.ForceUpdateSentExpander -= ForceUpdateSentExpander;
            ViewModel.ForceUpdateReceivedExpander -= ForceUpdateReceivedExpander;
            ViewModel.ForceUpdateSentRewardExpander -= ForceUpdateSentRewardExpander;
            ViewModel.ForceUpdateReceivedRewardExpander -= ForceUpdateReceivedRewardExpander;
        }

        #region Properties

        public ChallengePageViewModel ChallengePageViewModel { get; private set; }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform does not pop the page;
        /// the base result is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            return true;
        }

        #endregion

        #region Templates

        private DataTemplate CreateReceivedChallengeTemplate()
        {
            // The method group becomes the template's factory, so CreateReceivedChallengeView runs
            // once for each received challenge.
            return new DataTemplate(CreateReceivedChallengeView);
        }

        /// <summary>
        /// Builds one received-challenge row whose BindingContext is the list item; it binds
        /// PointValue, Text, PartnerMarkedComplete and Id from that item.
        /// </summary>
        private View CreateReceivedChallengeView()
        {
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Column 0 sizes to the 30-unit circle, column 1 takes all remaining width for the
            // text, column 2 sizes to the button.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var pointCircle = new Ellipse
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                HeightRequest = 30,
                StrokeThickness = 1
            };
            // Dynamic resources keep following the resource dictionaries, so a later change to
            // these keys recolors existing rows.
            pointCircle.SetDynamicResource(Shape.StrokeProperty, "OrangeColorSolidBrush");
            pointCircle.SetDynamicResource(Shape.FillProperty, "BasePageColor");
            Grid.SetColumn(pointCircle, 0);
            grid.Children.Add(pointCircle);

            var pointLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            pointLabel.SetBinding(Label.TextProperty, new Binding("PointValue"));
            // Shares column 0 with the ellipse and is added after it, so the number draws centered
            // on top of the circle.
            Grid.SetColumn(pointLabel, 0);
            grid.Children.Add(pointLabel);

            var textStack = new StackLayout
            {
                Margin = new Thickness(12)
            };
            Grid.SetColumn(textStack, 1);

            var textLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center
            };
            textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textStack.Children.Add(textLabel);

            var timeLeftLabel = new Label
            {
                FontSize = 13
            };
            // The "." path hands the whole row item, not one property, to
            // ChallengeTimeLeftConverter.
            timeLeftLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new ChallengeTimeLeftConverter()));
            timeLeftLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
            textStack.Children.Add(timeLeftLabel);

            grid.Children.Add(textStack);

            // FindStyle may return null, which leaves the button with its default look before the
            // explicit settings below apply.
            var completeButton = new Button
            {
                Style = FindStyle("PrimaryActionButtonStyle"),
                Text = "Complete",
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                CornerRadius = 15
            };
            Grid.SetColumn(completeButton, 2);
            // The button is hidden once PartnerMarkedComplete is true; the inverse converter turns
            // false into visible.
            completeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PartnerMarkedComplete", converter: new InverseBooleanConverter()));
            // The row's BindingContext is the item, so the binding uses the page as source and
            // walks its BindingContext to reach the view-model command.
            completeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CompleteReceivedChallengeCommand", source: this));
            // The item's Id is the parameter that tells the command which challenge to complete.
            completeButton.SetBinding(Button.CommandParameterProperty, new Binding("Id"));
            grid.Children.Add(completeButton);

            return grid;
        }

        /// <summary>
        /// Checks the page's Resources first, then the application's; a missing key, or a value
        /// that is not a Style, yields null instead of an exception.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Unlike FindStyle, the application fallback uses the dictionary indexer, so a key absent
        /// from both levels is not turned into null, and Application.Current must exist.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one sent-reward row: a swipe view whose right-hand swipe item deletes the reward,
        /// over a grid showing point cost, text and redeemed state.
        /// </summary>
        private View CreateRewardItemView()
        {
            // The cast requires the FontIconFill resource to be a Style; a value of another type
            // throws InvalidCastException.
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
            // Same page-as-source pattern as the complete button, so swiping reaches
            // DeleteRewardCommand on the view model with the reward's Id.
            deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("BindingContext.DeleteRewardCommand", source: this));
            deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("Id"));

            // Close shuts the swipe view after the delete item is invoked, rather than leaving it
            // open.
            var rightItems = new SwipeItems { SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close };
            rightItems.Add(deleteItem);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // GridLength.Star is one star unit, the same as the explicit 1-star column in the
            // received row.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // At 40 units this circle is larger than the 30-unit circles in the challenge rows.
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
            Grid.SetColumn(pointsCircle, 0);
            grid.Children.Add(pointsCircle);

            var pointsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            pointsLabel.SetBinding(Label.TextProperty, new Binding("PointCost"));
            // Font size is derived from PointCost by ChallengePointsFontSizeConverter, alongside
            // the text binding on the same value.
            pointsLabel.SetBinding(Label.FontSizeProperty, new Binding("PointCost", converter: new ChallengePointsFontSizeConverter()));
            Grid.SetColumn(pointsLabel, 0);
            grid.Children.Add(pointsLabel);

            var textStack = new StackLayout { Margin = new Thickness(12) };
            Grid.SetColumn(textStack, 1);

            var textLabel = new Label { VerticalOptions = LayoutOptions.Center };
            textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
            textStack.Children.Add(textLabel);

            // "Not redeemed" in orange is the default state; the trigger below replaces both text
            // and color.
            var redeemedLabel = new Label
            {
                FontSize = 13,
                Text = "Not redeemed"
            };
            redeemedLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorOrange");

            // When IsRedeemed matches the trigger's Value, its two setters apply; once it stops
            // matching, the label returns to its default text and color.
            var redeemedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsRedeemed"),
                Value = "True"
            };
            redeemedTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Redeemed" });
            // Wrapping the key in DynamicResource keeps the green tied to the resource dictionary
            // rather than a fixed color.
            redeemedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("BrandColorGreen") });
            redeemedLabel.Triggers.Add(redeemedTrigger);
            textStack.Children.Add(redeemedLabel);

            grid.Children.Add(textStack);

            // The swipe view is the row's root, so the item's BindingContext flows down to both
            // the grid and the swipe item.
            var swipeView = new SwipeView
            {
                RightItems = rightItems,
                Content = grid
            };
            return swipeView;
        }

        /// <summary>
        /// Builds sent-challenge rows; unlike the page's own template methods it cannot use this,
        /// so it finds the page by name and resources through parentValues.
        /// </summary>
        private sealed class SentChallengeLoader
        {
            /// <summary>
            /// The elements a row looks in for names and resources after its own: the page.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView();
                // Every row gets its own empty name scope; FindReference checks it first, finds
                // nothing there, and falls through to the page.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(swipeView, nameScope);

                var swipeItems = new SwipeItems { SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close };

                var deleteItem = new SwipeItemView();
                // Resolves the element named challengePage once, when the row is built; that name
                // must exist in the page's XAML name scope, otherwise building a row throws.
                deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("BindingContext.DeleteChallengeCommand", source: FindReference("challengePage", swipeView)));
                deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, "Id");
                // Gives the delete item a fixed 80-unit width in the revealed swipe area.
                deleteItem.WidthRequest = 80;

                var deleteIcon = new Label
                {
                    Style = (Style)FindStaticResource("FontIconFill"),
                    Text = "\uEA15",
                    Margin = new Thickness(0, 0, 10, 0),
                    FontSize = 22,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deleteIcon.SetDynamicResource(Label.TextColorProperty, "BrandColorOrange");

                deleteItem.Content = deleteIcon;
                swipeItems.Add(deleteItem);
                swipeView.RightItems = swipeItems;

                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var pointCircle = new Ellipse
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 30
                };
                // Same circle as the received row, with stroke thickness set after construction
                // instead of in the initializer.
                Grid.SetColumn(pointCircle, 0);
                pointCircle.SetDynamicResource(Shape.StrokeProperty, "OrangeColorSolidBrush");
                pointCircle.StrokeThickness = 1;
                pointCircle.SetDynamicResource(Shape.FillProperty, "BasePageColor");
                grid.Children.Add(pointCircle);

                var pointLabel = new Label();
                pointLabel.SetBinding(Label.TextProperty, "PointValue");
                Grid.SetColumn(pointLabel, 0);
                pointLabel.HorizontalOptions = LayoutOptions.Center;
                pointLabel.VerticalOptions = LayoutOptions.Center;
                pointLabel.FontSize = 12;
                grid.Children.Add(pointLabel);

                var textStack = new StackLayout { Margin = new Thickness(12) };
                Grid.SetColumn(textStack, 1);

                var textLabel = new Label();
                textLabel.SetBinding(Label.TextProperty, "Text");
                textLabel.VerticalOptions = LayoutOptions.Center;
                textStack.Children.Add(textLabel);

                var timeLeftLabel = new Label();
                // Gives the row item as a whole to ChallengeTimeLeftConverter, as the received row
                // does.
                timeLeftLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new ChallengeTimeLeftConverter()));
                timeLeftLabel.FontSize = 13;
                timeLeftLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
                textStack.Children.Add(timeLeftLabel);

                grid.Children.Add(textStack);

                var completeButton = new Button();
                Grid.SetColumn(completeButton, 2);
                // The style is read once when the row is built, while the colors set through
                // SetDynamicResource keep following their resources.
                completeButton.Style = (Style)FindStaticResource("PrimaryActionButtonStyle");
                // Sent rows hide Complete once CompletionAccepted is true, where received rows use
                // PartnerMarkedComplete instead.
                completeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompletionAccepted", converter: new InverseBooleanConverter()));
                // Sent rows call CompleteSentChallengeCommand, reached through the named page's
                // BindingContext, with the item's Id.
                completeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CompleteSentChallengeCommand", source: FindReference("challengePage", swipeView)));
                completeButton.SetBinding(Button.CommandParameterProperty, "Id");
                completeButton.Text = "Complete";
                completeButton.HeightRequest = 30;
                completeButton.VerticalOptions = LayoutOptions.Center;
                completeButton.FontSize = 12;
                completeButton.CornerRadius = 15;
                grid.Children.Add(completeButton);

                swipeView.Content = grid;
                return swipeView;
            }

            /// <summary>
            /// Searches name scopes in order: the row's root, then every BindableObject in
            /// parentValues, returning the first match.
            /// </summary>
            private object FindReference(string name, BindableObject templateRoot)
            {
                // OfType drops any entry that is not a BindableObject; elements without a name
                // scope are skipped through the null-conditional.
                foreach (var bindable in new object[] { templateRoot }.Concat(parentValues).OfType<BindableObject>())
                {
                    var found = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                    if (found != null)
                        return found;
                }
                // Reached when neither the row nor the page registers the name, which stops the
                // row from being built.
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }

            /// <summary>
            /// Looks only at VisualElements in parentValues, then at the application's resources;
            /// unlike FindStyle, a missing key throws instead of returning null.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // Application.Current may be null here; the null-conditional then skips to the
                // throw.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }
        }
    }
}
