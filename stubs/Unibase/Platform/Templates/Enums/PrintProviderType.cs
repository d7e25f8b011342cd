namespace Unibase.Platform.Templates.Enums
{
    /// <summary>Stand-in (Unibase platform): whether a print provider prints one record or a list, and
    /// the kind of output it gives (HTML or PDF).</summary>
    public enum PrintProviderType
    {
        Record = 1,
        List = 2,
        HTML = 3,
        PDF = 4,
        pdf = PDF
    }
}
