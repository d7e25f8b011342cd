namespace Unibase.Platform.Templates.Enums
{
    /// <summary>Stand-in (Unibase platform): whether a print provider prints one record or a list.</summary>
    public enum PrintProviderType
    {
        Record = 1,
        List = 2
    }
}
