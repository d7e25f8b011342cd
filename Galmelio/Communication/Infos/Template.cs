/*
 * Read model for a template joined with its provider and series. GetQuery builds the select from
 * the base tables: template columns, the provider's group name, provider name, system name and
 * AppProviderId, and the series name, plus a computed applytype label and the template id repeated
 * as pk_id. __TableName returns a view name, while GetQuery reads those tables directly. The
 * default sort puts the newest CreatedDate first.
 */
using System.Collections.Generic;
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
	//  Class: TemplateInfo
	//
	//------------------------------------------------------
	public class Template
		: Unibase.Platform.Data.BaseInfo
		, Unibase.Platform.Data.IInfo
	{
		/// <summary>
		/// Includes BranchId, TenantId and StatusId, which have no property in this class; GetQuery
		/// still selects tenantid and statusid, but no branch column.
		/// </summary>
		public enum Property
		{
			TemplateId
			,TemplateName
			,BranchId
			,TemplateProviderId
			,GroupName
			,TenantId
			,SystemName
			,ViewName
			,RefGuid
			,TemplateProviderName
			,AppProviderId
			,SeriesId
			,SeriesName
			,TemplateImageUrl
			,TemplateFileName
			,StatusId
		}
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------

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
		//  Property: TemplateProviderId
		//
		//------------------------------------
		public long TemplateProviderId {
			get;set;
		}

		//------------------------------------
		//
		//  Property: TemplateProviderName
		//
		//------------------------------------
		public string TemplateProviderName {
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
		//  Property: TemplateGroupId
		//
		//------------------------------------
		public long TemplateGroupId {
			// None of TemplateGroupId, ProviderClass, IsSystemDefined, RefGuid, AppKeyId,
			// ViewName, CopyItems, TemplateTypeString, DataListId or TemplateFileName has a column
			// in the select list that GetQuery builds.
			get;set;
		}
		public string AppProviderId { get; set; }
		public string ProviderClass { get; set; }
		//------------------------------------
		//
		//  Property: TemplateText
		//
		//------------------------------------
		public bool IsSystemDefined { get; set; }
		public string TemplateText {
			get;set;
		}
		//------------------------------------
		//
		//  Property: RefGuid
		//
		//------------------------------------
		public string RefGuid {
			get;set;
		}

		public int AppKeyId {get;set;}
		public string SystemName { get; set; }
		public string GroupName { get; set; }
		public string ViewName { get; set; }

		public string TemplateImageUrl{ get; set;}
		/// <summary>
		/// GetQuery also returns a text column named applytype: 1 gives 'Print', 2 gives 'PDF', and
		/// anything else, including 3, 0 or NULL, gives 'Print &amp; PDF'.
		/// </summary>
		public int TemplateApplyType {get;set;}
		/// <summary>
		/// No initializer, so this list is null until something assigns it.
		/// </summary>
		public List<CopyItem> CopyItems {get;set;}

		public string TemplateTypeString {get;set;}
		public long DataListId {get;set;}

		public string TemplateFileName {get;set;}
		public long SeriesId {get;set;}
		public string SeriesName {get;set;}

		// Column table name
		public string __TableName{ get{
			return "vw_GalmelioCommunications_TemplateInfo";
		} }

		/// <summary>
		/// CreatedDate matches the lower-case createddate column that GetQuery selects from the
		/// templates table.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList oSorts = new SortList();
			oSorts.Add(new Sort("CreatedDate", SortOrder.Desc));
			return oSorts;
		}

		/// <summary>
		/// The inner join on templateproviderid drops any template whose provider row is absent;
		/// the left outer join keeps templates whose seriesid, such as 0, matches no series,
		/// leaving seriesname NULL. The ::text casts are PostgreSQL syntax, so this query targets
		/// PostgreSQL.
		/// </summary>
		public override Select GetQuery()
		{
			var columns = new string[]{
				"galmeliocommunications_templates.templateid",
				"galmeliocommunications_templates.templatename",
				"galmeliocommunications_templates.tenantid",
				"galmeliocommunications_templates.templatetext",
				"galmeliocommunications_templates.templateimageurl",
				"galmeliocommunications_templates.templateapplytype",
				"galmeliocommunications_templates.templateproviderid",
				"galmeliocommunications_templates.createddate",
				"galmeliocommunications_templates.createdby",
				"galmeliocommunications_templates.lastupdateddate",
				"galmeliocommunications_templates.lastupdatedby",
				"galmeliocommunications_templates.statusid",
				"galmeliocommunications_templates.ownerid",
				"galmeliocommunications_templates.remoteid",
				"galmeliocommunications_templateproviders.groupname",
				"galmeliocommunications_templateproviders.templateprovidername",
				"galmeliocommunications_templateproviders.systemname",
				"CASE WHEN galmeliocommunications_templates.templateapplytype = 1 THEN 'Print'::text WHEN galmeliocommunications_templates.templateapplytype = 2 THEN 'PDF'::text ELSE 'Print & PDF'::text END AS applytype",
				"galmeliocommunications_templates.versionguid",
				"galmeliocommunications_templates.templateid AS pk_id",
				"galmeliocommunications_templateproviders.appproviderid",
				"galmeliocommunications_templates.seriesid",
				"unibase_series.seriesname",
			};
			return new Select("galmeliocommunications_templates")
					.Columns(columns)
					.InnerJoin("galmeliocommunications_templateproviders", Exp.EqColumns("galmeliocommunications_templates.templateproviderid", "galmeliocommunications_templateproviders.templateproviderid"))
					.LeftOuterJoin("unibase_series", Exp.EqColumns("galmeliocommunications_templates.seriesid", "unibase_series.seriesid"));
		}
	}

}
