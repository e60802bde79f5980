// Stand-in for the Plugin.CloudFirestore package (not served here): converts objects to stored
// field values and back, by public read-write properties and the mapping attributes.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Plugin.CloudFirestore.Attributes;

namespace Plugin.CloudFirestore
{
    /// <summary>
    /// Stored values are null, bool, long, double, string, Timestamp, List&lt;object&gt; and
    /// Dictionary&lt;string, object&gt; (a map). Whole numbers and enums become long, other numbers
    /// double, DateTime and DateTimeOffset a Timestamp, lists a List, other objects a map. Read
    /// back, a Timestamp becomes a DateTime or DateTimeOffset in local time, numbers the
    /// property's number type.
    /// </summary>
    internal static class Mapper
    {
        private sealed class Field
        {
            public PropertyInfo Property;
            public string Name;
            public bool IsId;
            public bool IsServerTimestamp;
        }

        private static readonly ConcurrentDictionary<Type, Field[]> _fields = new ConcurrentDictionary<Type, Field[]>();

        /// <summary>
        /// The object as a document's fields: [Id] properties are left out, [ServerTimestamp]
        /// ones hold the time of this call.
        /// </summary>
        public static Dictionary<string, object> ToFields(object item)
        {
            var fields = new Dictionary<string, object>();
            foreach (var field in FieldsOf(item.GetType()).Where(f => !f.IsId))
            {
                fields[field.Name] = field.IsServerTimestamp
                    ? new Timestamp(DateTime.UtcNow)
                    : ToValue(field.Property.GetValue(item));
            }

            return fields;
        }

        public static object ToValue(object value)
        {
            switch (value)
            {
                case null:
                case bool _:
                case string _:
                case Timestamp _:
                case FieldValue _:
                    return value;
                case int _:
                case long _:
                case Enum _:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case float _:
                case double _:
                case decimal _:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case DateTime dateTime:
                    return new Timestamp(dateTime);
                case DateTimeOffset dateTimeOffset:
                    return new Timestamp(dateTimeOffset.UtcDateTime);
                case IEnumerable items:
                    return items.Cast<object>().Select(ToValue).ToList();
                default:
                    return ToFields(value);
            }
        }

        /// <summary>
        /// A new T from a document's fields; [Id] properties get the document id, fields the
        /// document lacks leave the property as the constructor set it.
        /// </summary>
        public static T ToObject<T>(IDictionary<string, object> fields, string id)
        {
            return (T)ToObject(typeof(T), fields, id);
        }

        private static object ToObject(Type type, IDictionary<string, object> fields, string id)
        {
            var item = Activator.CreateInstance(type);
            foreach (var field in FieldsOf(type))
            {
                if (field.IsId)
                {
                    if (id != null)
                    {
                        field.Property.SetValue(item, id);
                    }
                }
                else if (fields.TryGetValue(field.Name, out var value))
                {
                    var propertyType = field.Property.PropertyType;
                    if (value != null || !propertyType.IsValueType || Nullable.GetUnderlyingType(propertyType) != null)
                    {
                        field.Property.SetValue(item, FromValue(value, propertyType));
                    }
                }
            }

            return item;
        }

        private static object FromValue(object value, Type type)
        {
            if (value == null || type == typeof(object))
            {
                return value;
            }

            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return FromValue(value, underlying);
            }

            if (value is List<object> items)
            {
                var elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                var list = (IList)Activator.CreateInstance(type);
                foreach (var element in items)
                {
                    list.Add(FromValue(element, elementType));
                }

                return list;
            }

            if (value is Dictionary<string, object> map)
            {
                return ToObject(type, map, null);
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (value is Timestamp timestamp && type == typeof(DateTime))
            {
                return timestamp.ToDateTime().ToLocalTime();
            }

            if (value is Timestamp instant && type == typeof(DateTimeOffset))
            {
                return new DateTimeOffset(instant.ToDateTime()).ToLocalTime();
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Public read-write, non-indexer properties without [Ignored], named by [MapTo] or by the
        /// property name.
        /// </summary>
        private static Field[] FieldsOf(Type type)
        {
            return _fields.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<IgnoredAttribute>() == null)
                .Select(p => new Field
                {
                    Property = p,
                    Name = p.GetCustomAttribute<MapToAttribute>()?.Mapping ?? p.Name,
                    IsId = p.GetCustomAttribute<IdAttribute>() != null,
                    IsServerTimestamp = p.GetCustomAttribute<ServerTimestampAttribute>() != null
                })
                .ToArray());
        }
    }
}
