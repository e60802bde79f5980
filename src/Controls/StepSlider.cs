using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZenroTix.Controls
{
    /// <summary>
    /// A Slider whose Value snaps to Steps equal steps between Minimum and Maximum, e.g. Minimum
    /// 5, Maximum 50 and Steps 9 allow 5, 10, ... 50. Its track runs from StartColor through
    /// CenterColor to EndColor; the platform draws it.
    /// </summary>
    public class StepSlider : Slider
    {
        /// <summary>
        /// 0 (the default) means no snapping.
        /// </summary>
        public static readonly BindableProperty StepsProperty =
            BindableProperty.Create(nameof(Steps), typeof(int), typeof(StepSlider), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((StepSlider)bindable).SnapValue());

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(StepSlider), 0d);

        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(StepSlider), Color.Default);

        public static readonly BindableProperty CenterColorProperty =
            BindableProperty.Create(nameof(CenterColor), typeof(Color), typeof(StepSlider), Color.Default);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(StepSlider), Color.Default);

        /// <summary>
        /// Maximum starts at the largest double, so XAML may set Minimum before Maximum: a Slider
        /// refuses a Minimum that is not below its Maximum, which starts at 1.
        /// </summary>
        public StepSlider()
        {
            Maximum = double.MaxValue;
        }

        public int Steps
        {
            get => (int)GetValue(StepsProperty);
            set => SetValue(StepsProperty, value);
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color CenterColor
        {
            get => (Color)GetValue(CenterColorProperty);
            set => SetValue(CenterColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ValueProperty.PropertyName
                || propertyName == MinimumProperty.PropertyName
                || propertyName == MaximumProperty.PropertyName)
            {
                SnapValue();
            }
        }

        /// <summary>
        /// Moves Value to the nearest step; a value already on a step is left as it is, so the
        /// change this makes does not snap again.
        /// </summary>
        private void SnapValue()
        {
            if (Steps <= 0 || Maximum <= Minimum)
            {
                return;
            }

            var step = (Maximum - Minimum) / Steps;
            var snapped = Minimum + Math.Round((Value - Minimum) / step) * step;
            if (snapped != Value)
            {
                Value = snapped;
            }
        }
    }
}
