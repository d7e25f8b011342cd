namespace Galmelio.CRM.Common.Enums
{
    /// <summary>
    /// The kind of an organization (organizationtypeid).
    /// </summary>
    public enum OrganizationTypeName
    {
        Customer = 1
    }
}
