namespace ZenroTix.Services.Interfaces
{
    /// <summary>
    /// A marker the view models carry.
    /// </summary>
    public interface IAbracadabra
    {
    }
}
