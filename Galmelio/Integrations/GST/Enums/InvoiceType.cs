/*
 * Kinds of invoice or journal, with fixed numeric ids from 1 to 11.
 */
namespace Galmelio.Integrations.GST.Enums
{
    public enum InvoiceType
    {
        Sales = 1,
        Purchase = 2,
        SalesReturn = 3,
        PurchaseReturn = 4,
        Transfer = 5,
        DebitNote = 6,
        CreditNote = 7,
        Income = 8,
        Expense = 9,
        InwardTransfer = 10,
        OutwardTransfer = 11
    }
}
