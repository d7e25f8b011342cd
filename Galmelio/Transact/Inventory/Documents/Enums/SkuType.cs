namespace Galmelio.Transact.Inventory.Documents.Enums
{
    /// <summary>
    /// The kind of an item's SKU (SkuTypeId); RefreshHSNsAsync takes the goods.
    /// </summary>
    public enum SkuType
    {
        GOODS = 1
    }
}
