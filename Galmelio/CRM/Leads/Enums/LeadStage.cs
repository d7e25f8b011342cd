#nullable disable
namespace Galmelio.CRM.Leads.Enums;

/// <summary>
/// The reference status (RefStatusId) of a lead's stage, by the numbers of LeadStatus: a lead
/// converted to a customer is Confirmed, one closed unwon is Rejected.
/// </summary>
public enum LeadStage
{
    ConvertedtoCustomer = 3,
    ClosedUnwon = 4
}
