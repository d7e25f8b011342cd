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
        Approved = Active, // alias: the subscription files name an approved order so
        Invoiced = 10, // an order its invoice was raised for (the subscription files)
        Confirmed = Active, // 009's OrderManager
        Closed = Completed, // 009's OrderManager
        Pending = Approval, // 009's OrderManager
        Feedback = 11, // 009's OrderManager
        Delivered = 12 // 009's OrderManager
    }
}
