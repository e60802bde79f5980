/*
 * Builds a Xamarin.Forms page in code that shows a list of matches under a 150-unit header for the
 * selected match, or an empty-state message when HasMatches is false. The header lays out both
 * users' question texts and intensities, plus two pairs of tappable icons for
 * SelectedMatch.IncludeInGame and SelectedMatch.DoneIt. Tapping a list row passes the tapped item
 * to SetSelectedMatchCommand, which drives what the header shows. List rows come from the page's
 * own template, built through the nested MatchItemTemplate.
 */
using ZenroTix.Controls;
using ZenroTix.Converters;
using Prism.Behaviors;
using Xamarin.Forms;

namespace ZenroTix.Views {

    public partial class ViewMatchesPage : ContentPage {

        /// <summary>
        /// These fields are set by InitializeComponent, so they stay null until the constructor has
        /// run it.
        /// </summary>
        ViewMatchesPage viewMatchesPage;
        Label IncludeInGameLabel;
        Label NotIncludeInGameLabel;
        Label DoneItLabel;
        Label NotDoneItLabel;
        ListView MatchesListView;

        public ViewMatchesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// In each icon pair, both labels share one grid cell and have opposite visibility, so only
        /// one shows at a time. The visible icon's tap runs the command for the other state,
        /// passing SelectedMatch.DocumentId. The command path is resolved from the page itself
        /// through "BindingContext.", and the parameter from the recognizer's own context.
        /// </summary>
        private void InitializeComponent() {
            var filterIcon = new FontImageSource();
            var filterToolbarItem = new ToolbarItem();
            var currentUserQuestionLabel = new FadeToLabel();
            var youSaidSpan = new Span();
            var currentUserSpacerSpan = new Span();
            var currentUserIntensitySpan = new Span();
            var currentUserFormattedString = new FormattedString();
            var currentUserIntensityLabel = new FadeToLabel();
            var partnerQuestionLabel = new FadeToLabel();
            var partnerSaidSpan = new Span();
            var partnerSpacerSpan = new Span();
            var partnerIntensitySpan = new Span();
            var partnerFormattedString = new FormattedString();
            var partnerIntensityLabel = new FadeToLabel();
            var answersStackLayout = new StackLayout();
            var answersContainer = new StackLayout();
            var includeTapGestureRecognizer = new TapGestureRecognizer();
            var includeInGameLabel = new Label();
            var notIncludeTapGestureRecognizer = new TapGestureRecognizer();
            var notIncludeInGameLabel = new Label();
            var didTapGestureRecognizer = new TapGestureRecognizer();
            var doneItLabel = new Label();
            var notDidTapGestureRecognizer = new TapGestureRecognizer();
            var notDoneItLabel = new Label();
            var separatorBoxView = new BoxView();
            var responseGrid = new Grid();
            var itemTappedBehavior = new EventToCommandBehavior();
            var matchTemplate = new DataTemplate();
            var matchesListView = new ListView();
            var noMatchesLabel = new Label();
            var rootGrid = new Grid();

            viewMatchesPage = this;
            IncludeInGameLabel = includeInGameLabel;
            NotIncludeInGameLabel = notIncludeInGameLabel;
            DoneItLabel = doneItLabel;
            NotDoneItLabel = notDoneItLabel;
            MatchesListView = matchesListView;

            filterToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("FilterMatchesCommand"));
            filterIcon.Glyph = "\uE96C";
            filterIcon.Size = 20d;
            filterIcon.FontFamily = (string)Application.Current.Resources["AppIconsLine"];
            filterIcon.SetDynamicResource(FontImageSource.ColorProperty, "BaseTextColor");
            filterToolbarItem.IconImageSource = filterIcon;
            ToolbarItems.Add(filterToolbarItem);

            rootGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("150,*");
            responseGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,25,1");
            responseGrid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("35,*,35");
            Grid.SetRow(responseGrid, 0);
            responseGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMatches"));

            Grid.SetRow(answersContainer, 0);
            Grid.SetColumn(answersContainer, 0);
            Grid.SetColumnSpan(answersContainer, 3);

            currentUserQuestionLabel.HorizontalOptions = LayoutOptions.Center;
            currentUserQuestionLabel.SetBinding(Label.TextProperty, new Binding("SelectedMatch.CurrentUserQuestionText"));
            currentUserQuestionLabel.FontSize = 12d;
            answersStackLayout.Children.Add(currentUserQuestionLabel);

            currentUserIntensityLabel.HorizontalOptions = LayoutOptions.Center;
            currentUserIntensityLabel.LineBreakMode = LineBreakMode.NoWrap;
            currentUserIntensityLabel.FontSize = 12d;
            youSaidSpan.Text = "You said";
            youSaidSpan.SetDynamicResource(Span.TextColorProperty, "BrandColorOrange");
            currentUserFormattedString.Spans.Add(youSaidSpan);
            currentUserSpacerSpan.Text = " ";
            currentUserFormattedString.Spans.Add(currentUserSpacerSpan);
            currentUserIntensitySpan.SetBinding(Span.TextProperty, new Binding("SelectedMatch.CurrentUserIntensity"));
            currentUserFormattedString.Spans.Add(currentUserIntensitySpan);
            currentUserIntensityLabel.FormattedText = currentUserFormattedString;
            answersStackLayout.Children.Add(currentUserIntensityLabel);

            partnerQuestionLabel.HorizontalOptions = LayoutOptions.Center;
            partnerQuestionLabel.SetBinding(Label.TextProperty, new Binding("SelectedMatch.PartnerQuestionText"));
            partnerQuestionLabel.FontSize = 12d;
            answersStackLayout.Children.Add(partnerQuestionLabel);

            partnerIntensityLabel.HorizontalOptions = LayoutOptions.Center;
            partnerIntensityLabel.LineBreakMode = LineBreakMode.NoWrap;
            partnerIntensityLabel.FontSize = 12d;
            partnerSaidSpan.SetBinding(Span.TextProperty, new Binding("SelectedPartner.Nickname", stringFormat: "{0} said"));
            partnerSaidSpan.SetDynamicResource(Span.TextColorProperty, "BrandColorOrange");
            partnerFormattedString.Spans.Add(partnerSaidSpan);
            partnerSpacerSpan.Text = " ";
            partnerFormattedString.Spans.Add(partnerSpacerSpan);
            partnerIntensitySpan.SetBinding(Span.TextProperty, new Binding("SelectedMatch.PartnerIntensity"));
            partnerFormattedString.Spans.Add(partnerIntensitySpan);
            partnerIntensityLabel.FormattedText = partnerFormattedString;
            answersStackLayout.Children.Add(partnerIntensityLabel);

            answersContainer.Children.Add(answersStackLayout);
            responseGrid.Children.Add(answersContainer);

            Grid.SetRow(includeInGameLabel, 1);
            Grid.SetColumn(includeInGameLabel, 0);
            includeInGameLabel.Padding = new Thickness(8d, 0d, 0d, 0d);
            includeInGameLabel.HorizontalOptions = LayoutOptions.Center;
            includeInGameLabel.VerticalTextAlignment = TextAlignment.End;
            includeInGameLabel.Style = (Style)Application.Current.Resources["FontIconFill"];
            includeInGameLabel.FontSize = 18d;
            includeInGameLabel.Text = "\uE938";
            includeInGameLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
            includeInGameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedMatch.IncludeInGame"));
            includeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DontIncludeCommand", source: this));
            includeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("SelectedMatch.DocumentId"));
            includeInGameLabel.GestureRecognizers.Add(includeTapGestureRecognizer);
            responseGrid.Children.Add(includeInGameLabel);

            Grid.SetRow(notIncludeInGameLabel, 1);
            Grid.SetColumn(notIncludeInGameLabel, 0);
            notIncludeInGameLabel.Padding = new Thickness(8d, 0d, 0d, 0d);
            notIncludeInGameLabel.HorizontalOptions = LayoutOptions.Center;
            notIncludeInGameLabel.VerticalTextAlignment = TextAlignment.End;
            notIncludeInGameLabel.Style = (Style)Application.Current.Resources["FontIcon"];
            notIncludeInGameLabel.FontSize = 18d;
            notIncludeInGameLabel.Text = "\uE938";
            notIncludeInGameLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
            notIncludeInGameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedMatch.IncludeInGame", converter: new InverseBooleanConverter()));
            notIncludeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.IncludeCommand", source: this));
            notIncludeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("SelectedMatch.DocumentId"));
            notIncludeInGameLabel.GestureRecognizers.Add(notIncludeTapGestureRecognizer);
            responseGrid.Children.Add(notIncludeInGameLabel);

            Grid.SetRow(doneItLabel, 1);
            Grid.SetColumn(doneItLabel, 2);
            doneItLabel.Padding = new Thickness(0d, 0d, 8d, 0d);
            doneItLabel.HorizontalOptions = LayoutOptions.Center;
            doneItLabel.VerticalTextAlignment = TextAlignment.End;
            doneItLabel.Style = (Style)Application.Current.Resources["FontIconFill"];
            doneItLabel.FontSize = 19d;
            doneItLabel.Text = "\uEA11";
            doneItLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
            doneItLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedMatch.DoneIt"));
            didTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.HaveNotDoneItCommand", source: this));
            didTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("SelectedMatch.DocumentId"));
            doneItLabel.GestureRecognizers.Add(didTapGestureRecognizer);
            responseGrid.Children.Add(doneItLabel);

            Grid.SetRow(notDoneItLabel, 1);
            Grid.SetColumn(notDoneItLabel, 2);
            notDoneItLabel.Padding = new Thickness(0d, 0d, 8d, 0d);
            notDoneItLabel.HorizontalOptions = LayoutOptions.Center;
            notDoneItLabel.VerticalTextAlignment = TextAlignment.End;
            notDoneItLabel.Style = (Style)Application.Current.Resources["FontIcon"];
            notDoneItLabel.FontSize = 19d;
            notDoneItLabel.Text = "\uEA11";
            notDoneItLabel.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
            notDoneItLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedMatch.DoneIt", converter: new InverseBooleanConverter()));
            notDidTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.HaveDoneItCommand", source: this));
            notDidTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("SelectedMatch.DocumentId"));
            notDoneItLabel.GestureRecognizers.Add(notDidTapGestureRecognizer);
            responseGrid.Children.Add(notDoneItLabel);

            Grid.SetRow(separatorBoxView, 2);
            Grid.SetColumn(separatorBoxView, 0);
            Grid.SetColumnSpan(separatorBoxView, 3);
            separatorBoxView.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            responseGrid.Children.Add(separatorBoxView);
            rootGrid.Children.Add(responseGrid);

            Grid.SetRow(matchesListView, 1);
            matchesListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMatches"));
            matchesListView.SelectionMode = ListViewSelectionMode.None;
            matchesListView.SeparatorVisibility = SeparatorVisibility.Default;
            matchesListView.Footer = "";
            matchesListView.SetDynamicResource(ListView.SeparatorColorProperty, "SeparatorColor");
            matchesListView.RowHeight = 75;
            matchesListView.BackgroundColor = Color.Transparent;
            matchesListView.HasUnevenRows = false;
            matchesListView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            matchesListView.SetBinding(ListView.ItemsSourceProperty, new Binding("MatchList"));
            itemTappedBehavior.EventName = "ItemTapped";
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("SetSelectedMatchCommand"));
            itemTappedBehavior.EventArgsParameterPath = "Item";
            matchesListView.Behaviors.Add(itemTappedBehavior);
            var matchTemplateLoader = new MatchItemTemplate();
            matchTemplateLoader.parentValues = new object[] { matchTemplate, matchesListView, rootGrid, this };
            matchTemplateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)matchTemplate).LoadTemplate = new System.Func<object>(matchTemplateLoader.LoadDataTemplate);
            matchesListView.ItemTemplate = matchTemplate;
            rootGrid.Children.Add(matchesListView);

            Grid.SetRow(noMatchesLabel, 1);
            noMatchesLabel.Margin = new Thickness(10d, 50d);
            noMatchesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMatches", converter: new InverseBooleanConverter()));
            noMatchesLabel.HorizontalTextAlignment = TextAlignment.Center;
            noMatchesLabel.Text = "No matches available. Answer a few more questions and try again!";
            rootGrid.Children.Add(noMatchesLabel);

            Content = rootGrid;
        }

        #region DataTemplate

        /// <summary>
        /// Creates the data template for the list view items.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadDataTemplate()
        {
            // Each call returns a new template. Its factory builds a two-column cell: text in a
            // star-sized column and icons in a fixed 15-unit column.
            return new DataTemplate(() =>
            {
                // Main acore
                Grid mainGrid = new Grid
                {
                    ColumnDefinitions = {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(15, GridUnitType.Absolute) }
                        }
                };
                mainGrid.SetBinding(Grid.BackgroundColorProperty, new Binding("BackgroundColor"));

                // The vertical stack layout for the text labels
                StackLayout titleLabelsStack = new StackLayout
                {
                    Spacing = 8,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Label currentUserQuestionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 12
                };
                // These bindings use the row's own item, not SelectedMatch, so each row shows its
                // own questions.
                currentUserQuestionLabel.SetBinding(Label.TextProperty, new Binding("CurrentUserQuestionText"));
                titleLabelsStack.Children.Add(currentUserQuestionLabel);

                Label partnerQuestionLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 12
                };
                partnerQuestionLabel.SetBinding(Label.TextProperty, new Binding("PartnerQuestionText"));
                titleLabelsStack.Children.Add(partnerQuestionLabel);
                mainGrid.Children.Add(titleLabelsStack);

                StackLayout iconsStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                // This puts the icons in the 15-unit column next to the text.
                Grid.SetColumn(iconsStack, 1);

                FadeToLabel doneItIcon = new FadeToLabel
                {
                    Style = (Style)Application.Current.Resources["FontIconFill"],
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.Start,
                    Text = "\uEA11"
                };
                doneItIcon.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
                // This icon shows only when the row's DoneIt is true, so rows can show none, one
                // or both icons.
                doneItIcon.SetBinding(Label.IsVisibleProperty, new Binding("DoneIt"));
                iconsStack.Children.Add(doneItIcon);

                FadeToLabel includeInGameIcon = new FadeToLabel
                {
                    Style = (Style)Application.Current.Resources["FontIconFill"],
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.End,
                    Text = "\uE938"
                };
                includeInGameIcon.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
                // The second icon's visibility follows IncludeInGame.
                includeInGameIcon.SetBinding(Label.IsVisibleProperty, new Binding("IncludeInGame"));
                iconsStack.Children.Add(includeInGameIcon);

                mainGrid.Children.Add(iconsStack);
                ViewCell layout = new ViewCell
                {
                    View = mainGrid
                };
                return layout;
            });
        }


        #endregion

        /// <summary>
        /// Makes one row of the matches list from the page's row template.
        /// </summary>
        private sealed class MatchItemTemplate
        {
            internal object[] parentValues;
            /// <summary>
            /// This must be set before LoadDataTemplate runs, because that method calls back into
            /// this page.
            /// </summary>
            internal ViewMatchesPage root;

            internal object LoadDataTemplate()
            {
                // Each call builds a template and creates its content right away, so the list
                // receives a fresh ViewCell for every row it asks for.
                return ((DataTemplate)root.LoadDataTemplate()).CreateContent();
            }
        }
    }
}
