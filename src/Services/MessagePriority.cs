using ZenroTix.Models;

namespace ZenroTix.Services
{
    /// <summary>
    /// Explicit values keep priority levels stable wherever the numbers are stored.
    /// </summary>
    public enum MessagePriority
    {
        Normal = 0,
        High = 1,
    }
}
