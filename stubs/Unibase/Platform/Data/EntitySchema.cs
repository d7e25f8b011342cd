namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): an entity's table and key column.</summary>
    public class EntitySchema
    {
        public string TableName { get; set; }
        public string PkColumn { get; set; }
    }
}
