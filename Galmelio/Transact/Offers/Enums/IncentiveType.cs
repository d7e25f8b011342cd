/*
 * Incentive kinds numbered from 1. The default value zero matches no member.
 */
namespace Galmelio.Transact.Offers.Enums
{
    public enum IncentiveType
    {
        CreditNote = 1,
        Coupon = 2,
        DebitNote = 3,
    }
}
