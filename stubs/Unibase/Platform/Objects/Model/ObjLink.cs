namespace Unibase.Platform.Objects.Model
{
    /// <summary>Stand-in (Unibase platform): a link from a record to another record, by its key.</summary>
    public class ObjLink
    {
        public long Key { get; set; }
        public string Name { get; set; }
    }
}
