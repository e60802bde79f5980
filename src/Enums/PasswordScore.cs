namespace ZenroTix.Enums
{
    /// <summary>
    /// Ordered from no password to a very strong one.
    /// </summary>
    public enum PasswordScore
    {
        Blank,
        VeryWeak,
        Weak,
        Medium,
        Strong,
        VeryStrong
    }
}
