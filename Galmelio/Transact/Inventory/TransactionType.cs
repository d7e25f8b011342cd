namespace Galmelio.Transact.Inventory
{
    /// <summary>The inventory transactions whose workflow stages are looked up by kind.</summary>
    public enum TransactionType
    {
        ItemReconciliation = 1
    }
}
