namespace Galmelio.Transact.Inventory.Enums
{
    /// <summary>
    /// Values start at 1, so zero is not a valid item status.
    /// </summary>
    public enum ItemStatus
    {
        /// <summary>
        /// Active Status
        /// </summary>
        Active = 1,

        /// <summary>
        /// Not-Purchasable Status
        /// </summary>
        NotPurchasable = 2,

        /// <summary>
        /// In-Active Status
        /// </summary>
        InActive = 3
    }
}
