/*
 * Contact kinds with explicit values from 1, so default 0 names none.
 */
namespace Galmelio.CRM.Contacts.Enums
{
    public enum ContactType
    {
        Tenant = 1,
        Organization = 2,
        Person = 3
    }
}
