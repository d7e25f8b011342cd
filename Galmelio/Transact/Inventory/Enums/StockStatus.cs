namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Numbers are explicit, so new statuses can be appended after Transfer = 9 without changing
    /// existing ones.
    /// </summary>
    public enum StockStatus
    {
        Active = 1,
        Delivered = 2,
        Damaged = 3,
        Missing = 4,
        Allocated = 5,
        Expired = 6,
        InActive = 7,
        Void = 8,
        Transfer = 9,
        InTransit = Transfer, // stock on its way between branches (DcManager)
        InTransitForTransferIn = Transfer, // stock on its way to the receiving branch (DcManager)
        OutForDelivery = 10, // stock dispatched to the customer, not yet delivered (DcManager)
        Shelved = 11, // stock put on the shelf after receipt (DcManager)
        Available = Active, // a validated serial, free to use (the scan and serial-number providers)
        Imported = 12, // a serial imported but not yet validated (GenerateMasterCodeScanControlActionProvider)
        ValidationRequired = Imported, // the same, as the five-step scan names it (FiveStepScanControlActionProvider)
        Distributed = 13, // a serial already given to a parent (master) code (GenerateMasterCodeScanControlActionProvider)
        Scrapped = 14, // a scrapped serial (SerialNoStageChange/SerialNumberScrapped providers)
        TransferDelivered = 15, // a serial delivered by an internal transfer (GenerateSerialNoActionProvider)
    }
}
