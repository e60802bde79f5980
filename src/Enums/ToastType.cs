/*
 * Kinds of toast message, from success through warning to error.
 */
namespace ZenroTix.Enums
{
    public enum ToastType
    {
        Success,
        Warning,
        Error
    }
}
