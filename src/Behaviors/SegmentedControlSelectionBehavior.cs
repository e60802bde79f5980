using System;
using System.Windows.Input;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace ZenroTix.Behaviors
{
    /// <summary>
    /// Runs Command with the new SelectedIndex each time the segmented control's selection
    /// changes. A behavior inherits no BindingContext, so it takes ParentBindingContext (bound to
    /// the page's BindingContext) as its own, which lets its Command binding resolve.
    /// </summary>
    public class SegmentedControlSelectionBehavior : Behavior<SfSegmentedControl>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SegmentedControlSelectionBehavior));

        public static readonly BindableProperty ParentBindingContextProperty =
            BindableProperty.Create(nameof(ParentBindingContext), typeof(object), typeof(SegmentedControlSelectionBehavior),
                propertyChanged: (bindable, oldValue, newValue) => ((BindableObject)bindable).BindingContext = newValue);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object ParentBindingContext
        {
            get => GetValue(ParentBindingContextProperty);
            set => SetValue(ParentBindingContextProperty, value);
        }

        protected override void OnAttachedTo(SfSegmentedControl bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetachingFrom(SfSegmentedControl bindable)
        {
            bindable.SelectionChanged -= OnSelectionChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            var selectedIndex = ((SfSegmentedControl)sender).SelectedIndex;
            if (Command?.CanExecute(selectedIndex) == true)
            {
                Command.Execute(selectedIndex);
            }
        }
    }
}
