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
        Created = Draft, // an order just created (OrderStageChangeActionProvider, as OrderStage)
        Approved = Active, // alias: the subscription files name an approved order so
        Invoiced = 10, // an order its invoice was raised for (the subscription files)
        Todo = 11, // a work order not yet started (WorkOrderStageChangeActionProvider)
        Progress = 12, // a work order in production (WorkOrderStageChangeActionProvider)
        Ready = 13, // a work order produced, ready to complete (WorkOrderStageChangeActionProvider)
        Cancelled = 14, // a cancelled work order (WorkOrderStageChangeActionProvider)
        Confirmed = Active, // OrderManager
        Closed = Completed, // OrderManager
        Pending = Approval, // OrderManager
        Feedback = 15, // OrderManager
        Delivered = 16 // OrderManager
    }
}
