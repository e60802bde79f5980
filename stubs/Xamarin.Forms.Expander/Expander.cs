// Stand-in for the Expander that Xamarin.Forms 4 had (Xamarin.Forms.Expander, not served here; not in
// Xamarin.Forms 5): a header that is always shown and a content shown only while expanded. A tap on
// the header toggles it. Nothing is drawn, so Tap() is the way to tap the header as the phone would.
using System;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms")]

namespace Xamarin.Forms
{
    /// <summary>
    /// Lays out an inner header layout (holding Header) above Content, so the header's parent is
    /// that layout and the layout's parent is the Expander.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnHeaderChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).OnContentChanged((View)oldValue, (View)newValue));

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).ShowContent());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Expander));

        public static readonly BindableProperty ExpandAnimationEasingProperty =
            BindableProperty.Create(nameof(ExpandAnimationEasing), typeof(Easing), typeof(Expander));

        public static readonly BindableProperty CollapseAnimationEasingProperty =
            BindableProperty.Create(nameof(CollapseAnimationEasing), typeof(Easing), typeof(Expander));

        readonly StackLayout _headerLayout = new StackLayout { Spacing = 0 };

        public Expander()
        {
            Spacing = 0;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Tap();
            _headerLayout.GestureRecognizers.Add(tap);
            Children.Add(_headerLayout);
        }

        /// <summary>
        /// Raised on a header tap, after IsExpanded has changed and before Command runs.
        /// </summary>
        public event EventHandler Tapped;

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Shown (IsVisible) only while IsExpanded.
        /// </summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public Easing ExpandAnimationEasing
        {
            get => (Easing)GetValue(ExpandAnimationEasingProperty);
            set => SetValue(ExpandAnimationEasingProperty, value);
        }

        public Easing CollapseAnimationEasing
        {
            get => (Easing)GetValue(CollapseAnimationEasingProperty);
            set => SetValue(CollapseAnimationEasingProperty, value);
        }

        /// <summary>
        /// What a tap on the header does: IsExpanded turns over first (a two-way binding writes it
        /// back), then Tapped is raised, then Command runs with CommandParameter if it can.
        /// </summary>
        public void Tap()
        {
            SetValue(IsExpandedProperty, !IsExpanded);
            Tapped?.Invoke(this, EventArgs.Empty);
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Measures the expander again after its content changed size.
        /// </summary>
        public void ForceUpdateSize()
        {
            InvalidateLayout();
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                _headerLayout.Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                _headerLayout.Children.Add(newHeader);
            }
        }

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
            {
                Children.Remove(oldContent);
            }
            if (newContent != null)
            {
                Children.Add(newContent);
                ShowContent();
            }
        }

        void ShowContent()
        {
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
            }
        }
    }
}
