namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Explicit values keep stored numbers stable across releases.
    /// </summary>
    public enum InvoiceApplyType
    {
        None = 0, // no offer or free-of-cost type applies (the subscription files)
        Sales = 1,
        Purchases = 2,
        Service = 3, // the service invoices that EstimateManager names
        Purchase = Purchases, SalesInvoice = Sales, // ItemManager's names of the purchase and sale types
        LobDefault = 4, // the line of business's default tax group (Biz_InvoiceActionProvider)
        Percentage = 5, // an offer applied as a percentage (UpdateInvoiceActionProvider)
        SalesReturn = 6, // OrderManager
        Issue = 7, // OrderManager
        IssueReturn = 8 // OrderManager
    }
}
