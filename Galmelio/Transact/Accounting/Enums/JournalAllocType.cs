namespace Galmelio.Transact.Accounting.Enums
{
    /// <summary>
    /// JournalAllocType 
    /// </summary>
    public enum JournalAllocType
    {
        /// <summary>
        /// NewRef : 1 
        /// </summary>
        NewRef = 1,

        /// <summary>
        /// Adjust : 2 
        /// </summary>
        Adjust = 2,

        /// <summary>
        /// Advance : 3 
        /// </summary>
        Advance = 3,
        Ledger = 4,
        New = NewRef,
        Received = Adjust,
        AdjustmentAlloc = Adjust,
        Nonadjustable = Ledger,
        /// <summary>
        /// CurrentInvoice : the allocation on the invoice itself (NewRef), as the invoice update names it
        /// </summary>
        CurrentInvoice = NewRef,
        /// <summary>
        /// Full : a payment allocated in full against a journal (Adjust), as the payment portability names it
        /// </summary>
        Full = Adjust,
        /// <summary>
        /// Wallet : an amount beyond the dues, kept as an advance (the payment pre-actions)
        /// </summary>
        Wallet = Advance,
        /// <summary>
        /// Invoice : an invoice's own allocation (NewRef), as the invoices' SaveInvoiceJournalAsync names it
        /// </summary>
        Invoice = NewRef,
        /// <summary>
        /// CreditDebitNote : a debit or credit note's own allocation (NewRef), the type the SAP payment provider reads for the note
        /// </summary>
        CreditDebitNote = NewRef,
    }
}
