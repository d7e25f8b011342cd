/*
 * Says whether a discount applies to the net or the gross amount, with values starting at 1.
 */
namespace Galmelio.Transact.Invoices.Enums
{
    public enum DiscountApplyType
    {
        Net = 1,
        Gross = 2

    }
}
