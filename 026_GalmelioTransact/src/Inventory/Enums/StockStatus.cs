namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Numbers are explicit, so new statuses can be appended after Transfer = 9 without changing
    /// existing ones.
    /// </summary>
    public enum StockStatus
    {
        Active = 1,
        Delivered = 2,
        Damaged = 3,
        Missing = 4,
        Allocated = 5,
        Expired = 6,
        InActive = 7,
        Void = 8,
        Transfer = 9,
    }
}
