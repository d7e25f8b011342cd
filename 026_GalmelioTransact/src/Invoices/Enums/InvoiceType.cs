namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Values up to 11 are explicit; append new kinds instead of renumbering.
    /// </summary>
    public enum InvoiceType
    {
        Sales = 1,
        Purchase = 2,
        SalesReturn=3,
        PurchaseReturn=4,
        Transfer=5,
        DebitNote =6,
        CreditNote = 7,
        Income=8,
        Expense=9,
        InwardTransfer=10,
        OutwardTransfer=11

    }
}
