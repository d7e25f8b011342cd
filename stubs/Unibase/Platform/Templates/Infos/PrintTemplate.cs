namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a filled print template, its HTML and file name.</summary>
    public class PrintTemplate
    {
        public string PrintHTML { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long PkId { get; set; }
    }
}
