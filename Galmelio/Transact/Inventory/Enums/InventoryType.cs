/*
 * Numbers the kinds of inventory entry, one to fourteen.
 */
namespace Galmelio.Transact.Inventory.Enums
{
    public enum InventoryType
    {
        Item = 1,
        Service = 2,
        Package = 3,
        Assembly = 4,
        Coupons = 5,
        Discount = 6,
        Expense = 7,
        Subscription =8,
        FixedAssets = 9,
        /// <summary>
        /// Aliases share base values, so PhysicalRegularItem equals Item (1); values 10 to 14 are
        /// new kinds.
        /// </summary>
        PhysicalRegularItem = Item, ServiceItem = Service, SubscriptionItem = Subscription, VirtualItem = 10, ReceivableorPayable = 11, Transaction = 12, Lease = 13, Fixed = 14 // the names ItemManager orders and seeds by
    }
}
