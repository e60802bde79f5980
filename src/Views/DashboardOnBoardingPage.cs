using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenroTix.Converters;

namespace ZenroTix.Views {
    public partial class DashboardOnBoardingPage : ContentPage {
        
        private sealed partial class CreateAccountTemplate {
            
            internal object LoadDataTemplate() {
                object page = FindReference("page");

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 2 holds no child and serves as a fixed 30-unit gap between the description
                // and the action row.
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
                Grid.SetRow(createButton, 3);
                createButton.Text = "Create Account";
                createButton.SetDynamicResource(Button.TextColorProperty, "BasePageColor");
                // Bindings use the named page as their source and reach through its
                // BindingContext, so the command and flag come from the page's view model rather
                // than this template's own data context.
                createButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CreateAccountCommand", source: page));
                // The button and the confirmation label share row 3, and this inverted binding
                // makes the button show only while AccountCreated is false, so exactly one of them
                // is visible.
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
                // This label is bound to the same flag without inversion, so it appears once the
                // account exists.
                createdLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.AccountCreated", source: page));
                grid.Children.Add(createdLabel);

                return grid;
            }

            private object FindReference(string name) {
                // Parents are searched in order, and the first name scope that resolves the name
                // wins.
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        object found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // When no parent's scope knows the name, the result is null and the bindings above
                // receive a null source.
                return null;
            }
        }
    }
}
