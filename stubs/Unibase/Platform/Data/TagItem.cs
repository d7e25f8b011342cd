namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): one record put under a tag (RefId is the record's id).</summary>
    public class TagItem
    {
        public long TagItemId { get; set; }
        public long TagId { get; set; }
        public long RefId { get; set; }
    }
}
