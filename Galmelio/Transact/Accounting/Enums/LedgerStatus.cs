namespace Galmelio.Transact.Accounting.Enums
{
    /// <summary>
    /// The status of a ledger (its statusid).
    /// </summary>
    public enum LedgerStatus
    {
        Active = 1,
        NotActive = 2
    }
}
