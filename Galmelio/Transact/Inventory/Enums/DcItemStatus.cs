namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Item-level delivery status; its numbers differ from DcStatus (Void is 4 here but 5 there),
    /// so the two must not be cast into each other.
    /// </summary>
    public enum DcItemStatus
    {
        Active = 1,
        Partial = 2,
        Delivered = 3,
        Void = 4,
        InProgress = Partial, // a line partly delivered (DcManager)
        Closed = Delivered // OrderManager
    }
}
