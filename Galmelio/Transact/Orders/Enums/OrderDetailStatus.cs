namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Status of an order line row (its statusid column).</summary>
    public enum OrderDetailStatus
    {
        Active = 1,
        Cancelled = 2
    }
}
