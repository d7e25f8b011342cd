/*
 * Request object for a manager record, with the manager, Lob, organization address and employee
 * ids, an invoice date range, a version guid and an OldEmployeeId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Requests
{
    public class Manager : BaseRequest
    {
        public long ManagerId { get; set; }
		
		public long LobId { get; set; }
		
		public long OrganizationAddressId { get; set; }
		
		public long EmployeeId { get; set; }
		
		public string ManagerName { get; set; }

        public Guid VersionGuid { get; set; }
		public DateTime InvoiceDate { get; set; }
		public DateTime InvoiceToDate { get; set; }
		public long OldEmployeeId { get; set; }
	}
}
