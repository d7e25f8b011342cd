namespace CRM.publish.Enums.Leads
{
    /// <summary>
    /// Values start at 1, so an unset LeadStatus is 0, matching no member.
    /// </summary>
    public enum LeadStatus
    {
        Lead = 1,
        Qualify = 2,
        Confirmed = 3,
        Rejected = 4,
        Relieved = 5,
    }
}
