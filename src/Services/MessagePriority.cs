/*
 * Two message priority levels, serialized as the lowercase EnumMember strings.
 */
using System.Runtime.Serialization;
using ZenroTix.Models;

namespace ZenroTix.Services
{
    public enum MessagePriority
    {
        [EnumMember(Value = "normal")]
        Normal = 0,
        [EnumMember(Value = "high")]
        High = 1,
    }
}
