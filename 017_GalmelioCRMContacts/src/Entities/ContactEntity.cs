using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Contacts.Entities
{
    /// <summary>
    /// Has no members.
    /// </summary>
    class ContactEntity
    {
    }
}
