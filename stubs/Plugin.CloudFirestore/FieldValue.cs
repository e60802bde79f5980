// Stand-in for the Plugin.CloudFirestore package (not served here): field paths, the FieldValue
// write operations (Increment, ArrayUnion) and the exception a failed write throws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.CloudFirestore
{
    /// <summary>
    /// A field by its names from the document down, e.g. ("notification_settings", "general").
    /// </summary>
    public sealed class FieldPath
    {
        internal string[] Names { get; }

        public FieldPath(params string[] fieldNames)
        {
            if (fieldNames == null || fieldNames.Length == 0 || fieldNames.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException("A field path needs one or more non-empty names.", nameof(fieldNames));
            }

            Names = fieldNames.ToArray();
        }

        /// <summary>
        /// A dotted string ("metadata.confession_count") names a nested field.
        /// </summary>
        internal static string[] Parse(object field)
        {
            switch (field)
            {
                case FieldPath path:
                    return path.Names;
                case string name:
                    return new FieldPath(name.Split('.')).Names;
                default:
                    throw new ArgumentException($"A field must be a string or a FieldPath, not {field?.GetType().Name ?? "null"}.");
            }
        }
    }

    /// <summary>
    /// A value that is worked out from the field's stored value when the write is applied.
    /// </summary>
    public sealed class FieldValue
    {
        private readonly Func<object, object> _apply;

        private FieldValue(Func<object, object> apply)
        {
            _apply = apply;
        }

        /// <summary>
        /// Adds to the stored number; a missing or non-numeric field counts as 0.
        /// </summary>
        public static FieldValue Increment(long operand)
        {
            return new FieldValue(current => current is double d ? d + operand : (object)((current is long l ? l : 0L) + operand));
        }

        public static FieldValue Increment(double operand)
        {
            return new FieldValue(current => (current is long l ? l : current is double d ? d : 0d) + operand);
        }

        /// <summary>
        /// Appends the elements not already in the stored array (a missing or non-array field
        /// counts as empty). Elements are converted now, so later changes to them are not seen.
        /// </summary>
        public static FieldValue ArrayUnion(params object[] elements)
        {
            var items = elements.Select(Mapper.ToValue).ToList();
            return new FieldValue(current =>
            {
                var list = current is List<object> stored ? new List<object>(stored) : new List<object>();
                foreach (var item in items)
                {
                    if (!list.Any(x => Values.Equal(x, item)))
                    {
                        list.Add(item);
                    }
                }

                return list;
            });
        }

        internal object ApplyTo(object current)
        {
            return _apply(current);
        }
    }

    public class CloudFirestoreException : Exception
    {
        public CloudFirestoreException(string message)
            : base(message)
        {
        }
    }
}
