/*
 * Names five wallet states, numbered 1 to 5, so zero matches none.
 */
namespace Galmelio.Transact.Wallets.Enums
{
    public enum WalletStatus 
    {
        Draft = 1,
        Active = 2,
        InActive = 3,
        Complete = 4,
        Void = 5
    }
}
