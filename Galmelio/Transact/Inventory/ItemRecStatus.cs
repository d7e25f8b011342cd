namespace Galmelio.Transact.Inventory
{
    /// <summary>The status of an item reconciliation (galmeliotransact_itemsrecs.statusid), and the
    /// stage kind its rescheduled stage is looked up by.</summary>
    public enum ItemRecStatus
    {
        New = 1,
        Resecudule = 2
    }
}
