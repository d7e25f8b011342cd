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
        InTransit = Transfer, // stock on its way between branches (021's DcManager)
        InTransitForTransferIn = Transfer, // stock on its way to the receiving branch (021's DcManager)
        OutForDelivery = 10, // stock dispatched to the customer, not yet delivered (021's DcManager)
        Shelved = 11, // stock put on the shelf after receipt (021's DcManager)
    }
}
