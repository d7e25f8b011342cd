namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>
    /// The kind of an order line (its itemtypeid); the values are Inventory's ItemType, so a raw
    /// material line of a work order is 2 (ItemType.RawMaterial).
    /// </summary>
    public enum OrderItemType
    {
        Raw = (int)Galmelio.Transact.Inventory.Enums.ItemType.RawMaterial
    }
}
