namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Standard reference statuses of a stage (the refstatusid of a stage status).</summary>
    public enum ObjectStandardStatus
    {
        Active = 1,
        Completed = 2,
        Rejected = 3
    }
}
