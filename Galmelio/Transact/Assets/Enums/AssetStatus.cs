namespace Galmelio.Transact.Assets.Enums{
    /// <summary>
    /// Values are explicit and start at 1, so default(AssetStatus), which is 0, matches no named
    /// status.
    /// </summary>
    public enum AssetStatus
    {
        Available =1,
        Assigned = 2,
        Maintenance = 3,
        Discard = 4,
        Transfer = 5
    }
        // <summary>
        // Represents a enumeration of AssetStatus.
        // </summary>
}
