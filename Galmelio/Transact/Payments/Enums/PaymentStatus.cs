/*
 * Payment states run from Draft 1 to Void 7. The later names alias these values, and
 * ReceiptAdvancePartiallyAdjusted is 8.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentStatus
    {
        Draft = 1,
        Collected,
        Deposited,
        Confirmed,
        Rejected,
        Hold,
        Void,
        Created = Draft,
        Realized = Confirmed,
        Cleared = Confirmed,
        Cancelled = Void,
        Paid = Confirmed,
        ReceiptAdvancePartiallyAdjusted = 8
    }
}
