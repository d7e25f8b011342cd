namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a tag.</summary>
    public class Tag
    {
        public long TagId { get; set; }
        public string TagName { get; set; }
    }
}
