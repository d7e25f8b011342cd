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
        OutwardTransfer=11,
        /// <summary>A bill-to-bill invoice, reported to the e-invoice portal as a credit note (CRN).</summary>
        BillToBill=12,
        /// <summary>A service purchase invoice, reported to the e-invoice portal as a debit note (DBN).</summary>
        ServicePurchaseInvoice=13,
        /// <summary>A sales invoice for services, posted on the sales side like Sales.</summary>
        ServiceInvoice=14,
        /// <summary>A tax invoice: the sales invoice by the name Biz_InvoiceActionProvider gives it.</summary>
        TaxInvoice=Sales,
        SalesInvoice = Sales, // OrderManager
        PurchaseInvoice = Purchase, // OrderManager
        InvoiceReturn = SalesReturn, // OrderManager
        INVReturn = PurchaseReturn // OrderManager

    }
}
