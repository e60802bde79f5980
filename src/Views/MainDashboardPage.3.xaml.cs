using Prism.Navigation;

using System;
using System.Linq;
using ZenroTix.Controls;
using ZenroTix.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenroTix.Views
{
    public partial class MainDashboardPage : ContentPage, IDestructible
    {
        private sealed partial class am
        {
            /// <summary>
            /// Builds one dashboard card per section: an Expander whose header is a rounded Frame
            /// and whose body lists the section's help texts. Called once per item through the
            /// owning DataTemplate, so every card gets its own controls and converters.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var expander = new Expander();
                var nameScope = new NameScope();
                NameScope.SetNameScope(expander, nameScope);
                var headerGrid = new Grid();
                ((INameScope)nameScope).RegisterName("HeaderGrid", headerGrid);
                // Keeps any StyleId that is already set; otherwise uses the registered name so the
                // grid can be identified the same way as through the name scope.
                if (headerGrid.StyleId == null)
                {
                    headerGrid.StyleId = "HeaderGrid";
                }
                expander.SetBinding(Element.ClassIdProperty, new Binding("PageName"));
                expander.BindingContextChanged += new EventHandler(root.Expander_BindingContextChanged);
                expander.SetValue(View.MarginProperty, new Thickness(0, 5));
                expander.SetValue(Expander.ExpandAnimationEasingProperty, Easing.Linear);
                expander.SetValue(Expander.CollapseAnimationEasingProperty, Easing.Linear);
                // Two-way, so opening or closing the card by touch writes IsDetailVisible back to
                // the section, and the section can open or close its card from code.
                expander.SetBinding(Expander.IsExpandedProperty, new Binding("IsDetailVisible", BindingMode.TwoWay));

                var frame = new Frame();
                frame.SetValue(Frame.CornerRadiusProperty, 30f);
                // Shadows are switched on only on Android; on other platforms the frame relies on
                // its background colour alone.
                frame.HasShadow = Device.RuntimePlatform == Device.Android;
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageLayerColor");
                frame.SetValue(Layout.PaddingProperty, new Thickness(5, 0));
                frame.SetValue(View.MarginProperty, new Thickness(3, 0));

                // Static lookups run once here; a theme change does not restyle existing cards,
                // unlike the SetDynamicResource colours, which follow the current theme.
                headerGrid.Style = (Style)FindStaticResource("ExpanderLayoutStyle");
                var columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                // Column layout: 40 units for the brand icon, the title takes the remaining width,
                // and both trailing icons size to their glyphs.
                columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40"));
                headerGrid.ColumnDefinitions.Add(columnDefinition);
                var columnDefinition1 = new global::Xamarin.Forms.ColumnDefinition();
                columnDefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                headerGrid.ColumnDefinitions.Add(columnDefinition1);
                var columnDefinition2 = new global::Xamarin.Forms.ColumnDefinition();
                columnDefinition2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                headerGrid.ColumnDefinitions.Add(columnDefinition2);
                var columnDefinition3 = new global::Xamarin.Forms.ColumnDefinition();
                columnDefinition3.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                headerGrid.ColumnDefinitions.Add(columnDefinition3);

                var gradientLbl = new GradientLabel();
                gradientLbl.SetValue(Grid.ColumnProperty, 0);
                // All three bindings read BrandIcon, so one value chooses the glyph, its font
                // style and its size together.
                gradientLbl.SetBinding(Label.FontSizeProperty, new Binding("BrandIcon", converter: new FontIconSizeConverter()));
                gradientLbl.SetBinding(VisualElement.StyleProperty, new Binding("BrandIcon", converter: new FontIconStyleConverter()));
                gradientLbl.SetBinding(Label.TextProperty, new Binding("BrandIcon", converter: new FontIconKeyConverter()));
                gradientLbl.SetDynamicResource(GradientLabel.TextColor1Property, "BrandColorOrange");
                gradientLbl.SetDynamicResource(GradientLabel.TextColor2Property, "BrandColorPurple");
                gradientLbl.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                gradientLbl.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                headerGrid.Children.Add(gradientLbl);

                var nameLbl = new Label();
                nameLbl.SetValue(Grid.ColumnProperty, 1);
                nameLbl.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLbl.Style = (Style)FindStaticResource("ExpanderTitleTextStyle");
                // NoWrap keeps a long title on one line so every header stays the same height.
                nameLbl.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                headerGrid.Children.Add(nameLbl);

                var expandIconLbl = new Label();
                expandIconLbl.SetValue(Grid.ColumnProperty, 2);
                expandIconLbl.SetValue(View.MarginProperty, new Thickness(0, 0, 15, 0));
                expandIconLbl.Style = (Style)FindStaticResource("FontIcon");
                expandIconLbl.SetValue(Label.TextProperty, "\uE904");
                expandIconLbl.SetValue(Label.FontSizeProperty, 25d);
                expandIconLbl.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                expandIconLbl.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
                var expandIconTap = new TapGestureRecognizer();
                // Only this icon toggles through the page handler; the fill icon in the last
                // column has no gesture of its own.
                expandIconTap.Tapped += new EventHandler(root.Expander_Tapped);
                expandIconLbl.GestureRecognizers.Add(expandIconTap);
                headerGrid.Children.Add(expandIconLbl);

                var expandIconFillLbl = new Label();
                expandIconFillLbl.SetValue(Grid.ColumnProperty, 3);
                expandIconFillLbl.Style = (Style)FindStaticResource("FontIconFill");
                expandIconFillLbl.SetValue(Label.TextProperty, "\uE93D");
                expandIconFillLbl.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                expandIconFillLbl.SetValue(Label.FontSizeProperty, 28d);
                expandIconFillLbl.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                expandIconFillLbl.SetDynamicResource(Label.TextColorProperty, "BrandColorOrange");
                headerGrid.Children.Add(expandIconFillLbl);
                frame.SetValue(ContentView.ContentProperty, headerGrid);

                expander.SetValue(Expander.HeaderProperty, frame);
                var stackLayout = new StackLayout();
                stackLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("HelpText"));
                var dataTemplate = new DataTemplate();
                // The item template's ancestor chain is this template's own elements prepended to
                // the inherited ones, keeping the innermost-first order FindStaticResource relies
                // on.
                var itemTemplate = new an
                {
                    root = root,
                    parentValues = new object[] { dataTemplate, stackLayout, expander }.Concat(parentValues).ToArray()
                };
                ((IDataTemplate)dataTemplate).LoadTemplate = new Func<object>(itemTemplate.LoadDataTemplate);
                stackLayout.SetValue(BindableLayout.ItemTemplateProperty, dataTemplate);
                stackLayout.SetValue(StackLayout.SpacingProperty, 10d);
                stackLayout.SetValue(Layout.PaddingProperty, new Thickness(10, 5));
                stackLayout.SetValue(View.MarginProperty, new Thickness(10, 5));
                // The layer colour is drawn with rounded corners by the effect, matching the
                // rounded header frame above it.
                stackLayout.SetValue(global::ZenroTix.Effects.Effects.CornerRadiusProperty, 15d);
                stackLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageLayerColor");
                expander.SetValue(Expander.ContentProperty, stackLayout);
                return expander;
            }

            private object FindStaticResource(string key)
            {
                // Walks the enclosing elements innermost first, so a key defined closer to the
                // card shadows the same key defined further out; the application dictionary is
                // only the last resort.
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                // Throws KeyNotFoundException when no enclosing element and no application
                // resource defines the key, so a renamed style key fails when the first card is
                // built.
                return Application.Current.Resources[key];
            }
        }
    }
}
