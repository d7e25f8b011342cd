namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Status of a DC line against an order line (DcItemStatusId).</summary>
    public enum DcOrderItemStatus
    {
        Active = 1,
        Rejected = 2
    }
}
