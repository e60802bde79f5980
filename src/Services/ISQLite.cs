namespace ZenroTix.Services
{
    /// <summary>
    /// Supplied by the platform through DependencyService.
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// The path of the database file.
        /// </summary>
        string ConnectionAsync();
    }
}
