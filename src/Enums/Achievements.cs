namespace ZenroTix.Enums
{
    /// <summary>
    /// Achievement ids, as the achievements list numbers them.
    /// </summary>
    public enum Achievements
    {
        Experimentor = 6,
        WhatWontYouDo = 7
    }
}
