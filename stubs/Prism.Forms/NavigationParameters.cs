// Stand-in for the Prism.Forms package (not served here): the parameters handed from page to page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// The value of the key, or null when there is none.
        /// </summary>
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        /// <summary>
        /// Converts the value to T, so "true" from a query string reads as a bool.
        /// </summary>
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>
        /// Reads a query such as "useTransparency=true&amp;x=1"; the values stay strings.
        /// </summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
            }
        }

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!ContainsKey(key))
                return false;

            var found = this[key];
            if (found is T typed)
                value = typed;
            else if (found != null)
                value = (T)Convert.ChangeType(found, typeof(T));
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
