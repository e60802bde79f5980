namespace ZenroTix.Models
{
    /// <summary>
    /// A row of a local SQLite table, keyed by LocalId.
    /// </summary>
    public interface IEntity
    {
        int LocalId { get; set; }
    }
}
