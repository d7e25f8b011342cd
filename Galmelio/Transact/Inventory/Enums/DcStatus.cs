/*
 * Numbers the lifecycle states of a DC, from Draft to Void, plus Invoiced.
 */
namespace Galmelio.Transact.Inventory.Enums
{
    public enum DcStatus
    {
        Draft = 1,
        Active = 2,
        Partial = 3,
        Completed = 4,
        Void = 5,
        /// <summary>
        /// Aliases reuse numbers, so Closed and Delivered both equal 4.
        /// </summary>
        Approved = Active, // OrderManager
        Closed = Completed, // OrderManager
        Delivered = Completed, // OrderManager
        PartiallyDelivered = Partial, // OrderManager
        Invoiced = 6 // OrderManager
    }
}
