namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// No explicit values, so BOM = 0, BiProduct = 1 and RawMaterial = 2; default(ItemType) is BOM,
    /// and reordering changes stored numbers.
    /// </summary>
    public enum ItemType
    {
        BOM,
        BiProduct,
        RawMaterial,
        Simple, // OrderManager
        Composite, // OrderManager
        Assembled, // OrderManager
        Purchase = 1, // OrderManager: the item settings type of purchases (GetItemSettingAsync reads 1 as purchase, as the DC type Inward)
        Sales = 2 // OrderManager: the item settings type of sales (the DC type Outward)
    }
}
