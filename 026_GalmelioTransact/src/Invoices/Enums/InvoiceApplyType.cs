namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Explicit values keep stored numbers stable across releases.
    /// </summary>
    public enum InvoiceApplyType
    {
        Sales = 1,
        Purchases = 2,
        Service = 3 // the service invoices that 025 names
    }
}
