namespace Galmelio.Transact.Orders.Enums
{
    public enum OrderItemStatus
    {
        /// <summary>
        /// Values start at 1; Removed and DeliveredWithException are distinct from Delivered.
        /// </summary>
        Active = 1,
        Partial = 2,
        Delivered = 3,
        Draft = 4,
        Hold = 5,
        Removed = 6,
        DeliveredWithException = 7,
        Pending_For_Confirm = Draft, // 009's OrderManager
        Confirmed = Active, // 009's OrderManager
        PartiallyDelivered = Partial, // 009's OrderManager
        Intiated = Draft // 009's OrderManager
    }
}
