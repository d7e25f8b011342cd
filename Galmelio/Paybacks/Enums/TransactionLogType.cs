/*
 * Numbers transaction log kinds from 1: Submission is 1, and Paytm and Bank take 2 and 3
 * implicitly.
 */
namespace Galmelio.Paybacks.Enums
{
    public enum TransactionLogType
    {
        Submission = 1,
        Paytm,
        Bank,
    }
}
