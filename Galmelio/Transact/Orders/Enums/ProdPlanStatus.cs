namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Load state of a production plan's items (GetPurchasePlanItemsAsync's LoadTypeId).</summary>
    public enum ProdPlanStatus
    {
        Pending = 1,
        Loaded = 2
    }
}
