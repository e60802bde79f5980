// Stand-in for the Plugin.FirebaseCrashlytics package (not served here). Plain stand-in: it logs what
// it is given to the console.
using System;

namespace Plugin.FirebaseCrashlytics
{
    public static class CrossFirebaseCrashlytics
    {
        public static FirebaseCrashlyticsImplementation Current { get; } = new FirebaseCrashlyticsImplementation();
    }

    public sealed class FirebaseCrashlyticsImplementation
    {
        internal FirebaseCrashlyticsImplementation()
        {
        }

        public void LogException(Exception exception)
        {
            Console.WriteLine($"[crashlytics] {exception}");
        }

        public void SetUserIdentifier(string identifier)
        {
            Console.WriteLine($"[crashlytics] user {identifier}");
        }

        public void Log(string message)
        {
            Console.WriteLine($"[crashlytics] {message}");
        }
    }
}
