namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Processes whose first stage an order or estimate takes.</summary>
    public enum ProcessType
    {
        SalesOrder = 1,
        Estimate = 2
    }
}
