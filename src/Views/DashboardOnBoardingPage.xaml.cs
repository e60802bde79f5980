/*
 * Builds an onboarding page entirely in code. It shows a header with a title, tagline and logo,
 * then a carousel of step cards, a round next button and a login link. Each card view comes from a
 * DataTemplate stored in the page Resources and handed to OnBoardingDataTemplateSelector, which
 * picks a template for each item of the bound ContentViews list. Every command and value is bound
 * by path to the page's BindingContext, which this code never sets. With swiping off, the card
 * shown follows the bound OnBoardingViewPosition.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenroTix.Controls;
using ZenroTix.Converters;

namespace ZenroTix.Views
{
    public partial class DashboardOnBoardingPage : ContentPage
    {
        /// <summary>
        /// Set to this in InitializeComponent and registered under the name "page".
        /// CreateAccountTemplate finds the page through that name to use it as its binding source.
        /// </summary>
        private DashboardOnBoardingPage page;
        /// <summary>
        /// Created in InitializeComponent and registered by name, so it is null until the
        /// constructor has run.
        /// </summary>
        private CarouselView OnBoardingCarousel;

        public DashboardOnBoardingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers names, templates and the selector before building the layout, because the
        /// carousel is handed the selector. ResourceDictionary.Add throws on a duplicate key, so
        /// this can run only once per instance. Rows are: title (Auto), tagline (30), logo (40*),
        /// carousel (60*), next button (60), login (Auto). After the fixed rows, the two star rows
        /// split the remaining height 40:60. For example, 500 units left gives the logo 200 and the
        /// carousel 300.
        /// </summary>
        private void InitializeComponent()
        {
            var mainGrid = new Grid();
            OnBoardingCarousel = new CarouselView();
            page = this;

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", this);
            if (StyleId == null)
            {
                StyleId = "page";
            }
            nameScope.RegisterName("OnBoardingCarousel", OnBoardingCarousel);
            if (OnBoardingCarousel.StyleId == null)
            {
                OnBoardingCarousel.StyleId = "OnBoardingCarousel";
            }

            NavigationPage.SetHasNavigationBar(this, false);

            var setUpTemplate = new DataTemplate(CreateSetUpView);
            Resources.Add("SetUpTemplate", setUpTemplate);
            var partnerNicknameTemplate = new DataTemplate(CreatePartnerNicknameView);
            Resources.Add("PartnerNicknameTemplate", partnerNicknameTemplate);
            var genderSelectTemplate = new DataTemplate(CreateGenderSelectionView);
            Resources.Add("GenderSelectTemplate", genderSelectTemplate);
            var partnerGenderTemplate = new DataTemplate(CreatePartnerGenderView);
            Resources.Add("PartnerGenderTemplate", partnerGenderTemplate);
            var createAccountTemplate = new DataTemplate(CreateCreateAccountView);
            Resources.Add("CreateAccountTemplate", createAccountTemplate);
            var confirmationTemplate = new DataTemplate(CreateConfirmationView);
            Resources.Add("ConfirmationTemplate", confirmationTemplate);

            var templateSelector = new OnBoardingDataTemplateSelector
            {
                SetUpTemplate = setUpTemplate,
                PartnerNicknameTemplate = partnerNicknameTemplate,
                GenderSelectTemplate = genderSelectTemplate,
                PartnerGenderSelectTemplate = partnerGenderTemplate,
                ConfirmationTemplate = confirmationTemplate,
                CreateAccountTemplate = createAccountTemplate
            };
            Resources.Add("TemplateSelector", templateSelector);

            mainGrid.Padding = GetStaticResource<Thickness>("MainWrapperPadding");
            mainGrid.SetValue(ZenroTix.Effects.Effects.ApplyIOSSafeAreaAsPaddingProperty, ZenroTix.Effects.IOSSafeArea.All);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new Label
            {
                Text = "Take Charge",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontFamily = GetStaticResource<string>("AppBoldFontFamily")
            };
            Grid.SetRow(titleLabel, 0);
            mainGrid.Children.Add(titleLabel);

            var taglineLabel = new Label
            {
                Text = "Play.  Learn.  Discover.  Own it.",
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = GetStaticResource<string>("AppBoldFontFamily")
            };
            taglineLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
            Grid.SetRow(taglineLabel, 1);
            mainGrid.Children.Add(taglineLabel);

            var logoImage = new CachedImage
            {
                Source = GetStaticResource<ImageSource>("MainLogo"),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 20, 0),
                HeightRequest = 150,
                WidthRequest = 150
            };
            Grid.SetRow(logoImage, 2);
            mainGrid.Children.Add(logoImage);

            Grid.SetRow(OnBoardingCarousel, 3);
            OnBoardingCarousel.SetBinding(ItemsView.ItemsSourceProperty, "ContentViews");
            OnBoardingCarousel.ItemTemplate = templateSelector;
            OnBoardingCarousel.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            OnBoardingCarousel.IsSwipeEnabled = false;
            OnBoardingCarousel.VerticalOptions = LayoutOptions.End;
            OnBoardingCarousel.HorizontalOptions = LayoutOptions.Center;
            OnBoardingCarousel.SetBinding(CarouselView.PositionProperty, "OnBoardingViewPosition");
            mainGrid.Children.Add(OnBoardingCarousel);

            var nextButton = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 60,
                WidthRequest = 60,
                CornerRadius = 30,
                Background = GetStaticResource<Brush>("BrandLinearGradient")
            };
            Grid.SetRow(nextButton, 4);
            nextButton.SetBinding(Button.CommandProperty, "NavigateNextCommand");
            var nextIcon = new FontImageSource
            {
                Glyph = "\uE912",
                Size = 30,
                FontFamily = GetStaticResource<string>("AppIconsFill")
            };
            nextIcon.SetDynamicResource(FontImageSource.ColorProperty, "BaseLightTextColor");
            nextButton.ImageSource = nextIcon;
            mainGrid.Children.Add(nextButton);

            var loginLayout = new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 20),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(loginLayout, 5);

            var accountLabel = new Label
            {
                Text = "Already have an account?",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            accountLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightestTextColor");
            loginLayout.Children.Add(accountLabel);

            var loginLabel = new Label
            {
                Text = "Login here",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            var loginTap = new TapGestureRecognizer
            {
                CommandParameter = "SignUp"
            };
            loginTap.SetBinding(TapGestureRecognizer.CommandProperty, "LoginCommand");
            loginLabel.GestureRecognizers.Add(loginTap);
            loginLayout.Children.Add(loginLabel);

            mainGrid.Children.Add(loginLayout);

            Content = mainGrid;
        }


        /// <summary>
        /// The first card: what the carousel is for.
        /// </summary>
        private View CreateSetUpView()
        {
            return new Label
            {
                Text = "Let's get you set up",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
        }

        /// <summary>
        /// The partner's name, entered or skipped; Go moves on as the next button does.
        /// </summary>
        private View CreatePartnerNicknameView()
        {
            // Thickness(0, 40) gives 40 above and 40 below and nothing at the sides. End alignment
            // pushes the card content to the bottom of the carousel row.
            var grid = new Grid
            {
                RowSpacing = 25,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 40)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var prompt = new Label
            {
                Text = "Enter your partner's name",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(prompt, 0);
            grid.Children.Add(prompt);

            var nicknameEntry = new Entry
            {
                Margin = new Thickness(30, 0),
                Placeholder = "Partner's Name",
                ReturnType = ReturnType.Go,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false
            };
            Grid.SetRow(nicknameEntry, 1);
            // The source is the page with a "BindingContext." path, so these bindings reach the
            // page's view model rather than the carousel item that each templated view receives as
            // its own BindingContext.
            nicknameEntry.SetBinding(Entry.TextProperty, new Binding("BindingContext.PartnerNickname", source: this));
            // Pressing the keyboard's Go key runs the same NavigateNextCommand that the round
            // button uses.
            nicknameEntry.SetBinding(Entry.ReturnCommandProperty, new Binding("BindingContext.NavigateNextCommand", source: this));
            grid.Children.Add(nicknameEntry);

            var skipLabel = new Label
            {
                Text = "Skip for now",
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            var skipTap = new TapGestureRecognizer();
            // Uses the same page-sourced path as the entry, so the skip runs on the view model,
            // not on the carousel item.
            skipTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SkipCommand", source: this));
            skipLabel.GestureRecognizers.Add(skipTap);
            Grid.SetRow(skipLabel, 2);
            grid.Children.Add(skipLabel);

            return grid;
        }

        /// <summary>
        /// The partner's gender, laid out as the user's own; it can be skipped.
        /// </summary>
        private View CreatePartnerGenderView()
        {
            var grid = new Grid
            {
                RowSpacing = 15,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 40)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var prompt = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The nickname is formatted into the prompt; for example, "Sam" shows as "Sam has
            // a...". No row or column is set, so the prompt sits in row 0, column 0 and spans both
            // columns.
            prompt.SetBinding(Label.TextProperty, new Binding("BindingContext.PartnerNickname", stringFormat: "{0} has a...", source: this));
            Grid.SetColumnSpan(prompt, 2);
            grid.Children.Add(prompt);

            // Both icons go in row 1, one per column. Each pairs a select command with the flag
            // that colours the icon while selected.
            grid.Children.Add(CreateGenderIcon(0, "\uE913",
                "BindingContext.SelectPartnerMaleCommand",
                "BindingContext.IsPartnerMaleSelected"));
            grid.Children.Add(CreateGenderIcon(1, "\uE912",
                "BindingContext.SelectPartnerFemaleCommand",
                "BindingContext.IsPartnerFemaleSelected"));

            var skipLabel = new Label
            {
                Text = "Skip for now",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center
            };
            var skipTap = new TapGestureRecognizer();
            skipTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SkipCommand", source: this));
            skipLabel.GestureRecognizers.Add(skipTap);
            Grid.SetRow(skipLabel, 2);
            Grid.SetColumnSpan(skipLabel, 2);
            grid.Children.Add(skipLabel);

            return grid;
        }

        private View CreateCreateAccountView()
        {
            // The template is given this page in parentValues, so its FindReference("page") can
            // reach the name scope registered in InitializeComponent.
            return (View)new CreateAccountTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
        }

        private View CreateConfirmationView()
        {
            return (View)LoadAllSetTemplate();
        }

        private View CreateGenderSelectionView()
        {
            var grid = new Grid
            {
                RowSpacing = 15,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 40)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Computed once and shared by the prompt label and the spans, so they all use the same
            // medium size.
            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            var formattedText = new FormattedString();
            // FindResource returns null for a missing key. The cast then yields a null FontFamily
            // rather than throwing.
            formattedText.Spans.Add(new Span
            {
                Text = "You",
                FontFamily = (string)FindResource("AppBoldFontFamily"),
                FontSize = mediumSize
            });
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

        /// <summary>
        /// Builds one tappable glyph in row 1 at the given column. The tap runs the command at
        /// commandPath on the page's BindingContext, and a DataTrigger on selectedPath swaps the
        /// colours while it matches.
        /// </summary>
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
            // Both gradient stops use the same colour, so an unselected icon looks flat.
            icon.SetDynamicResource(GradientLabel.TextColor1Property, "BaseTextColor");
            icon.SetDynamicResource(GradientLabel.TextColor2Property, "BaseTextColor");

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: this));
            icon.GestureRecognizers.Add(tap);

            // The trigger applies while the bound selection flag equals "True". When it stops
            // matching, the setters are undone and both stops fall back to BaseTextColor.
            var selectedTrigger = new DataTrigger(typeof(GradientLabel))
            {
                Binding = new Binding(selectedPath, source: this),
                Value = "True"
            };
            // While selected, the two stops differ, giving the icon an orange-to-purple gradient.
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
        /// Checks the page's own Resources first, then the application's. It returns null if
        /// neither has the key or there is no current application. GetStaticResource below throws
        /// in that case instead.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private object LoadAllSetTemplate()
        {
            Label label = new Label();
            label.Text = "You're all set!";
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            return label;
        }

        private sealed partial class CreateAccountTemplate {

            /// <summary>
            /// Searched in order by FindReference. It must be set before LoadDataTemplate runs, or
            /// the foreach there fails on null.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate() {
                // Resolves to the outer page through its name scope. If no entry in parentValues
                // has a scope holding "page", the result is null, and the bindings below get a
                // null source.
                object page = FindReference("page");

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 2 is an empty 30-unit gap. Row 3 is 40 high, matching the button's
                // HeightRequest.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                Label titleLabel = new Label();
                Grid.SetRow(titleLabel, 0);
                titleLabel.Text = "Create an account?";
                titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                titleLabel.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(titleLabel);

                Label descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 1);
                descriptionLabel.Text = "Protect your data and access your account across multiple devices!";
                descriptionLabel.Margin = new Thickness(30, 0);
                descriptionLabel.FontSize = 13;
                descriptionLabel.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(descriptionLabel);

                Button createButton = new Button();
                // The button and createdLabel share row 3 and switch visibility on the same
                // AccountCreated flag. The button's binding goes through InverseBooleanConverter,
                // while the label binds to the flag directly.
                Grid.SetRow(createButton, 3);
                createButton.Text = "Create Account";
                createButton.SetDynamicResource(Button.TextColorProperty, "BasePageColor");
                createButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CreateAccountCommand", source: page));
                // Bound to the outer page's BindingContext, not to the carousel item, because the
                // source is the page found by name.
                createButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.AccountCreated", converter: new InverseBooleanConverter(), source: page));
                createButton.BackgroundColor = new Color(1, 0.992156863212585, 1, 1);
                createButton.HeightRequest = 40D;
                createButton.Margin = new Thickness(30, 0);
                createButton.CornerRadius = 20;
                grid.Children.Add(createButton);

                Label createdLabel = new Label();
                Grid.SetRow(createdLabel, 3);
                createdLabel.Text = "Account created!";
                createdLabel.HorizontalTextAlignment = TextAlignment.Center;
                createdLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.AccountCreated", source: page));
                grid.Children.Add(createdLabel);

                return grid;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first non-null match from a bindable's
            /// name scope. Entries that are not BindableObject, or that have no scope, are skipped.
            /// It returns null if nothing matches.
            /// </summary>
            private object FindReference(string name) {
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reads only the application's resources, with no page lookup and no fallback. A missing
        /// key makes the indexer throw, and a value of another type makes the cast throw.
        /// </summary>
        private static T GetStaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }
    }
}
