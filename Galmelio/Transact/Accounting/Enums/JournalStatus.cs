namespace Galmelio.Transact.Accounting.Enums
{
    using System;

    /// <summary>
    /// Enumeration for JournalStatus
    /// </summary>
    public enum JournalStatus
    {
        /// <summary>
        /// Draft : 1 
        /// </summary>
        Draft = 1,

        /// <summary>
        /// Active : 2 
        /// </summary>
        Active = 2,

        /// <summary>
        /// Void : 3 
        /// </summary>
        Void = 3,

        /// <summary>
        /// Reconciled : 4 
        /// </summary>
        Reconciled = 4,
        Approved = Active,
        Available = Reconciled,
        Cleared = Reconciled,
        Posted = Active,
        InProgress = 5,
        Drafted = Draft,
        Confirmed = Active,
    }
}
