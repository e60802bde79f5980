using System.Reflection;

namespace ZenroTix.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Reads a public instance property, else a public field, by name. False when neither
        /// exists or the name is empty.
        /// </summary>
        public static bool TryGetPropertyOrFieldValue(object item, string memberName, out object result)
        {
            result = null;
            if (item == null || string.IsNullOrEmpty(memberName))
                return false;

            var type = item.GetType();
            var property = type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanRead)
            {
                result = property.GetValue(item);
                return true;
            }

            var field = type.GetField(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                result = field.GetValue(item);
                return true;
            }

            return false;
        }
    }
}
