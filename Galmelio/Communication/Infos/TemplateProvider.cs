/*
 * Read model for one template provider, naming the same table as TemplateProviderEntity but in
 * lower case. Besides the provider's own fields it carries StatusId, UniqueId, SeriesName and
 * TemplateCount. It has no GetQuery override, and by default the highest TemplateProviderId comes
 * first.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Infos
{
	//------------------------------------------------------
	//
	//  Class: TemplateProviderInfo
	//
	//------------------------------------------------------
	public class TemplateProvider
		: Unibase.Platform.Data.BaseInfo
		, Unibase.Platform.Data.IInfo
	{
		/// <summary>
		/// Includes TenantId, which has no property in this class.
		/// </summary>
		public enum Property
		{
			SystemName
			,GroupName
			,TemplateProviderName
			,TenantId
			,TemplateProviderId
		}
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------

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
		//  Property: ProviderClass
		//
		//------------------------------------
		public string ProviderClass {
			get;set;
		}

		//------------------------------------
		//
		//  Property: Notes
		//
		//------------------------------------
		public string Notes {
			get;set;
		}

		//------------------------------------
		//
		//  Property: SystemName
		//
		//------------------------------------
		public string SystemName {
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
		//  Property: StatusId
		//
		//------------------------------------
		public int StatusId {
			get;set;
		}
		//------------------------------------
		//
		//  Property: GroupName
		//
		//------------------------------------
		public string GroupName {
			get;set;
		}
		/// <summary>
		/// UniqueId, SeriesName and TemplateCount have no matching column in
		/// TemplateProviderEntity.
		/// </summary>
		public string UniqueId {get;set;}
		public string ViewName {
			get;set;
		}
		public long SeriesId {
			get;set;
		}
		/// <summary>
		/// A string, as in TemplateProviderEntity, unlike the long ids around it.
		/// </summary>
		public string AppProviderId {
			get;set;
		}
		public string SeriesName {
			get;set;
		}
		public int TemplateCount {
			get;set;
		}

		// Column table name
		public string __TableName{ get{
			return "galmeliocommunications_templateproviders";
		} }

		/// <summary>
		/// Sorts by TemplateProviderId descending, so identity keys put recently added providers
		/// first in most cases.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList oSorts = new SortList();
			oSorts.Add(new Sort("TemplateProviderId", SortOrder.Desc));
			return oSorts;
		}

	}
}
