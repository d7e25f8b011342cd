/*
 * Maps one row of the payment terms table with a default sort by name. Alongside the term's own
 * fields it carries item-level values such as late fee, due rate, grace days and
 * PaymentTermItemId, so one object can hold a term together with the values of a single item. This
 * class defines no query of its own. GetDefaultSort is ascending, unlike the ledger and fiscal
 * year sorts.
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
    public class PaymentTerm: BaseInfo, IInfo
    { 
		
		public string Terms { get; set; }
		
		public long PaymentTermId { get; set; }
		
		public string PaymentTermName { get; set; }
		
		public string Description { get; set; }
		
		/// <summary>
		/// Nullable, unlike the other integer fields, so a term with no due days set reads as null
		/// rather than 0.
		/// </summary>
		public int? DueDays { get; set; }
		
		public string Code { get; set; }
		
		public long SeriesId { get; set; }
		
		public string SeriesName { get; set; }
		
		public bool PartialPaymentTerm { get; set; }
		
		public bool ApplyOnAmount { get; set; }
		
		public int PaymentTermTypeId { get; set; }
		
		public long PaymentTermItemId { get; set; }
		
		public decimal LateFee { get; set; }
		
		public int LateTenure { get; set; }
		
		public int DueRate { get; set; }
		
		public int DueTypeId { get; set; }
		
		public int LateTenureType { get; set; }
		
		public int GraceDays { get; set; }
		
		public string Paymenttermtype { get; set; }
		
		public bool IsDefault { get; set; }
		/// <summary>
		/// Includes TenantId, VersionGuid, StatusId, LastUpdatedDate and Lock, which this class
		/// does not declare.
		/// </summary>
		public enum Property: int
		{
			PaymentTermId = 0,
			PaymentTermName = 1,
			Description = 2,
			TenantId = 3,
			PaymentTermTypeId = 4,
			VersionGuid = 5,
			PartialPaymentTerm = 6,
			ApplyOnAmount = 7,
			StatusId = 8,
			LastUpdatedDate = 9,
			Terms = 10,
			IsDefault = 11,
			Lock = 12,
		}

		public string __TableName
		{
			get 
			{
				return "galmeliotransact_paymentterms";
			}
		}
		
		/// <summary>
		/// Ascending on PaymentTermName, so names are listed in A to Z order.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			sl.Add(new Sort("PaymentTermName", SortOrder.Ascending));
			return sl;
		}
	}
}
