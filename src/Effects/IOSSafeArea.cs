namespace ZenroTix.Effects
{
    /// <summary>
    /// Which edges of the iOS safe area a view takes as padding.
    /// </summary>
    public enum IOSSafeArea
    {
        None,
        Bottom,
        All
    }
}
