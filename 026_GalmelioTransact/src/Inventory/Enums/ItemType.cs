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
        RawMaterial
    }
}
