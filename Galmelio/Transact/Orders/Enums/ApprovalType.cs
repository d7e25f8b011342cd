/*
 * Four members numbered one to four, so zero matches none.
 */
namespace Galmelio.Transact.Orders.Enums
{
    public enum ApprovalType
    {
        CreditLimit = 1,
        Leverage = 2,
        OrderApproval = 3,
        InternalApproval = 4 // OrderManager
    }
}
