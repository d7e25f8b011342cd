namespace Galmelio.CRM.Contacts
{
    /// <summary>Which contacts a search takes: those of the organization.</summary>
    public class ContactsFilter
    {
        public long OrgId { get; set; }
    }
}
