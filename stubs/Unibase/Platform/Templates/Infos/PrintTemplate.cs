namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a print template.</summary>
    public class PrintTemplate
    {
    }
}
