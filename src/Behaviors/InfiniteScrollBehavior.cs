using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenroTix.Helpers;

namespace ZenroTix.Behaviors
{
    /// <summary>
    /// Loads the next page of a ListView whose ItemsSource is an InfiniteScrollCollection (of any
    /// item type) when its last item appears. Other item sources are left alone.
    /// </summary>
    public class InfiniteScrollBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemAppearing += OnItemAppearing;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemAppearing -= OnItemAppearing;
            base.OnDetachingFrom(bindable);
        }

        private async void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var items = ((ListView)sender).ItemsSource as IList;
            if (items == null || items.Count == 0 || !Equals(items[items.Count - 1], e.Item))
            {
                return;
            }

            var type = items.GetType();
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(InfiniteScrollCollection<>))
            {
                return;
            }

            // The item type is not known here, so the method is found at run time.
            await (Task)type.GetMethod(nameof(InfiniteScrollCollection<object>.LoadMoreAsync)).Invoke(items, null);
        }
    }
}
