namespace Galmelio.Transact.Orders.Enums
{
    public enum OrderStatus
    {
        /// <summary>
        /// Values start at 1; keep existing numbers when adding statuses, since they may be stored.
        /// </summary>
        Draft = 1,
        Approval = 2,
        Active = 3,
        Rejected = 4,
        Partial = 5,
        Completed = 6,
        Void = 7,
        ReturnRequest = 8,
        FreeOfCostIssued = 9,
        Created = Draft, // an order just created (009's OrderStageChangeActionProvider, as OrderStage)
        Approved = Active, // alias: the subscription files name an approved order so
        Invoiced = 10, // an order its invoice was raised for (the subscription files)
        Todo = 11, // a work order not yet started (009's WorkOrderStageChangeActionProvider)
        Progress = 12, // a work order in production (009's WorkOrderStageChangeActionProvider)
        Ready = 13, // a work order produced, ready to complete (009's WorkOrderStageChangeActionProvider)
        Cancelled = 14, // a cancelled work order (009's WorkOrderStageChangeActionProvider)
        Confirmed = Active, // 009's OrderManager
        Closed = Completed, // 009's OrderManager
        Pending = Approval, // 009's OrderManager
        Feedback = 15, // 009's OrderManager
        Delivered = 16 // 009's OrderManager
    }
}
