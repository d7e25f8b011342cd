namespace Galmelio.Transact.Orders.Core.Types
{
    /// <summary>Fulfilment status of an order computed from its lines: nothing delivered or invoiced (New), something left (Open) or all done (Closed).</summary>
    public enum OrderStatuses
    {
        New = 1,
        Open = 2,
        Closed = 3
    }
}
