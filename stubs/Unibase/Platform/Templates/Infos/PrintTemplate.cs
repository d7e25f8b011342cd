namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a filled print template.</summary>
    public class PrintTemplate
    {
        public string PrintHTML { get; set; }
    }
}
