/*
 * Seven distinct values; the four aliases share them, so Draft, Pending_For_Confirm and Intiated
 * compare equal and ToString yields one name.
 */
namespace Galmelio.Transact.Orders.Enums
{
    public enum OrderItemStatus
    {
        Active = 1,
        Partial = 2,
        Delivered = 3,
        Draft = 4,
        Hold = 5,
        Removed = 6,
        DeliveredWithException = 7,
        Pending_For_Confirm = Draft, // OrderManager
        Confirmed = Active, // OrderManager
        PartiallyDelivered = Partial, // OrderManager
        Intiated = Draft // OrderManager
    }
}
