/*
 * Lists transfer accounts with their branch, organization, the branch's address alias name, the
 * organization's contact name and its org contact id, gathered by GetQuery through four inner
 * joins. The default sort is by TransferAccountId descending.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.Dynamic;
using Crm = Galmelio.CRM;

namespace Galmelio.Transact.Inventory.Infos
{
	public class TransaferAccounts :BaseInfo , IInfo
	{
		public enum Property
		{
			TransferAccountId,
			BranchId,
			OrganizationId,
			AliasName,
			ContactName
		}
		public long TransferAccountId { get; set; }
		public long BranchId { get; set; }
		public long OrganizationId { get; set; }
		public long OrgContactId { get; set; }
		public string AliasName { get; set; }
		public string ContactName { get; set; }
        public string __TableName
		{
			get
			{
				return "galmeliotransact_transferaccounts";
			}
		}
		public SortList GetDefaultSort()
		{
			var sort = new SortList();

			sort.Add(new Sort(nameof(Property.TransferAccountId), SortOrder.DESC));
			return sort;
		}

		//*************************************GetSelectQuery*************************************//

		public override Select GetQuery()
		{
			// Every join is inner, so an account appears only when all four matches exist; the
			// address is matched on contactaddressid equal to the branch id, and an organization
			// with several orgcontacts rows gives one row per contact.
			Select select = new Select("galmeliotransact_transferaccounts ta")
				.Columns(
				"ta.transferaccountid", "ta.branchid", "ta.organizationid", "ca.aliasname","contacts.contactname",
				"org.orgcontactid")
			    .InnerJoin("galmeliocrm_branches br", Exp.EqColumns("br.branchid","ta.branchid"))
			    .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid","br.branchid"))
			    .InnerJoin("galmeliocrm_contacts contacts", Exp.EqColumns("contacts.contactid", "ta.organizationid"))
			  .InnerJoin("galmeliocrm_orgcontacts org", Exp.EqColumns("org.orgid", "ta.organizationid"));
			return select;
		}
	}
}
