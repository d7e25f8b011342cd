namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Claim types are separate values from plain Inward and Outward, so direction checks must
    /// cover both pairs.
    /// </summary>
    public enum DcType
    {
        Inward = 1,
        Outward = 2,
        ClaimInward = 3,
        ClaimOutward = 4
    }
}
