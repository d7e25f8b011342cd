namespace Galmelio.Transact.Orders.Core.Types
{
    /// <summary>Sales document types as order and invoice type ids: orders (OrderType) and credit memos (InvoiceType).</summary>
    public enum SalesDocumentTypes
    {
        SalesOrder = 1,
        PurchaseOrder = 2,
        SalesCreditMemo = 3,
        PurchaseCreditMemo = 4,
        CashSales = 52,
        PosSales = 53
    }
}
