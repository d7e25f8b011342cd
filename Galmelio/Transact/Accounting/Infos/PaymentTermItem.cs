/*
 * Maps one payment term item and builds the select that reads items together with their status
 * name. __TableName returns a view name, but GetQuery starts from the status table and inner joins
 * the items table on statusid. As a result, only items whose status row exists are returned, one
 * row per item, and every selected column except statusname comes from the items table.
 * GetDefaultSort orders by Description ascending. The Property enum numbers eight entries, 0 to 7.
 */
using System.Data.Common;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Accounting.Enums;

namespace Galmelio.Transact.Accounting.Infos
{
    public class PaymentTermItem: BaseInfo, IInfo
    { 
		
		public long PaymentTermId { get; set; }
		
		public long PaymentTermItemId { get; set; }
		
		public string Description { get; set; }
		
		public int DueTypeId { get; set; }
		
		public int DueRate { get; set; }
		
		public decimal LateFee { get; set; }
		
		public int LateFeeTypeId { get; set; }
		
		public int LateTenure { get; set; }
		
		public int LateTenureTypeId { get; set; }
		
		public string DueTypeValue { get; set; }
		
		public int GraceDays { get; set; }
		
		public string Terms { get; set; }
		
		public bool EnableAging { get; set; }
		
		public bool PartialPaymentTerm { get; set; }
		
		public int PaymentTermTypeId { get; set; }
		
		public int DueType { get; set; }
		
		public int LateTenureType { get; set; }
		/// <summary>
		/// Includes TenantId and StatusId, which this class does not declare.
		/// </summary>
		public enum Property: int
		{
			PaymentTermId = 0,
			PaymentTermItemId = 1,
			Description = 2,
			TenantId = 3,
			StatusId = 4,
			LateTenure = 5,
			PaymentTermTypeId = 6,
			PartialPaymentTerm = 7,
		}

		public string __TableName
		{
			get 
			{
				return "vw_GalmelioTransact_PaymentTermIteminfo";
			}
		}
		
		/// <summary>
		/// Ascending on Description, so items are listed in A to Z order of their descriptions.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			sl.Add(new Sort("Description", SortOrder.Ascending));
			return sl;
		}

		public override Select GetQuery() 
		{
			// The list selects the item's terms, late fee and audit columns plus statusname. It
			// has no columns named after DueTypeValue, Terms, PartialPaymentTerm,
			// PaymentTermTypeId, DueType or LateTenureType, which this class declares.
			string[] cols = {"galmeliotransact_paymenttermitems.paymenttermitemid", "galmeliotransact_paymenttermitems.paymenttermid", "galmeliotransact_paymenttermitems.description", "galmeliotransact_paymenttermitems.duetypeid", "galmeliotransact_paymenttermitems.duerate", "galmeliotransact_paymenttermitems.latefee", "galmeliotransact_paymenttermitems.latetenure", "galmeliotransact_paymenttermitems.latetenuretypeid", "galmeliotransact_paymenttermitems.gracedays", "galmeliotransact_paymenttermitems.versionguid", "galmeliotransact_paymenttermitems.enableaging", "galmeliotransact_paymenttermitems.statusid", "galmeliotransact_paymenttermitems.createddate", "galmeliotransact_paymenttermitems.createdby", "galmeliotransact_paymenttermitems.lastupdateddate", "galmeliotransact_paymenttermitems.lastupdatedby", "galmeliotransact_paymenttermitems.latid", "galmeliotransact_paymenttermitems.lngid", "galmeliotransact_paymenttermitems.sourceid", "galmeliotransact_paymenttermitems.ownerid", "galmeliotransact_paymenttermitems.remoteid", "galmeliotransact_paymenttermitems.tenantid", "unibase_status.statusname", "galmeliotransact_paymenttermitems.latefeetypeid"};
			// Starting from the status table and inner joining items still yields one row per
			// item. If two items share statusid 1 and one status row has id 1, the result has two
			// rows, each carrying that row's statusname.
			return new Select("unibase_status").Columns(cols).
			InnerJoin("galmeliotransact_paymenttermitems",Exp.EqColumns("unibase_status.statusid","galmeliotransact_paymenttermitems.statusid"));

		}
	}

}
