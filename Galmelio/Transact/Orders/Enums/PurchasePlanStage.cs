namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Reference statuses a purchase plan (an estimate) moves through while its calculations run; the values are the stage reference statuses ChangePurchasePlanStageAsync looks up.</summary>
    public enum PurchasePlanStage
    {
        Calculating = 4,
        Calculated = 3
    }
}
