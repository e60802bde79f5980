using ZenroTix.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenroTix.Views
{
    public partial class ViewMatchesPage : ContentPage
    {
        #region DataTemplate

        /// <summary>
        /// Creates the data template for the list view items.
        /// </summary>
        /// <returns>The data template.</returns>
        private object LoadDataTemplate()
        {
            // The factory runs once per created cell, so every row gets its own controls and
            // bindings.
            return new DataTemplate(() =>
            {
                // Main acore
                Grid main_grid = new Grid
                {
                    ColumnDefinitions = {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(15, GridUnitType.Absolute) }
                        }
                };
                // The row color comes from the item's BackgroundColor, so each item can be tinted
                // on its own.
                main_grid.SetBinding(Grid.BackgroundColorProperty, new Binding("BackgroundColor"));

                // The vertical stack layout for the text labels
                StackLayout stack_title_labels = new StackLayout
                {
                    Spacing = 8,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Label lbl_title_label = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 12
                };
                lbl_title_label.SetBinding(Label.TextProperty, new Binding("CurrentUserQuestionText"));
                stack_title_labels.Children.Add(lbl_title_label);

                Label lbl_comment_label = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 12
                };
                lbl_comment_label.SetBinding(Label.TextProperty, new Binding("PartnerQuestionText"));
                stack_title_labels.Children.Add(lbl_comment_label);
                main_grid.Children.Add(stack_title_labels);

                StackLayout stack_right_aligned = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                };
                // Column 1 is the fixed 15-unit strip, so both icons share a narrow right edge
                // while the question text takes all remaining width in column 0.
                Grid.SetColumn(stack_right_aligned, 1);

                FadeToLabel lbl_CurrentCheck = new FadeToLabel
                {
                    Style = (Style)Application.Current.Resources["FontIconFill"],
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.Start,
                    Text = "\uEA11"
                };
                // A dynamic resource rather than a fixed color, so the icon follows a change to
                // BrandColorGreen in the application resources without rebuilding the row.
                lbl_CurrentCheck.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
                // The icon is only shown when DoneIt is true; hidden icons take no space in the
                // stack, so the other icon moves up.
                lbl_CurrentCheck.SetBinding(Label.IsVisibleProperty, new Binding("DoneIt"));
                stack_right_aligned.Children.Add(lbl_CurrentCheck);

                FadeToLabel lbl_PartnerCorrect = new FadeToLabel
                {
                    Style = (Style)Application.Current.Resources["FontIconFill"],
                    FontSize = 10,
                    VerticalOptions = LayoutOptions.End,
                    Text = "\uE938"
                };
                lbl_PartnerCorrect.SetDynamicResource(Label.TextColorProperty, "BrandColorGreen");
                // The second icon's visibility follows IncludeInGame, not the partner's answer,
                // whatever the label name suggests.
                lbl_PartnerCorrect.SetBinding(Label.IsVisibleProperty, new Binding("IncludeInGame"));
                stack_right_aligned.Children.Add(lbl_PartnerCorrect);

                main_grid.Children.Add(stack_right_aligned);
                ViewCell layout = new ViewCell
                {
                    View = main_grid
                };
                return layout;
            });
        }


        #endregion
    }
}
