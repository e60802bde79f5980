namespace ZenroTix.Services
{
    /// <summary>
    /// A reply to a push send: DownstreamMessageResponse or TopicMessageResponse.
    /// </summary>
    public interface IFCMResponse
    {
    }
}
