namespace Unibase.Platform.DataSources.Enums
{
    /// <summary>Stand-in (Unibase platform): how a data list's query is written.</summary>
    public enum QueryType
    {
        Sql,
        // The rows come from the provider itself (its GetData), not from a query.
        PlatformProvider
    }
}
