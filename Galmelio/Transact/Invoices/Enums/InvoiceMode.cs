namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Explicit values keep persisted numbers stable; do not renumber.
    /// </summary>
    public enum InvoiceMode
    {
        VAT = 1,
        Excise = 2,
        Sale = 3, // the sales mode 014 asks the ledger of a tax group with
        Production = 4, // the production mode 014 names for production invoices
        Issue = Sale, // the sales (issue) mode 014's integration asks the ledger of a tax group with
        Indirect = 5, // the indirect mode 014's credit/debit notes ask the ledger of a tax group with
        System = 6 // 009's OrderManager
    }
}
