using System;
using System.Threading.Tasks;
using DeviceHost;
using FcmServer;
using ZenroTix;
using ZenroTix.Services;

/// <summary>
/// Starts the app as a phone would: the device's part, the FCM server the app pushes to, then the
/// app itself; prints the pages in view until they settle.
/// </summary>
public static class Program
{
    public static async Task Main()
    {
        Phone.Start();
        var serverKey = Guid.NewGuid().ToString("N");
        using (var pushServer = PushServer.Start(serverKey))
        {
            FCMClient.Endpoint = pushServer.Endpoint;
            FCMClient.ServerKey = serverKey;

            await Phone.Launch(() => new App());

            var shown = string.Empty;
            var unchangedSince = DateTime.UtcNow;
            while (DateTime.UtcNow - unchangedSince < TimeSpan.FromSeconds(2))
            {
                var pages = await Phone.RunAsync(Phone.Describe);
                if (pages != shown)
                {
                    Console.WriteLine($"[screen] {pages}");
                    shown = pages;
                    unchangedSince = DateTime.UtcNow;
                }
                await Task.Delay(50);
            }
        }
    }
}
