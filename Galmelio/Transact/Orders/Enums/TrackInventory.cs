namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>How an item's inventory is tracked (the item's InventoryTypeId).</summary>
    public enum TrackInventory
    {
        Tracked = 1,
        NotTracked = 2,
        Barred = 3
    }
}
