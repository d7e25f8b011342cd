/*
 * Wallet kinds, each with a fixed integer value starting at one.
 */
namespace Galmelio.Transact.Wallets.Enums
{
    public enum WalletType
    {
        CreditNote=1,
        Advance=2,
        Points=3,
        Items=4,
        Wallet=5,
        Hidden=6,
        DebitNote=7,
        Expense=8,
        RedeemedWallet=9,
        Coupon=10
    }
}
