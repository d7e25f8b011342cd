namespace Galmelio.Transact.Orders.Core.Types
{
    /// <summary>Approval reference statuses of an order.</summary>
    public enum ApprovalStatuses
    {
        Pending = 2,
        Approved = 3
    }
}
