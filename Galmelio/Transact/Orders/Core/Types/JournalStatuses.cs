namespace Galmelio.Transact.Orders.Core.Types
{
    /// <summary>Statuses of invoice (journal) lines that count towards an order's invoiced quantity.</summary>
    public enum JournalStatuses
    {
        Open = 1,
        Closed = 2
    }
}
