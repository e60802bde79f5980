// Stand-in for the Plugin.CloudFirestore package (not served here): the mapping attributes the
// models put on their properties.
using System;

namespace Plugin.CloudFirestore.Attributes
{
    /// <summary>
    /// Stores the property under this field name instead of the property name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MapToAttribute : Attribute
    {
        public string Mapping { get; }

        public MapToAttribute(string mapping)
        {
            Mapping = mapping;
        }
    }

    /// <summary>
    /// Filled from the document id when read; never written as a field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IdAttribute : Attribute
    {
    }

    /// <summary>
    /// Neither read nor written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoredAttribute : Attribute
    {
    }

    /// <summary>
    /// Written as the time of the write, whatever the property holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ServerTimestampAttribute : Attribute
    {
    }
}
