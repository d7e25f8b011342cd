/*
 * Says how a due is set: as a percent, as a fixed amount, or as whatever remains.
 */
namespace Galmelio.Transact.Invoices.Enums
{
    public enum DueType
    {
        Percent = 1,
        FixedAmount = 2,
        Remaining = 3
    }
}
