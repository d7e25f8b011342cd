namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Picks which field inventory is applied to; the inline comments name whether it is a stock
    /// field or a delivery item field.
    /// </summary>
    public enum InventoryApplyType
    {
        Packs = 1,
        Quantity = 2,//quantity field in stock info
        Numbers = 3,//Quantity field in dc item info
        Pieces = 4,//No. of pieces field in stock info
        PacksAndPieces = 5,
        PacksonlyOnly = Packs, // DcManager
        BothPacksPieces = PacksAndPieces, // OrderManager
        FIFO = 6, // OrderManager
        PickList = 7, // OrderManager
        Direct = 8, // OrderManager
        Indirect = 9, // OrderManager
        Warehouse = 10, // OrderManager
        WarehouseSaleOut = 11 // OrderManager
    }
}
