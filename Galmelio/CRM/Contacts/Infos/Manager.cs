/*
 * Maps a manager assignment row from galmeliocrm_managers. GetQuery joins it to the assigned
 * employee's contact, the contact address it covers, that address's contact and the line of
 * business. Each row ties one employee to one contact address and line of business. The inner
 * joins drop managers whose address or that address's contact is missing. GetDefaultSort orders
 * rows by ManagerId.
 */
using System;
using System.Data.Common;


using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform;

using Unibase.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    ///   Represents a entity - Manager.
    /// </summary>
    public class Manager : BaseInfo, IInfo
    {
        public long LobId { get; set; }
        public long ContactAddressId { get; set; }
        public long ManagerId { get; set; }
        /// <summary>
        /// Filled from managername, which is the employee contact's name, or its alias when the
        /// name is null, and null when no employee contact matches.
        /// </summary>
        public string ManagerName { get; set; }
        /// <summary>
        /// This is the name of the contact that owns the address, reached through
        /// galmeliocrm_contactaddress, not the manager's own name.
        /// </summary>
        public string ContactName { get; set; }
        public string AddressName { get; set; }
        public long EmployeeId { get; set; }
        public long OrganizationAddressId { get; set; }
        
        public long ContactId { get; set; }

        public long OldEmployeeId { get; set; }

        public DateTime InvoiceDate { get; set; }
        public long DefaultContactPointId { get; set; }

        public long DefaultBranchId { get; set; }

        public string __TableName 
        {
            get
            {
                return "vw_GalmelioCrm_ManagerInfo";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("ManagerId"));
            return sorts;
        }

        /// <summary>
        /// Example: a manager row with employeeid 7 and contactaddressid 30, where address 30
        /// belongs to contact 12, returns contact 12's name as contactname and contact 7's name as
        /// managername. If address 30 has no row, the manager row is not returned at all.
        /// </summary>
        public override Select GetQuery()
        {
            string[] columns = {
				"galmeliocrm_managers.managerid","galmeliocrm_managers.lobid","galmeliocrm_managers.contactaddressid","galmeliocrm_managers.defaultcontactpointid","galmeliocrm_managers.employeeid","galmeliocrm_managers.createdby","galmeliocrm_managers.tenantid","galmeliocrm_managers.versionguid","galmeliocrm_managers.statusid","galmeliocrm_managers.createddate","galmeliocrm_managers.lastupdateddate","galmeliocrm_managers.lastupdatedby","galmeliocrm_managers.latid","galmeliocrm_managers.lngid","galmeliocrm_managers.ownerid","galmeliocrm_managers.remoteid","galmeliocrm_managers.sourceid","galmeliocrm_managers.ipaddress","galmeliocrm_managers.deviceid","galmeliocrm_managers.installedappid",
				"COALESCE(employee.contactname, employee.aliasname) AS managername","galmeliocrm_contactaddress.AddressName","galmeliocrm_contacts.contactid","galmeliocrm_contacts.contactname","galmeliocmn_lobs.LobName","employee.defaultbranchid"			};
			
			Select query = new Select("galmeliocrm_managers")
			.Columns(columns)
			.LeftOuterJoin("galmeliocrm_contacts  employee", Exp.EqColumns("galmeliocrm_managers.employeeid", "employee.contactid"))
			.InnerJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliocrm_managers.contactaddressid"))
			.InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_contactaddress.contactid"))
			.LeftOuterJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliocmn_lobs.lobid", "galmeliocrm_managers.lobid"));
			return query;
			
        }


        /// <summary>
        ///   Represents the schema properties of the Manager entity.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// OrganizationAddressId and OldEmployeeId have properties but are not selected by
            /// GetQuery.
            /// </summary>
            ContactName,
            LobId,
            ContactAddressId,
            ManagerName,
            ManagerId,
            EmployeeId,
            ContactId,
            OrganizationAddressId,
            OldEmployeeId,			
        }
		

    }
}
