namespace Galmelio.Transact.Integrations.Enums
{
    /// <summary>
    /// Invoice is 0, so an unset VoucherType reads as Invoice.
    /// </summary>
    public enum VoucherType
    {
        Invoice = 0,
        Payment = 1,
        CreditNote = 2,
        Items = 3,
        Journal = 4,
        Inventory = 5,
        Receipt = 6,
        /// <summary>Every voucher type: a sync that does not narrow by type.</summary>
        All = 7
    }
}
