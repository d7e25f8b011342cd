namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a row that is written back: its table, key column and key.</summary>
    public interface IEntity<TKey>
    {
        TKey __Id { get; set; }
        string __TableName { get; }
        string __PkColumn { get; }
    }
}
