// Stand-in for the Plugin.CloudFirestore package (not served here): ordering, equality, copying
// and nested-field access for stored values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.CloudFirestore
{
    internal static class Values
    {
        /// <summary>
        /// Firestore's order across types: null, bool, number, timestamp, string, array, map.
        /// </summary>
        public static int Rank(object value)
        {
            switch (value)
            {
                case null:
                    return 0;
                case bool _:
                    return 1;
                case long _:
                case double _:
                    return 2;
                case Timestamp _:
                    return 3;
                case string _:
                    return 4;
                case List<object> _:
                    return 5;
                default:
                    return 6;
            }
        }

        /// <summary>
        /// Compares two stored values: numbers numerically (long with double), strings
        /// ordinally, false before true, arrays element by element, maps by sorted keys.
        /// </summary>
        public static int Compare(object a, object b)
        {
            var byRank = Rank(a).CompareTo(Rank(b));
            if (byRank != 0)
            {
                return byRank;
            }

            switch (a)
            {
                case null:
                    return 0;
                case bool flag:
                    return flag.CompareTo((bool)b);
                case long whole when b is long other:
                    return whole.CompareTo(other);
                case long _:
                case double _:
                    return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
                case Timestamp timestamp:
                    return timestamp.CompareTo((Timestamp)b);
                case string text:
                    return string.CompareOrdinal(text, (string)b);
                case List<object> list:
                    return CompareLists(list, (List<object>)b);
                default:
                    return CompareMaps((Dictionary<string, object>)a, (Dictionary<string, object>)b);
            }
        }

        public static bool Equal(object a, object b)
        {
            return Compare(a, b) == 0;
        }

        /// <summary>
        /// Whether two documents' fields (null: missing) are the same.
        /// </summary>
        public static bool SameFields(Dictionary<string, object> a, Dictionary<string, object> b)
        {
            return a == null ? b == null : b != null && Equal(a, b);
        }

        /// <summary>
        /// A deep copy of maps and lists; other values are immutable and shared.
        /// </summary>
        public static object Clone(object value)
        {
            switch (value)
            {
                case List<object> list:
                    return list.Select(Clone).ToList();
                case Dictionary<string, object> map:
                    return map.ToDictionary(p => p.Key, p => Clone(p.Value));
                default:
                    return value;
            }
        }

        /// <summary>
        /// The value at a nested field, or false when a map on the way or the field is missing.
        /// </summary>
        public static bool TryGet(Dictionary<string, object> fields, string[] path, out object value)
        {
            value = fields;
            foreach (var name in path)
            {
                if (!(value is Dictionary<string, object> map) || !map.TryGetValue(name, out value))
                {
                    value = null;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets a nested field, making the maps on the way; a FieldValue is applied to the stored
        /// value. Changes the given fields in place.
        /// </summary>
        public static void Set(Dictionary<string, object> fields, string[] path, object value)
        {
            var map = fields;
            foreach (var name in path.Take(path.Length - 1))
            {
                if (!(map.TryGetValue(name, out var inner) && inner is Dictionary<string, object> next))
                {
                    next = new Dictionary<string, object>();
                    map[name] = next;
                }

                map = next;
            }

            var last = path[path.Length - 1];
            map.TryGetValue(last, out var current);
            map[last] = value is FieldValue operation ? operation.ApplyTo(current) : Clone(value);
        }

        private static int CompareLists(List<object> a, List<object> b)
        {
            for (var i = 0; i < a.Count && i < b.Count; i++)
            {
                var byItem = Compare(a[i], b[i]);
                if (byItem != 0)
                {
                    return byItem;
                }
            }

            return a.Count.CompareTo(b.Count);
        }

        private static int CompareMaps(Dictionary<string, object> a, Dictionary<string, object> b)
        {
            var aKeys = a.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
            var bKeys = b.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
            for (var i = 0; i < aKeys.Count && i < bKeys.Count; i++)
            {
                var byKey = string.CompareOrdinal(aKeys[i], bKeys[i]);
                var byValue = byKey != 0 ? byKey : Compare(a[aKeys[i]], b[bKeys[i]]);
                if (byValue != 0)
                {
                    return byValue;
                }
            }

            return aKeys.Count.CompareTo(bKeys.Count);
        }
    }
}
