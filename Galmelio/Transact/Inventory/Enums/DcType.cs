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
        GRNRECEIPT = Inward, // a goods receipt note (021's DcManager)
        OUTWARD = Outward, // 021's DcManager
        INWARD = Inward, // 018's Tally VoucherManager
        GRNRETURN = ClaimOutward, // goods returned to the supplier (021's DcManager)
        DCRETURN = ClaimInward, // goods returned by the customer (021's DcManager)
        InDc = Inward, // 021's DcManager
        ReturnDc = ClaimInward, // 021's DcManager
        SaleReturn = ClaimInward, // 021's DcManager (as Dctype)
        PurchaseReturn = ClaimOutward, // 021's DcManager (as Dctype)
        InwardCopy = Inward, // the inward copy of a DC (021's DcManager, as DCType)
        OutwardCopy = Outward, // the outward copy of a DC (021's DcManager, as DCType)
        InventoryClaim = ClaimInward, // 021's DcManager (as DcTypes)
        DeliveryClaim = ClaimOutward, // 021's DcManager (as DcTypes)
        ONLINESALES = 5, // an outward DC of online sales (021's DcManager)
        CustomerDc = 6, // a DC against a customer's purchase order (021's DcManager)
        ConsignedDc = 7, // a consigned DC against a worksheet (021's DcManager)
        ProductionReceipts = 8, // the goods a work order produced (009's WorkOrderStageChangeActionProvider, as DcTypes)
        GRN = Inward, // a goods receipt (021's ItemRecStageChangeActionProvider, as DCTypes)
        DC = Outward, // a delivery challan (021's ItemRecStageChange/InternalTransferPost providers, as DCTypes/DcTypeEnum)
        Issue = 9, // a transfer's issue (021's GenerateSerialNoActionProvider)
        Request = 10, // a transfer's request (021's GenerateSerialNoActionProvider)
        PDC = Outward, // a transfer challan between branches (an outward DC with istransfer), received by a GRN (021's InternalTransferPostActionProvider, as DcTypeEnum)
        Transfer = PDC, // the same, as the transfer pre action names it (021's InternalTransferPreActionProvider, as DispatchChallanType)
        Goods_Receipt_Note = Inward, // 009's OrderManager
        DeliveryNotes = Outward, // 009's OrderManager
        Incoming = Inward, // 009's OrderManager
        Outgoing = Outward, // 009's OrderManager
        Store = 12, // 009's OrderManager
        DirectOutwards = 13, // 009's OrderManager
        DirectDelivery = 14 // 009's OrderManager
    }
}
