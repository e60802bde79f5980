using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Com.CaldaDex.ZenroTix.ViewModels;
using Prism.Navigation;
using ZenroTix.Converters;
using ZenroTix.ViewModels;

namespace ZenroTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChallengePage : ContentPage, IDestructible
	{
		#region Properties

		public ChallengePageViewModel ChallengePageViewModel { get; private set; }

		/// <summary>
		/// Always returns true, so the back button never closes this page, even after
		/// base.OnBackButtonPressed runs.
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
			return new DataTemplate(CreateReceivedChallengeView);
		}

		private View CreateReceivedChallengeView()
		{
			var grid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			// The circle and the point label share column 0, so the label sits on top of the
			// circle. The label is added after the circle so it draws above it.
			var pointCircle = new Ellipse
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 30,
				HeightRequest = 30,
				StrokeThickness = 1
			};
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
			// Binding to "." hands the whole item to the converter, which builds the time-left
			// text from it.
			timeLeftLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new ChallengeTimeLeftConverter()));
			timeLeftLabel.SetDynamicResource(Label.TextColorProperty, "BaseLightTextColor");
			textStack.Children.Add(timeLeftLabel);

			grid.Children.Add(textStack);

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
			// The Complete button shows only while PartnerMarkedComplete is false.
			completeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("PartnerMarkedComplete", converter: new InverseBooleanConverter()));
			// The command is looked up on the page's own BindingContext, because each row's
			// BindingContext is the challenge item, which has no such command.
			completeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CompleteReceivedChallengeCommand", source: this));
			// The challenge's Id is passed to the command, so it knows which row was tapped.
			completeButton.SetBinding(Button.CommandParameterProperty, new Binding("Id"));
			grid.Children.Add(completeButton);

			return grid;
		}

		/// <summary>
		/// Page resources are checked before application resources. Returns null when neither has
		/// the key, or when the value is not a Style.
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
	}
}
