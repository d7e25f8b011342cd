/*
 * Carries a customer qualification matrix entry as a BaseRequest: its own id, the customer type
 * and subtype ids, a lead id, a description and an installed app id.
 */
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Requests
{
    public class CustomerQualificationMatrix : BaseRequest
    {
        public long CustomerQualificationMatrixId { get; set; }
        public long CustomerSubTypeId { get; set; }
        public long CustomerTypeId { get; set; }
        public long LeadId { get; set; }
        public string Description { get; set; }
        public long InstalledappId { get; set; }
    }
}
