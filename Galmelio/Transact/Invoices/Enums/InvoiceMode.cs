namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Explicit values keep persisted numbers stable; do not renumber.
    /// </summary>
    public enum InvoiceMode
    {
        VAT = 1,
        Excise = 2,
        Sale = 3, // the sales mode InvoiceManager asks the ledger of a tax group with
        Production = 4, // the production mode InvoiceManager names for production invoices
        Issue = Sale, // the sales (issue) mode Biz_InvoiceActionProvider asks the ledger of a tax group with
        Indirect = 5, // the indirect mode CreditDebitNoteInvoiceActionProvider asks the ledger of a tax group with
        System = 6 // OrderManager
    }
}
