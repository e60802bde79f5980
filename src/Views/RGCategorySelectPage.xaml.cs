/*
 * Builds, in code, the tile shown for each category in the page's bindable list. The constructor
 * installs CreateCategoryItemView as the item template, so each tile is created through it and
 * then binds to its own category item. A tile shows the category's Name and a CardCount that
 * changes color through a trigger. Minus and plus buttons run commands on the page's own binding
 * context, passing the item's ID. Thin outer grid rows and columns around a frame hold separator
 * lines whose colors come from dynamic resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using ZenroTix.Converters;
using ZenroTix.Controls;

namespace ZenroTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RGCategorySelectPage : ContentPage
    {
        /// <summary>
        /// The customize list shows each category as a tile made in code.
        /// </summary>
        public RGCategorySelectPage()
        {
            InitializeComponent();
            // The template is set after InitializeComponent, because CategoryListScrollView and
            // its Content exist only once the XAML has loaded.
            BindableLayout.SetItemTemplate(CategoryListScrollView.Content, new DataTemplate(CreateCategoryItemView));
        }

        private View CreateCategoryItemView()
        {
            // The outer 3x3 grid keeps a 1-unit row and column on each edge. The frame fills the
            // center cell, and the separators are drawn in the bottom row and the right column of
            // a tile 75 tall.
            var itemGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(1) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(1) }
                },
                HeightRequest = 75
            };
            // A relative basis sets each tile's share of the line width. 0.5 fits two tiles per
            // line on a phone and 0.33 fits three on a tablet; on other idioms no basis is set.
            if (Device.Idiom == TargetIdiom.Phone)
                FlexLayout.SetBasis(itemGrid, new FlexBasis(0.5f, true));
            else if (Device.Idiom == TargetIdiom.Tablet)
                FlexLayout.SetBasis(itemGrid, new FlexBasis(0.33f, true));
            // Start alignment keeps the tile at its requested height instead of stretching it
            // across the line.
            FlexLayout.SetAlignSelf(itemGrid, FlexAlignSelf.Start);

            var frame = new Frame
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                CornerRadius = 0
            };
            Grid.SetRow(frame, 1);
            Grid.SetColumn(frame, 1);
            FlexLayout.SetGrow(frame, 1);

            // The name spans the top row, and the count and round buttons share the 30-unit bottom
            // row, with 30-unit side columns sized for the buttons.
            var contentGrid = new Grid
            {
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(30) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(30) }
                }
            };

            var nameLabel = new Label
            {
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumnSpan(nameLabel, 3);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            contentGrid.Children.Add(nameLabel);

            var countLabel = new FadeToLabel
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(countLabel, 2);
            Grid.SetColumn(countLabel, 1);
            // If CardCount is null or the binding fails, the label shows "0" instead of staying
            // empty.
            countLabel.SetBinding(Label.TextProperty, new Binding("CardCount", stringFormat: "{0}")
            {
                FallbackValue = "0",
                TargetNullValue = "0"
            });
            // When the converter, given CardCount and the parameter "0", yields true, the count
            // text takes the BrandColorOrange resource; otherwise it keeps its default color.
            var countTrigger = new DataTrigger(typeof(FadeToLabel))
            {
                Binding = new Binding("CardCount", converter: new GreaterThanConverter(), converterParameter: "0"),
                Value = true
            };
            countTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = new Xamarin.Forms.Internals.DynamicResource("BrandColorOrange")
            });
            countLabel.Triggers.Add(countTrigger);
            contentGrid.Children.Add(countLabel);

            // Local helper that gives the minus and plus buttons the same size, resources and
            // bindings, changing only their text, column and command path.
            Button CreateCountButton(string text, int column, string commandPath)
            {
                // A 30x30 button with corner radius 15 is drawn as a circle.
                var button = new Button
                {
                    Text = text,
                    HeightRequest = 30,
                    WidthRequest = 30,
                    CornerRadius = 15
                };
                Grid.SetRow(button, 2);
                Grid.SetColumn(button, column);
                button.SetDynamicResource(Button.TextColorProperty, "BaseTextColor");
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, "BasePageLayerColor");
                // The source is the page rather than the tile, because the tile's binding context
                // is the category item, so the commands are read from the page's BindingContext.
                // The parameter stays on the item, so the command receives that category's ID.
                button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: this));
                button.SetBinding(Button.CommandParameterProperty, "ID");
                return button;
            }

            contentGrid.Children.Add(CreateCountButton("-", 0, "BindingContext.DecreaseCategoryCountCommand"));
            contentGrid.Children.Add(CreateCountButton("+", 2, "BindingContext.IncreaseCategoryCountCommand"));

            frame.Content = contentGrid;
            itemGrid.Children.Add(frame);

            // Fills the 1-unit bottom row across all three columns, drawing a rule under each
            // tile.
            var bottomSeparator = new BoxView();
            Grid.SetColumn(bottomSeparator, 0);
            Grid.SetRow(bottomSeparator, 2);
            Grid.SetColumnSpan(bottomSeparator, 3);
            bottomSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            itemGrid.Children.Add(bottomSeparator);

            var sideSeparator = new BoxView();
            Grid.SetRow(sideSeparator, 0);
            Grid.SetRowSpan(sideSeparator, 3);
            Grid.SetColumn(sideSeparator, 2);
            sideSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            // The right-hand line is hidden when IsEvenNumberConverter yields false for the item's
            // Index. If that means odd indexes, then on a phone, with two tiles per line, tiles 0,
            // 2 and 4 keep the line between the pair and their right neighbors drop it.
            var sideTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("Index", converter: new IsEvenNumberConverter()),
                Value = false
            };
            sideTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            });
            sideSeparator.Triggers.Add(sideTrigger);
            itemGrid.Children.Add(sideSeparator);

            return itemGrid;
        }
    }
}
