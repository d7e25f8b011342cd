namespace Galmelio.Transact.Accounting.Enums
{
    /// <summary>
    /// Journal apply type
    /// </summary>
    public enum JournalApplyType
    {
        /// <summary>
        /// Sales Invoice : 1 
        /// </summary>
        SalesInvoice = 1,

        /// <summary>
        /// PurchaseInvoice : 2 
        /// </summary>
        PurchaseInvoice = 2,


        /// <summary>
        /// Excise Sales Invoice : 3 
        /// </summary>
        ExciseSalesInvoice = 3,

        /// <summary>
        /// Excises Purchase Invoice : 4 
        /// </summary>
        ExcisePurchaseInvoice = 4,

        /// <summary>
        /// SalesReturn : 5
        /// </summary>
        SalesReturn = 5,

        /// <summary>
        /// PurchaseReturn :6 
        /// </summary>
        PurchaseReturn = 6,

        /// <summary>
        /// Payment :7 
        /// </summary>
        Payment = 7,

        /// <summary>
        /// Receipt :8 
        /// </summary>
        Receipt = 8,

        /// <summary>
        /// Journal : 9
        /// </summary>
        Journal = 9,

        /// <summary>
        /// Credit Note :10
        /// </summary>
        CreditNote = 10,
        /// <summary>
        /// Debit Note : 11
        /// </summary>
        DebitNote = 11,
        Voucher = 12,
    }
}
