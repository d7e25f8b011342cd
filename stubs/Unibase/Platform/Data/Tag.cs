namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a tag that is put on a record.</summary>
    public class Tag
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
    }
}
