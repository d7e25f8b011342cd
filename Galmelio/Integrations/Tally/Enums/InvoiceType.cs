namespace Galmelio.Integrations.Tally.Enums
{
    /// <summary>
    /// The invoice types the Tally voucher export tells apart, by the invoicetypeid of the
    /// transact invoices (Sales 1, Purchase 2, as Galmelio.Transact.Invoices.Enums.InvoiceType). A
    /// point-of-sale bill is stored as a sales invoice and a purchase order's invoice as a purchase
    /// invoice, so POS and PurchaseOrder carry those ids.
    /// </summary>
    public enum InvoiceType
    {
        Sales = 1,
        Purchase = 2,
        POS = Sales,
        PurchaseOrder = Purchase
    }
}
