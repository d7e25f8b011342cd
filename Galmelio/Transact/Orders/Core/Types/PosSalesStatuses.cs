namespace Galmelio.Transact.Orders.Core.Types
{
    /// <summary>Reference statuses of a point-of-sale sale.</summary>
    public enum PosSalesStatuses
    {
        Active = 1,
        Returned = 2
    }
}
