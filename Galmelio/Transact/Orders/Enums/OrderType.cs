namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>
    /// Sales and purchase kinds mostly come in adjacent pairs, e.g. SalesClaim 5 and PurchaseClaim
    /// 6; keep the numbers fixed, since they may be stored.
    /// </summary>
    public enum OrderType
    {
        Sales = 1,
        Purchase = 2,
        SalesOpportunity = 3,
        PurchaseOpportunity = 4,
        SalesClaim = 5,
        PurchaseClaim = 6,
        SalesEstimate = 7,
        PurchaseEstimate = 8,
        OrderTransfer = 9,
        InwardOrder = 10,
        OutwardOrder = 11,
        SalesContract = 12,
        PurchaseContract = 13,
        PurchasePlanning = 14,
        WorkOrder = 15,
        ProductionPlanning = 16,
        Service = 17, // the service orders and estimates that 025 names (invoiced with InvoiceApplyType.Service)
        Credit = 18, // the credit estimates that 025 names (ordered with the sales-order setting)
        PurchaseOrder = Purchase, // 009's and 021's name for a purchase order
        Invoice = 19, // the settings kept for invoices (021's DcManager)
        DeliveryChallan = 20, // the settings kept for delivery challans (021's DcManager)
        SalesProformaInvoice = 21, // a sales proforma invoice (021's DcManager)
        CustomerDC = 22, // a customer's DC order (021's DcManager)
        WorkSheet = 23, // a worksheet order (021's DcManager)
        CreditNote = 24, // the order types 025's EstimateItemsActionProvider seeds by name
        DebitNote = 25,
        Reversal = 26,
        CreditNoteOutgoing = 27,
        DebitNoteIncoming = 28,
        Transfer = 29,
        Consolidation = 30,
        Calibration = 31,
        PurchaseInvoice = 32, PurchaseReturn = 33, QualityCheck = 34, GoodsReceivedNote = 35, Issue = 36, Move = 37, Receipt = 38, SalesInvoice = 39, SalesOrder = Sales, StockInward = InwardOrder, StockOutward = OutwardOrder, // the kinds 021's ItemManager names (the sales order and stock transfers under their other names)
        SalesDC = DeliveryChallan, // the sales dispatch challan's stages (021's InternalTransferPreActionProvider)
        Estimate = SalesEstimate, // 009's OrderManager
        PO = Purchase, // 009's OrderManager
        Incoming = Purchase, // 009's OrderManager (orders received against: purchases)
        Outgoing = Sales, // 009's OrderManager (orders sent out: sales)
        Inward = Purchase, // 009's OrderManager (the re-order query: open purchase orders, as its twin GetPurchasePlanDataAsync counts type 2)
        Outward = Sales, // 009's OrderManager (the re-order query: open sales orders, type 1 in GetPurchasePlanDataAsync)
        DC = DeliveryChallan, // 009's OrderManager
        SaleOrder = Sales, // 009's OrderManager
        SaleClaim = SalesClaim, // 009's OrderManager
        Ordering = 40, // 009's OrderManager
        PaidMounts = 41, // 009's OrderManager
        ConsignmentSales = 42, // 009's OrderManager
        AMCService = 43, // 009's OrderManager
        WarrantyOrder = 44, // 009's OrderManager
        PurchaseClaimReturn = 45, // 009's OrderManager
        SalesReturn = 46, // 009's OrderManager
        PurchaseIndent = 47, // 009's OrderManager
        PaybackSale = 48, // 009's OrderManager
        PaybackPurchase = 49, // 009's OrderManager
        ConsignmentAdjustment = 50, // 009's OrderManager
        JobOutward = 51 // 009's OrderManager
    }
}
