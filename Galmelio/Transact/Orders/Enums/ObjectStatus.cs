namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Row status (statusid): a deleted row keeps its row with this status.</summary>
    public enum ObjectStatus
    {
        Active = 1,
        Deleted = 2
    }
}
