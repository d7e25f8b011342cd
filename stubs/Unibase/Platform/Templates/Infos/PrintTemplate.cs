namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a rendered print: its HTML, file name and the row it prints.</summary>
    public class PrintTemplate
    {
        public string FileName { get; set; }
        public string PrintHTML { get; set; }
        public long PkId { get; set; }
    }
}
