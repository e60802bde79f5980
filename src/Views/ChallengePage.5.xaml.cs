using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using ZenroTix.Converters;

namespace ZenroTix.Views
{
    public partial class ChallengePage
    {
        private sealed partial class o
        {
            internal object LoadDataTemplate()
            {
                // Builds one challenge row: a swipe view whose right-side delete action and
                // complete button invoke commands on the page's binding context, passing the row's
                // Id.
                var swipeView = new SwipeView();
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                // The swipe view gets its own name scope so that FindReference can search it
                // before the enclosing scopes.
                Xamarin.Forms.Internals.NameScope.SetNameScope(swipeView, nameScope);

                // Closing the swipe after the delete is invoked keeps a row from staying swiped
                // open.
                var swipeItems = new SwipeItems { SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close };

                var deleteItem = new SwipeItemView();
                // The row's binding context is the challenge item, so the page's command must be
                // reached through the element named "challengePage". The lookup throws when no
                // name scope in reach knows that name.
                deleteItem.SetBinding(SwipeItemView.CommandProperty, new Binding("BindingContext.DeleteChallengeCommand", source: FindReference("challengePage", swipeView)));
                deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, "Id");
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
                // The ring and the point label share column 0 and are both centred, so the label
                // is drawn inside the ring; the label is added second and so lies on top.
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
                // Binding to "." hands the converter the whole item rather than one property.
                timeLeftLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new ChallengeTimeLeftConverter()));
                timeLeftLabel.FontSize = 13;
                timeLeftLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
                textStack.Children.Add(timeLeftLabel);

                grid.Children.Add(textStack);

                var completeButton = new Button();
                Grid.SetColumn(completeButton, 2);
                completeButton.Style = (Style)FindStaticResource("PrimaryActionButtonStyle");
                // The button is visible only while CompletionAccepted is false; the converter
                // inverts the flag.
                completeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CompletionAccepted", converter: new InverseBooleanConverter()));
                completeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CompleteSentChallengeCommand", source: FindReference("challengePage", swipeView)));
                completeButton.SetBinding(Button.CommandParameterProperty, "Id");
                completeButton.Text = "Complete";
                completeButton.HeightRequest = 30;
                completeButton.VerticalOptions = LayoutOptions.Center;
                completeButton.FontSize = 12;
                // A corner radius of half the 30 height gives the button rounded ends.
                completeButton.CornerRadius = 15;
                grid.Children.Add(completeButton);

                swipeView.Content = grid;
                return swipeView;
            }

            /// <summary>
            /// Searches the template root first, then each parent value in order, and returns the
            /// first match found in any name scope. Entries that are not bindable objects are
            /// skipped.
            /// </summary>
            private object FindReference(string name, BindableObject templateRoot)
            {
                foreach (var bindable in new object[] { templateRoot }.Concat(parentValues).OfType<BindableObject>())
                {
                    var found = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                    if (found != null)
                        return found;
                }
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }

            /// <summary>
            /// Parent resources are searched in order before the application's resources, so the
            /// first parent defining the key wins. An unknown key throws rather than returning
            /// null, which would fail the Style casts.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }
        }
    }
}
