using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZenroTix.Helpers
{
    /// <summary>
    /// A list that pages itself: when the user scrolls to its end, OnLoadMore gives the next page.
    /// Once a page comes back empty there is nothing more to load.
    /// </summary>
    public class InfiniteScrollCollection<T> : ObservableRangeCollection<T>
    {
        private bool _isLoadingMore;

        public Func<Task<IEnumerable<T>>> OnLoadMore { get; set; }

        public bool CanLoadMore { get; private set; } = true;

        public async Task LoadMoreAsync()
        {
            if (_isLoadingMore || !CanLoadMore || OnLoadMore == null)
                return;

            _isLoadingMore = true;
            try
            {
                var page = (await OnLoadMore())?.ToList() ?? new List<T>();
                CanLoadMore = page.Count > 0;
                AddRange(page);
            }
            finally
            {
                _isLoadingMore = false;
            }
        }
    }
}
