namespace Unibase.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): a row's status as its statusid holds it (1 active, 2 inactive).</summary>
    public enum BaseStatus
    {
        Active = 1,
        Inactive = 2
    }
}
