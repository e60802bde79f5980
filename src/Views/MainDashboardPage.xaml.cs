/*
 * Builds the main dashboard page: a bindable layout of expandable cards, a partner list, and a
 * sliding sheet for choosing a partner. The constructor builds both item templates in code. Card
 * construction goes through DashboardCardLoader, which resolves styles from the layout, then the
 * page, then the application resources. Each card header navigates through the view model's
 * NavigateToPageCommand, while its expand icon only toggles the card. The sheet's open or closed
 * state is read from the arrow label's rotation and not from a separate field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenroTix.Controls;
using ZenroTix.Converters;
using ZenroTix.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDashboardPage : ContentPage, IDestructible
    {
        /// <summary>
        /// Cast with as, so this is null whenever the binding context is not a
        /// MainDashboardPageViewModel.
        /// </summary>
        MainDashboardPageViewModel ViewModel
        {
            get { return BindingContext as MainDashboardPageViewModel; }
        }
        public MainDashboardPage()
        {
            InitializeComponent();

            // The card template has no constructor delegate; LoadTemplate is set to the loader, so
            // each item the layout shows gets a fresh expander tree from
            // DashboardCardLoader.LoadDataTemplate.
            var cardTemplate = new DataTemplate();
            // parentValues orders the resource search for the card styles: the DataTemplate is not
            // a VisualElement and is passed over, so DashboardOptionsLayout is tried first, then
            // this page.
            var cardLoader = new DashboardCardLoader { root = this, parentValues = new object[] { cardTemplate, DashboardOptionsLayout, this } };
            ((IDataTemplate)cardTemplate).LoadTemplate = new Func<object>(cardLoader.LoadDataTemplate);
            BindableLayout.SetItemTemplate(DashboardOptionsLayout, cardTemplate);
            // Partner rows come from a code-built ViewCell template; see
            // CreatePartnerSelectionTemplate.
            PartnerListView.ItemTemplate = CreatePartnerSelectionTemplate();
        }

        public void Destroy()
        {
            
        }

        public double GetProportionCoordinate(double proportion)
        {
            // Scales a 0-to-1 fraction by the page height, e.g. 0.25 on an 800-unit-high page
            // gives 200.
            return proportion * Height;
        }
        private async void DismissTopSheet()
        {
            // Math.Min(0, -1000) is -1000, so this is Math.Max(-1000, -0) and resolves to 0:
            // closing moves the sheet back to translation Y 0 at any page height.
            var close = Math.Max(Math.Min(0, -1000), -(Math.Abs(GetProportionCoordinate(0))));
            // The partner grid is hidden before the slide starts, so it is not shown while the
            // sheet moves away.
            ManagePartnerGrid.IsVisible = false;
            await bottomSheet.TranslateTo(bottomSheet.X, close, 400, Easing.SinOut);
        }
        private async void OpenTopSheet()
        {
            // Math.Max(-1000, Height) yields the full page height, e.g. 800, so opening pushes the
            // sheet's Y translation down by one page height; the grid is shown only after the 400
            // ms slide ends.
            var open = Math.Max(Math.Min(0, -1000), Math.Abs(GetProportionCoordinate(1)));
            await bottomSheet.TranslateTo(bottomSheet.X, open, 400, Easing.SinIn);
            ManagePartnerGrid.IsVisible = true;

        }

        private async void SelectPartner_Tapped(object sender, EventArgs e)
        {
            // Rotation 180 is the open state. It is set exactly after each rotation so this
            // equality test matches on the next tap.
            if (ArrowLabel.Rotation == 180)
            {
                // The sheet methods are async void and are not awaited, so the sheet slide and the
                // arrow rotation run together over the same 400 ms.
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
            // Climbs four parents from the tapped label, which depends on the exact nesting built
            // in DashboardCardLoader. If the header layout changes, a different ancestor is
            // reached and the cast throws InvalidCastException.
            Expander expander = (Expander)((Label)sender).Parent.Parent.Parent.Parent;
            expander.IsExpanded = !expander.IsExpanded;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        private void Expander_BindingContextChanged(object sender, EventArgs e)
        {
            // Runs each time a card gets a new item. Clearing the header's recognizers before
            // adding keeps exactly one tap handler per header, so handlers do not stack up.
            var items = ((Expander)sender).Header.GestureRecognizers;
            if(items.Count > 0){
               ((Expander)sender).Header.GestureRecognizers.Remove(items[0]);
            }
            
            ((Expander)sender).Header.GestureRecognizers.Clear();
            ((Expander)sender).Header.GestureRecognizers.Add(new TapGestureRecognizer { Command = ViewModel.NavigateToPageCommand, CommandParameter = ((Expander)sender).ClassId });
        }

        private DataTemplate CreateCenteredTextTemplate()
        {
            // Each call returns a new template whose label binds to the item itself, so each
            // help-text string in the card's list becomes one centered, wrapping label.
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
            // Builds a 55-high row per partner: the nickname fills the star column, and a 75-wide
            // fixed column holds the Select button.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(20, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

                var nicknameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // No wrap keeps long nicknames on one line inside the fixed row height.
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
                // The row's binding context is the partner item, so the command is read from this
                // page's BindingContext through an explicit source, and the partner's ID is passed
                // as the parameter.
                selectButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangePartnerCommand", source: this));
                selectButton.SetBinding(Button.CommandParameterProperty, new Binding("ID"));
                Grid.SetColumn(selectButton, 1);
                grid.Children.Add(selectButton);

                return new ViewCell
                {
                    Height = 55,
                    View = grid
                };
            });
        }

        private object LookupStaticResource(string key)
        {
            // Page resources are checked before application resources; null is returned instead of
            // throwing when neither has the key.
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

        /// <summary>
        /// Holds the page and the resource-search chain for one card template. LoadDataTemplate
        /// runs once per displayed item.
        /// </summary>
        private sealed class DashboardCardLoader
        {
            internal MainDashboardPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var expander = new Expander();
                var nameScope = new NameScope();
                // The expander gets its own name scope so every card can register its own
                // HeaderGrid without a clash between cards.
                NameScope.SetNameScope(expander, nameScope);
                var headerGrid = new Grid();
                ((INameScope)nameScope).RegisterName("HeaderGrid", headerGrid);
                if (headerGrid.StyleId == null)
                {
                    headerGrid.StyleId = "HeaderGrid";
                }
                // ClassId carries the item's PageName. Expander_BindingContextChanged reads it as
                // the navigation command parameter.
                expander.SetBinding(Element.ClassIdProperty, new Binding("PageName"));
                // Hooked here so every new card replaces its header tap handler once its item
                // arrives.
                expander.BindingContextChanged += new EventHandler(root.Expander_BindingContextChanged);
                expander.SetValue(View.MarginProperty, new Thickness(0, 5));
                expander.SetValue(Expander.ExpandAnimationEasingProperty, Easing.Linear);
                expander.SetValue(Expander.CollapseAnimationEasingProperty, Easing.Linear);
                // Two-way, so expanding or collapsing in the UI writes back to IsDetailVisible,
                // and changes in the item open or close the card.
                expander.SetBinding(Expander.IsExpandedProperty, new Binding("IsDetailVisible", BindingMode.TwoWay));

                var frame = new Frame();
                frame.SetValue(Frame.CornerRadiusProperty, 30f);
                // Shadow is enabled only when the runtime platform is Android.
                frame.HasShadow = Device.RuntimePlatform == Device.Android;
                frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageLayerColor");
                frame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(5, 0));
                frame.SetValue(View.MarginProperty, new Thickness(3, 0));

                headerGrid.Style = (Style)FindStaticResource("ExpanderLayoutStyle");
                var columnDefinition = new global::Xamarin.Forms.ColumnDefinition();
                // Columns are fixed 40 for the brand icon, star for the name, and two Auto columns
                // sized by the two icon labels.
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
                // Size, style and glyph text all come from BrandIcon through three separate
                // converters. The two gradient colors follow theme resources dynamically.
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
                // Tapping this icon toggles expansion through Expander_Tapped, separately from the
                // header tap, which navigates.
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
                // The frame wraps the grid, and the frame itself becomes the expander header,
                // which is where the navigation tap is attached.
                frame.SetValue(ContentView.ContentProperty, headerGrid);

                expander.SetValue(Expander.HeaderProperty, frame);
                var stackLayout = new StackLayout();
                // The card body lists the item's HelpText entries, each rendered through
                // HelpTextLoader.
                stackLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("HelpText"));
                var dataTemplate = new DataTemplate();
                var itemTemplate = new HelpTextLoader
                {
                    root = root,
                    parentValues = new object[] { dataTemplate, stackLayout, expander }.Concat(parentValues).ToArray()
                };
                ((IDataTemplate)dataTemplate).LoadTemplate = new Func<object>(itemTemplate.LoadDataTemplate);
                stackLayout.SetValue(BindableLayout.ItemTemplateProperty, dataTemplate);
                stackLayout.SetValue(StackLayout.SpacingProperty, 10d);
                stackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(10, 5));
                stackLayout.SetValue(View.MarginProperty, new Thickness(10, 5));
                // Corner radius is set through the app's attached effect property and not on the
                // layout itself.
                stackLayout.SetValue(global::ZenroTix.Effects.Effects.CornerRadiusProperty, 15d);
                stackLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageLayerColor");
                expander.SetValue(Expander.ContentProperty, stackLayout);
                return expander;
            }

            private object FindStaticResource(string key)
            {
                // Only VisualElements are searched, in array order. The first match wins, so a key
                // defined on the options layout overrides the same key on the page.
                foreach (var element in parentValues.OfType<VisualElement>())
                {
                    if (element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                // Unlike LookupStaticResource, this indexer throws KeyNotFoundException when the
                // application resources lack the key, and the card then fails to build.
                return Application.Current.Resources[key];
            }
        }

        /// <summary>
        /// One help text of a dashboard card.
        /// </summary>
        private sealed class HelpTextLoader
        {
            internal MainDashboardPage root;
            internal object[] parentValues;

            /// <summary>
            /// Builds a new centered-text template on each call and returns its content, one Label
            /// bound to the help-text item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.CreateCenteredTextTemplate().CreateContent();
            }
        }
    }
}
