namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the status a row holds in its statusid column (1 active, 2 not).</summary>
    public enum RowStatus
    {
        Active = 1,
        Inactive = 2,
    }
}
