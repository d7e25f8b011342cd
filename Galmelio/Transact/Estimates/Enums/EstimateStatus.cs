namespace Galmelio.Transact.Estimates.Enums
{
    /// <summary>
    /// Enum values start at 1, so a default (zero) EstimateStatus matches no named status.
    /// </summary>
    public enum EstimateStatus
    {
        Draft = 1,
        Approval = 2,
        Active = 3,
        Rejected = 4,
        Partial = 5,
        Completed = 6,
        /// <summary>
        /// Void has no explicit value, so it takes 7, one more than Completed = 6; inserting a
        /// member before it would shift that number.
        /// </summary>
        Void,
        Validate = 21, // an estimate waiting for its leverage validation (EstimateManager's confirm); above every stage kind (StageStatuses 1-20)
        Verified = 22 // an estimate whose validation passed (EstimateManager's confirm)
    }
}
