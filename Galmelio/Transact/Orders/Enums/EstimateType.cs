namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Estimate types (EstimateTypeId) the purchase planning tells apart.</summary>
    public enum EstimateType
    {
        PurchasePlan = 14,
        ProductionPlan = 16
    }
}
