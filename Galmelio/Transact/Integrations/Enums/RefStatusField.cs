namespace Galmelio.Transact.Integrations.Enums
{
    /// <summary>
    /// A payment's stage status (refstatusid of its stage) as the sync reads it: UnPaid is the draft
    /// stage (1), Paid the confirmed one (2).
    /// </summary>
    public enum RefStatusField
    {
        UnPaid = 1,
        Paid = 2
    }
}
