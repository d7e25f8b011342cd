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
        SalesReturn = 4, // 009's OrderManager
        Issue = 5, // 009's OrderManager
        IssueReturn = 6 // 009's OrderManager
    }
}
