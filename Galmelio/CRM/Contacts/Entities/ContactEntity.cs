using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Contacts.Entities
{
    /// <summary>
    /// A contact row as the automation rules write its credit limit.
    /// </summary>
    class ContactEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public override string __TableName => "galmeliocrm_contacts";
        public override string __PkColumn => "contactid";
        public string CreditLimit { get; set; }
    }
}
