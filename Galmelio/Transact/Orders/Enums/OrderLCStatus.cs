namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Life-cycle status of an order line: a line replaced by a later version is no longer valid. Replaced is the
    /// status deleteorderitem writes (3), which OrderManager's readers leave out by the line's IsDeleted.</summary>
    public enum OrderLCStatus
    {
        VALID = 0,
        Replaced = 3
    }
}
