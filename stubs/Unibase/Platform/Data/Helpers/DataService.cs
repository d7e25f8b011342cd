namespace Unibase.Platform.Data.Helpers
{
    /// <summary>Stand-in (Unibase platform): the platform's data context, on the platform's connection.</summary>
    public static class DataService
    {
        public static IDbContext CreateContext() => new DbContext();
    }
}
