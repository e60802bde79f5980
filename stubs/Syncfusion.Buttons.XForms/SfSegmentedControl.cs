// Stand-in for the Syncfusion SfSegmentedControl (Syncfusion.Buttons.XForms, not served here): a row
// of text segments of which one is selected. Nothing is drawn; the selected index is kept, follows
// its binding both ways, and each change is reported through SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentedControl : View
    {
        /// <summary>
        /// Binds two-way by default, so a segment chosen on the control reaches the view model.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SfSegmentedControl)bindable).SelectionChanged?.Invoke(bindable, EventArgs.Empty));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl));

        public static readonly BindableProperty SegmentBorderColorProperty =
            BindableProperty.Create(nameof(SegmentBorderColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty SelectionTextColorProperty =
            BindableProperty.Create(nameof(SelectionTextColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        public static readonly BindableProperty FontColorProperty =
            BindableProperty.Create(nameof(FontColor), typeof(Color), typeof(SfSegmentedControl), Color.Default);

        SelectionIndicatorSettings _selectionIndicatorSettings;

        /// <summary>
        /// Raised after SelectedIndex changed, whether set in code or by its binding.
        /// </summary>
        public event EventHandler SelectionChanged;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color SegmentBorderColor
        {
            get => (Color)GetValue(SegmentBorderColorProperty);
            set => SetValue(SegmentBorderColorProperty, value);
        }

        public Color SelectionTextColor
        {
            get => (Color)GetValue(SelectionTextColorProperty);
            set => SetValue(SelectionTextColorProperty, value);
        }

        public Color FontColor
        {
            get => (Color)GetValue(FontColorProperty);
            set => SetValue(FontColorProperty, value);
        }

        public Color Color { get; set; }

        public Color SelectionColor { get; set; }

        public double BorderThickness { get; set; }

        public double SegmentCornerRadius { get; set; }

        public double SegmentHeight { get; set; }

        public double SegmentPadding { get; set; }

        /// <summary>
        /// The indicator under the selected segment; it joins the control's element tree so that
        /// its dynamic resources resolve.
        /// </summary>
        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => _selectionIndicatorSettings;
            set
            {
                if (_selectionIndicatorSettings != null)
                {
                    _selectionIndicatorSettings.Parent = null;
                }
                _selectionIndicatorSettings = value;
                if (value != null)
                {
                    value.Parent = this;
                }
            }
        }
    }

    public class SelectionIndicatorSettings : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double CornerRadius { get; set; }
    }
}
