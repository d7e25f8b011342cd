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
        PacksonlyOnly = Packs, // 021's DcManager
        BothPacksPieces = PacksAndPieces, // 009's OrderManager
        FIFO = 6, // 009's OrderManager
        PickList = 7, // 009's OrderManager
        Direct = 8, // 009's OrderManager
        Indirect = 9, // 009's OrderManager
        Warehouse = 10, // 009's OrderManager
        WarehouseSaleOut = 11 // 009's OrderManager
    }
}
