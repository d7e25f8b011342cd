/*
 * Broad payment method groups, numbered explicitly from Credit 0 to POS 6.
 */
namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentModeMethod
    {
        Credit = 0,
        Cash = 1,
        Bank = 2,
        Wallet = 3,
        Cards = 4,
        Adjustment = 5,
        POS = 6
    }
}
