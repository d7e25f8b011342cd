namespace Galmelio.CRM.Leads.Enums;

/// <summary>
/// Enumeration for Lead Status.
/// </summary>
public enum LeadStatus
{
    /// <summary>
    /// Status values are stored as the numbers given here, so reordering or renumbering them would
    /// change the meaning of saved leads. No member uses the value 8, so adding one there is a
    /// separate decision.
    /// </summary>
    Lead = 1, Qualify = 2, Confirmed = 3, Rejected = 4, Relieved = 5, Hold = 6,
    Prospect = 7, Customer = 8, Unverified = 9
}
