namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): a section of a registered form.</summary>
    public class Section
    {
    }
}
