namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a row's status as its statusid holds it (1 active, 2 inactive).</summary>
    public enum Status
    {
        Active = 1,
        Inactive = 2
    }
}
