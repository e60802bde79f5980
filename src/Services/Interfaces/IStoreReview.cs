namespace ZenroTix.Services.Interfaces
{
    /// <summary>
    /// The app store's review prompt, supplied by the platform through DependencyService.
    /// </summary>
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);
        void RequestReview();
    }
}
