namespace Galmelio.Transact.Estimates.Enums
{
    /// <summary>Reference statuses of a purchase plan estimate's stage (OrderManager moves the plan
    /// to InProgress once its minimum order quantities are reset).</summary>
    public enum StageStatus
    {
        InProgress = 3
    }
}
