// Stand-in for the Plugin.FirebaseAnalytics package (not served here). Plain stand-in: it logs what it
// is given to the console.
using System;

namespace Plugin.FirebaseAnalytics
{
    /// <summary>
    /// Writes the user id and events to the console only, where the real Firebase Analytics plugin
    /// sends them to Firebase Analytics.
    /// </summary>
    public static class CrossFirebaseAnalytics
    {
        public static FirebaseAnalyticsImplementation Current { get; } = new FirebaseAnalyticsImplementation();
    }

    public sealed class FirebaseAnalyticsImplementation
    {
        internal FirebaseAnalyticsImplementation()
        {
        }

        public void SetUserId(string userId)
        {
            Console.WriteLine($"[analytics] user id {userId}");
        }

        public void LogEvent(string eventName, Parameter parameter)
        {
            Console.WriteLine($"[analytics] {eventName} {parameter.Name}={parameter.Value}");
        }
    }

    public sealed class Parameter
    {
        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; }

        internal string Value { get; }
    }

    public static class EventName
    {
        public const string EcommercePurchase = "ecommerce_purchase";
    }

    public static class ParameterName
    {
        public const string ItemId = "item_id";
    }
}
