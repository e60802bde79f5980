// Stand-in for Xamarin.Essentials' platform part (the package's netstandard build throws off a
// phone): the app's key-value preferences, kept for the life of the process.
using System;
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public static bool ContainsKey(string key) => _values.ContainsKey(key);

        public static void Remove(string key) => _values.TryRemove(key, out _);

        public static string Get(string key, string defaultValue) => _values.TryGetValue(key, out var value) ? (string)value : defaultValue;

        public static void Set(string key, string value) => _values[key] = value;

        public static void Set(string key, bool value) => _values[key] = value;

        public static void Set(string key, DateTime value) => _values[key] = value;
    }
}
