namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Claim types are separate values from plain Inward and Outward, so direction checks must
    /// cover both pairs.
    /// </summary>
    public enum DcType
    {
        Inward = 1,
        Outward = 2,
        ClaimInward = 3,
        ClaimOutward = 4,
        GRNRECEIPT = Inward, // a goods receipt note (DcManager)
        OUTWARD = Outward, // DcManager
        INWARD = Inward, // Tally VoucherManager
        GRNRETURN = ClaimOutward, // goods returned to the supplier (DcManager)
        DCRETURN = ClaimInward, // goods returned by the customer (DcManager)
        InDc = Inward, // DcManager
        ReturnDc = ClaimInward, // DcManager
        SaleReturn = ClaimInward, // DcManager (as Dctype)
        PurchaseReturn = ClaimOutward, // DcManager (as Dctype)
        InwardCopy = Inward, // the inward copy of a DC (DcManager, as DCType)
        OutwardCopy = Outward, // the outward copy of a DC (DcManager, as DCType)
        InventoryClaim = ClaimInward, // DcManager (as DcTypes)
        DeliveryClaim = ClaimOutward, // DcManager (as DcTypes)
        ONLINESALES = 5, // an outward DC of online sales (DcManager)
        CustomerDc = 6, // a DC against a customer's purchase order (DcManager)
        ConsignedDc = 7, // a consigned DC against a worksheet (DcManager)
        ProductionReceipts = 8, // the goods a work order produced (WorkOrderStageChangeActionProvider, as DcTypes)
        GRN = Inward, // a goods receipt (ItemRecStageChangeActionProvider, as DCTypes)
        DC = Outward, // a delivery challan (ItemRecStageChange/InternalTransferPost providers, as DCTypes/DcTypeEnum)
        Issue = 9, // a transfer's issue (GenerateSerialNoActionProvider)
        Request = 10, // a transfer's request (GenerateSerialNoActionProvider)
        PDC = Outward, // a transfer challan between branches (an outward DC with istransfer), received by a GRN (InternalTransferPostActionProvider, as DcTypeEnum)
        Transfer = PDC, // the same, as the transfer pre action names it (InternalTransferPreActionProvider, as DispatchChallanType)
        Goods_Receipt_Note = Inward, // OrderManager
        DeliveryNotes = Outward, // OrderManager
        Incoming = Inward, // OrderManager
        Outgoing = Outward, // OrderManager
        Store = 12, // OrderManager
        DirectOutwards = 13, // OrderManager
        DirectDelivery = 14 // OrderManager
    }
}
