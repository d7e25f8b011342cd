namespace Unibase.Platform.DataSources.Enums
{
    /// <summary>Stand-in (Unibase platform): the kind of a data list.</summary>
    public enum DataListType
    {
        Running,
        // A list read from an outside service (API) rather than the database.
        API
    }
}
