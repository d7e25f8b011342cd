namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Life-cycle status of an order line: a line replaced by a later version is no longer valid.</summary>
    public enum OrderLCStatus
    {
        VALID = 0,
        Replaced = 1
    }
}
