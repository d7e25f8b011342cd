namespace Galmelio.CRM.Common.Enums
{
    /// <summary>
    /// The kind of a contact number (phonetypeid).
    /// </summary>
    public enum PhoneTypeName
    {
        Primary = 1,
        Mobile = 2
    }
}
