/*
 * Read model for a template setting: it carries the ids and names of its Lob, template, branch and
 * company, plus installed-app, template-rule and parent-status ids. Its __TableName is a view
 * under a GalmelioTransact prefix rather than the GalmelioCommunications prefix of the other
 * tables here. By default the newest CreatedDate comes first.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Galmelio.Communication.Entities;

namespace Galmelio.Communication.Infos
{
	//------------------------------------------------------
	//
	//  Class: TemplateSettingInfo
	//
	//------------------------------------------------------
	public class TemplateSetting
		: Unibase.Platform.Data.BaseInfo
		, Unibase.Platform.Data.IInfo
	{
		/// <summary>
		/// Lists TenantId and StatusId, which have no property in this class, and leaves out
		/// BranchName, CompanyId and CompanyName, which do.
		/// </summary>
		public enum Property
		{
			TemplateSettingId
			,LobId
			,LobName
			,TemplateId
			,TemplateName
			,BranchId
			,TenantId
			,InstalledAppId
			,TemplateRuleId
			,StatusId
			,ParentStatusId
		}
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------

		//------------------------------------
		//
		//  Property: TemplateSettingId
		//
		//------------------------------------
		public long TemplateSettingId {
			get;set;
		}
		//------------------------------------
		//
		//  Property: LobId
		//
		//------------------------------------
		public long LobId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: LobName
		//
		//------------------------------------
		public string LobName {
			get;set;
		}
		//------------------------------------
		//
		//  Property: TemplateId
		//
		//------------------------------------
		public long TemplateId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: TemplateName
		//
		//------------------------------------
		public string TemplateName {
			get;set;
		}
		//------------------------------------
		//
		//  Property: BranchId
		//
		//------------------------------------
		public long BranchId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: BranchName
		//
		//------------------------------------
		public string BranchName {
			get;set;
		}
		//------------------------------------
		//
		//  Property: CompanyId
		//
		//------------------------------------
		public long CompanyId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: CompanyName
		//
		//------------------------------------
		public string CompanyName {
			get;set;
		}
		//------------------------------------
		//
		//  Property: InstalledAppId
		//
		//------------------------------------
		public long InstalledAppId {
			get;set;
		}
		//------------------------------------
		//
		//  Property: TemplateRuleId
		//
		//------------------------------------
		public long TemplateRuleId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: ParentStatusId
		//
		//------------------------------------
		public long ParentStatusId {
			// Declared long, whereas StatusId in TemplateProvider is an int; this class declares
			// no StatusId property of its own.
			get;set;
		}

		// Column table name
		public string __TableName{ get{
			return "vw_GalmelioTransact_TemplateSettings";
		} }

		/// <summary>
		/// CreatedDate has no property in this class, so this sort depends on the view exposing a
		/// column of that name.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList oSorts = new SortList();
			oSorts.Add(new Sort("CreatedDate", SortOrder.Desc));
			return oSorts;
		}
	}
}
