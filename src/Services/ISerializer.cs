/*
 * Declares generic conversion of values to and from JSON strings.
 */
namespace ZenroTix.Services
{
    public interface ISerializer
    {
        T Deserialize<T>(string json);
        string Serialize<T>(T value);
    }
}
