namespace ZenroTix.Enums
{
    /// <summary>
    /// How the matches list is filtered; the names travel as strings between the pages.
    /// </summary>
    public enum Filter
    {
        DoneIt,
        NotDoneIt,
        IncludedInGame,
        NotIncludedInGame,
        Clear
    }
}
