/*
 * Declares an empty Data class with no members in the services namespace.
 */
namespace ZenroTix.Services
{
    public class Data
    {
    }
}
