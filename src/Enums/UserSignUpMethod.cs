namespace ZenroTix.Enums
{
    /// <summary>
    /// How an account signs in.
    /// </summary>
    public enum UserSignUpMethod
    {
        None,
        Email,
        Facebook,
        Apple
    }
}
