// Stand-in for the Syncfusion SfListView (Syncfusion.SfListView.XForms, not served here): a list that
// makes one view from ItemTemplate per item of ItemsSource and follows the collection's changes, and
// whose items can be dragged to a new place. Nothing is drawn and no finger drags here, so Drag() is
// the way to move an item as a drag on the phone would.
using System;
using System.Collections;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum DragStartMode
    {
        None,
        OnHold
    }

    public enum DragAction
    {
        Start,
        Drop
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public ItemDraggingEventArgs(DragAction action, int oldIndex, int newIndex)
        {
            Action = action;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public DragAction Action { get; }

        public int OldIndex { get; }

        public int NewIndex { get; }
    }

    public class DragDropController
    {
        /// <summary>
        /// When true, a dropped item is also moved in ItemsSource.
        /// </summary>
        public bool UpdateSource { get; set; }
    }

    public class SfListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(bindable, (IEnumerable)newValue));

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public SfListView()
        {
            Spacing = 0;
        }

        public event EventHandler<ItemDraggingEventArgs> ItemDragging;

        /// <summary>
        /// The items; each gets a view made from ItemTemplate, kept in step with the collection.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => BindableLayout.GetItemTemplate(this);
            set => BindableLayout.SetItemTemplate(this, value);
        }

        public DataTemplate RightSwipeTemplate { get; set; }

        public DragDropController DragDropController { get; set; } = new DragDropController();

        public DragStartMode DragStartMode { get; set; }

        public Color SelectionBackgroundColor
        {
            get => (Color)GetValue(SelectionBackgroundColorProperty);
            set => SetValue(SelectionBackgroundColorProperty, value);
        }

        public bool AllowSwiping { get; set; }

        public double ItemSize { get; set; }

        public Thickness ItemSpacing { get; set; }

        /// <summary>
        /// Closes an item swiped open; with nothing drawn no item is ever open, so nothing changes.
        /// </summary>
        public void ResetSwipe(bool animate)
        {
        }

        /// <summary>
        /// Drags the item at oldIndex to newIndex, as a hold-and-drag on the phone: ItemDragging is
        /// raised with Start, then with Drop; after the drop the item moves in ItemsSource when
        /// DragDropController.UpdateSource is set.
        /// </summary>
        public void Drag(int oldIndex, int newIndex)
        {
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs(DragAction.Start, oldIndex, oldIndex));
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs(DragAction.Drop, oldIndex, newIndex));
            if (DragDropController?.UpdateSource == true && ItemsSource is IList items)
            {
                items.MoveTo(oldIndex, newIndex);
            }
        }
    }
}
