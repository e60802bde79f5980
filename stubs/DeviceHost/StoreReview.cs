// Stand-in for the phone's app store review page (an outside store): it only logs.
using System;
using ZenroTix.Services.Interfaces;

namespace DeviceHost
{
    public class StoreReview : IStoreReview
    {
        public void OpenStoreReviewPage(string appId)
        {
            Console.WriteLine($"[device] store review page opens for {appId}");
        }

        public void RequestReview()
        {
            Console.WriteLine("[device] review requested");
        }
    }
}
