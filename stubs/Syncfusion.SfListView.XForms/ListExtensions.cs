// Stand-in for the Syncfusion data source list helpers (Syncfusion.SfListView.XForms, not served
// here): moving an item within a list.
using System.Collections;

namespace Syncfusion.DataSource.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Takes the item at oldIndex out and puts it back at newIndex; the items between shift by
        /// one place.
        /// </summary>
        public static void MoveTo(this IList list, int oldIndex, int newIndex)
        {
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
