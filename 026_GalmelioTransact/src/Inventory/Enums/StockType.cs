namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Values start at 1, so a default (zero) StockType matches no named type.
    /// </summary>
    public enum StockType
    {
        Item = 1,
        Package = 2,
        Asset = 3,
        // Serial numbers generated into stock without a DC (coupon generation without GRN).
        inward = 4,
        Generated = inward, // serial numbers generated into stock (021's DcManager)
        Serial_No = 5 // serial-number stock linked to DC lines (021's DcManager)
    }
}
