namespace Unibase.Platform.Objects
{
    /// <summary>Stand-in (Unibase platform): a tag put on a record.</summary>
    public class Tags
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
    }
}
