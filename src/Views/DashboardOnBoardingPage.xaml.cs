using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenroTix.Views
{
    public partial class DashboardOnBoardingPage : ContentPage
    {
        private DashboardOnBoardingPage page;
        private CarouselView OnBoardingCarousel;

        public DashboardOnBoardingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swiping is disabled, so the carousel advances only through the bound position.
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
            var genderSelectTemplate = new DataTemplate(CreateGenderSelectView);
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

        private static T GetStaticResource<T>(string key)
        {
            // Throws if the key is absent from the application resources or holds another type, so
            // the app resources must be loaded first.
            return (T)Application.Current.Resources[key];
        }
    }
}
