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
        Service = 17, // the service orders and estimates that the Estimates module names (invoiced with InvoiceApplyType.Service)
        Credit = 18, // the credit estimates that the Estimates module names (ordered with the sales-order setting)
        PurchaseOrder = Purchase, // Orders' and Inventory's name for a purchase order
        Invoice = 19, // the settings kept for invoices (DcManager)
        DeliveryChallan = 20, // the settings kept for delivery challans (DcManager)
        SalesProformaInvoice = 21, // a sales proforma invoice (DcManager)
        CustomerDC = 22, // a customer's DC order (DcManager)
        WorkSheet = 23, // a worksheet order (DcManager)
        CreditNote = 24, // the order types EstimateItemsActionProvider seeds by name
        DebitNote = 25,
        Reversal = 26,
        CreditNoteOutgoing = 27,
        DebitNoteIncoming = 28,
        Transfer = 29,
        Consolidation = 30,
        Calibration = 31,
        PurchaseInvoice = 32, PurchaseReturn = 33, QualityCheck = 34, GoodsReceivedNote = 35, Issue = 36, Move = 37, Receipt = 38, SalesInvoice = 39, SalesOrder = Sales, StockInward = InwardOrder, StockOutward = OutwardOrder, // the kinds ItemManager names (the sales order and stock transfers under their other names)
        SalesDC = DeliveryChallan, // the sales dispatch challan's stages (InternalTransferPreActionProvider)
        Estimate = SalesEstimate, // OrderManager
        PO = Purchase, // OrderManager
        Incoming = Purchase, // OrderManager (orders received against: purchases)
        Outgoing = Sales, // OrderManager (orders sent out: sales)
        Inward = Purchase, // OrderManager (the re-order query: open purchase orders, as its twin GetPurchasePlanDataAsync counts type 2)
        Outward = Sales, // OrderManager (the re-order query: open sales orders, type 1 in GetPurchasePlanDataAsync)
        DC = DeliveryChallan, // OrderManager
        SaleOrder = Sales, // OrderManager
        SaleClaim = SalesClaim, // OrderManager
        Ordering = 40, // OrderManager
        PaidMounts = 41, // OrderManager
        ConsignmentSales = 42, // OrderManager
        AMCService = 43, // OrderManager
        WarrantyOrder = 44, // OrderManager
        PurchaseClaimReturn = 45, // OrderManager
        SalesReturn = 46, // OrderManager
        PurchaseIndent = 47, // OrderManager
        PaybackSale = 48, // OrderManager
        PaybackPurchase = 49, // OrderManager
        ConsignmentAdjustment = 50, // OrderManager
        JobOutward = 51 // OrderManager
    }
}
