namespace Galmelio.CRM.Contacts
{
    /// <summary>A contact of an organization (galmeliocrm_orgcontacts) with the organization's data.</summary>
    public class ContactRecord
    {
        public long OrgContactId { get; set; }
        public long OrgId { get; set; }
        public Galmelio.CRM.Accounts.Account OrgData { get; set; }
    }
}
