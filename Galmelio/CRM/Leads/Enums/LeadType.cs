namespace Galmelio.CRM.Leads.Enums;

/// <summary>
/// Enumeration for Lead Type.
/// </summary>
public enum LeadType
{
    /// <summary>
    /// The numbers are fixed on purpose, so existing leads keep their type if members are added or
    /// moved.
    /// </summary>
    Organization = 1, Individual = 2,
    Account = 3,
    B2B = Organization, B2C = Individual, B2BandB2C = Account
}
