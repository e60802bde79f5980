namespace ZenroTix.Services
{
    /// <summary>
    /// The notification part of a push message.
    /// </summary>
    public interface INotification
    {
    }
}
