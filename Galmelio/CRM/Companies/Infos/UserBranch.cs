/*
 * Lists the branches each user is assigned to, taking each branch's display name from the contact
 * address linked to that branch. GetQuery joins the user-branch rows to contacts, branches and
 * contact addresses. GetDefaultSort orders the result by the aliased branchname column.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM;
using System;
using Unibase.Data.Sorting;

 
namespace Galmelio.CRM.Companies.Infos 
{
	public class UserBranch: BaseInfo, IInfo
	{
		[Serializable]
		public enum Property
		{
			UserBranchId,
			ContactId,
			BranchId,
			BranchName,
			LastUpdatedDate,
			UserId,
			ShortCode,
		}
		
		#region Members
		public long UserBranchId {get; set;}
		public long UserId {get; set;}
		public long BranchId {get; set;}
		public string BranchName {get; set;}
		public string CompanyName {get; set;}
		public long CompanyId {get; set;}
		public string ShortCode {get; set;}
		public string BranchAliasName {get; set;}		
		#endregion
		
		#region IInfo Members
		public string __TableName {
			get {
				return "vw_galmeliocrm_userbranches";
			}
		}

		
		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort(UserBranch.Property.BranchName.ToString(), SortOrder.Ascending));
			return sort;
		}
		
		public override Select GetQuery()
		{			
			// The address alias name is selected as branchname so that it fills the BranchName
			// property, which the default sort uses. CompanyName, CompanyId and BranchAliasName
			// get no column from this list.
			string[] columns = {
						"galmeliocrm_userbranches.userid",
			          "galmeliocrm_userbranches.branchid",
			          "galmeliocrm_userbranches.userbranchid",
			          "galmeliocrm_contacts.contactname",
			          "galmeliocrm_branches.shortcode",
			          "galmeliocrm_userbranches.versionguid",
			          "galmeliocrm_userbranches.statusid",
			          "galmeliocrm_userbranches.createddate",
			          "galmeliocrm_userbranches.createdby",
			          "galmeliocrm_userbranches.lastupdateddate",
			          "galmeliocrm_userbranches.lastupdatedby",
			          "galmeliocrm_userbranches.latid",
			          "galmeliocrm_userbranches.lngid",
			          "galmeliocrm_userbranches.sourceid",
			          "galmeliocrm_userbranches.ownerid",
			          "galmeliocrm_userbranches.remoteid",
			          "galmeliocrm_contactaddress.aliasname AS branchname",
			          "galmeliocrm_contactaddress.addressname"
			         };

			// Only the contacts join is outer, so a user-branch row is kept even when it has no
			// matching contact. A row is dropped when no branch matches it, or when no contact
			// address has an id equal to the branch id, because the last join compares
			// galmeliocrm_branches.branchid with contactaddressid.
			Select query = new Select("galmeliocrm_userbranches")
				.Columns(columns)
				.LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_userbranches.userid"))
				.InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliocrm_userbranches.branchid", "galmeliocrm_branches.branchid"))
				.InnerJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_branches.branchid", "galmeliocrm_contactaddress.contactaddressid"));

			return query;			
		}
		#endregion
	}
}
