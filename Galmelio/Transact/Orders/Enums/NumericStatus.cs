namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>A flag kept as a number.</summary>
    public enum NumericStatus
    {
        InActive = 0,
        Active = 1
    }
}
