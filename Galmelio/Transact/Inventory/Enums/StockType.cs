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
        Generated = inward, // serial numbers generated into stock (DcManager)
        Serial_No = 5, // serial-number stock linked to DC lines (DcManager)
        SerialNo = Serial_No, // a serial (master) code whose item serials hang under it (SerialNoStageChangeActionProvider)
        Serialized = Serial_No, // a master code made from a serial (GenerateMasterCode, as StockTypeEnum)
        ForSale = Serial_No, // a master code made from a serial (GenerateSerialNoActionProvider, as StockTypes)
        Transfer = 6 // stock of a transfer, which cannot be scrapped (SerialNumberScrappedActionProvider)
    }
}
