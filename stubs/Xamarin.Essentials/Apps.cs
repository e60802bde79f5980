// Stand-in for Xamarin.Essentials' platform part (the package's netstandard build throws off a
// phone): the browser, text to speech and the share sheet. Nothing is shown or said here: each
// call logs what the device would open, say or share.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public class BrowserLaunchOptions
    {
        public System.Drawing.Color? PreferredToolbarColor { get; set; }

        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            Console.WriteLine($"[device] browser opens {uri}");
            return Task.FromResult(true);
        }
    }

    public class SpeechOptions
    {
        public float? Pitch { get; set; }

        public float? Volume { get; set; }
    }

    public static class TextToSpeech
    {
        /// <summary>
        /// What the device said, in order.
        /// </summary>
        public static ConcurrentQueue<string> Spoken { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// For tests: how long saying a text takes; none unless a test sets it.
        /// </summary>
        public static TimeSpan SpeakingTime { get; set; }

        public static Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            Spoken.Enqueue(text);
            Console.WriteLine($"[device] says \"{text}\"");
            return Task.Delay(SpeakingTime);
        }
    }

    public static class Share
    {
        public static Task RequestAsync(string text, string title)
        {
            Console.WriteLine($"[device] shares \"{title}\": {text}");
            return Task.CompletedTask;
        }
    }
}
