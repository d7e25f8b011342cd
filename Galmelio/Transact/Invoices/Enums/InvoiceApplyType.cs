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
        Service = 3, // the service invoices that 025 names
        Purchase = Purchases, SalesInvoice = Sales, // 021's ItemManager names of the purchase and sale types
        LobDefault = 4, // the line of business's default tax group (014's integration)
        Percentage = 5, // an offer applied as a percentage (014's invoice update)
        SalesReturn = 6, // 009's OrderManager
        Issue = 7, // 009's OrderManager
        IssueReturn = 8 // 009's OrderManager
    }
}
