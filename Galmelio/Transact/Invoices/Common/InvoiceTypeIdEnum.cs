namespace Galmelio.Transact.Invoices.Common
{
    /// <summary>
    /// The invoice types by the names InvoiceManager's manager changes give them; the values of InvoiceType.
    /// </summary>
    public enum InvoiceTypeIdEnum
    {
        TaxInvoice = 1
    }
}
