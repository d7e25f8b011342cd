namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Explicit values keep persisted numbers stable; do not renumber.
    /// </summary>
    public enum InvoiceMode
    {
        VAT = 1,
        Excise = 2
    }
}
