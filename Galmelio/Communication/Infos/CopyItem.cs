/*
 * Read model for one copy item: the copy-item columns plus the name, text and provider id of its
 * template, with the copy-item table as its __TableName and the highest CopyItemId listed first by
 * default.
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
	//  Class: CopyItemInfo
	//
	//------------------------------------------------------
	public class CopyItem
		: Unibase.Platform.Data.BaseInfo
		, Unibase.Platform.Data.IInfo
	{
		public enum Property
		{
			CopyItemId
			,TemplateId
			,CopyItemName
			,ItemIndex
		}
		//------------------------------------------------------
		//
		//  Properties
		//
		//------------------------------------------------------

		//------------------------------------
		//
		//  Property: CopyItemId
		//
		//------------------------------------
		public long CopyItemId {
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
		//  Property: CopyItemName
		//
		//------------------------------------
		public string CopyItemName {
			get;set;
		}
		//------------------------------------
		//
		//  Property: ItemIndex
		//
		//------------------------------------
		public int ItemIndex {
			get;set;
		}
		/// <summary>
		/// These three are not columns of GalmelioCommunications_CopyItems as mapped by
		/// CopyItemEntity; they share their names with Template fields.
		/// </summary>
		public string TemplateName {get;set;}
		public string TemplateText {get;set;}
		public long TemplateProviderId {get;set;}

		// Column table name
		public string __TableName{ get{
			return "GalmelioCommunications_CopyItems";
		} }

		/// <summary>
		/// Orders by CopyItemId descending, not by ItemIndex; because the key is an identity, the
		/// most recently inserted item usually comes first.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList oSorts = new SortList();
			oSorts.Add(new Sort("CopyItemId", SortOrder.Desc));
			return oSorts;
		}

	}
}
