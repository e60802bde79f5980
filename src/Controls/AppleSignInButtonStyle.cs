namespace ZenroTix.Controls
{
    /// <summary>
    /// The looks Apple allows for its sign-in button.
    /// </summary>
    public enum AppleSignInButtonStyle
    {
        Black,
        White,
        WhiteOutline
    }
}
