namespace ZenroTix.Enums
{
    /// <summary>
    /// Achievement ids, as the achievements list numbers them.
    /// </summary>
    public enum Achievements
    {
        Uno = 6,
        Toro = 7
    }
}
