namespace Unibase.Platform.Templates.Requests
{
    /// <summary>Stand-in (Unibase platform): a print request: the key of the record to print.</summary>
    public class PrintTemplate
    {
        public long PkId { get; set; }
    }
}
