namespace SPRL.Infos
{
    /// <summary>An organization (contact) with the customer number it has in SAP (galmeliocrm_organizations.sapcin).</summary>
    public class Organization
    {
        public long OrganizationId { get; set; }
        public string SapCIN { get; set; }
    }
}
