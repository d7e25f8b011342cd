/*
 * Classifies a PaymentDiscountSetting as either a discount or a penalty.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentDiscountType
    {
        /// <summary>
        /// Numbering starts at 1, so an unset value of 0 matches neither member.
        /// </summary>
        Discount = 1,
        Penalty = 2
    }
}
