/*
 * Maps one row of the fiscal years table. GetQuery selects from that table with no column list or
 * joins. GetDefaultSort orders by FiscalYearName descending, which is a text comparison, not a
 * date comparison.
 */
using System;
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
    public class FiscalYear: BaseInfo, IInfo
    { 
		
		public long FiscalYearId { get; set; }
		
		public long SeriesId { get; set; }
		
		public long PartitionId { get; set; }
		
		public string FiscalYearName { get; set; }
		
		public DateTime FromDate { get; set; }
		
		public DateTime ToDate { get; set; }
		
		public DateTime ClosedDate { get; set; }
		/// <summary>
		/// Lists StatusId and TenantId, which this class does not declare, and has no entry for
		/// SeriesId.
		/// </summary>
		public enum Property: int
		{
			FiscalYearId = 0,
			FiscalYearName = 1,
			FromDate = 2,
			ToDate = 3,
			ClosedDate = 4,
			StatusId = 5,
			TenantId = 6,
            PartitionId = 7,
		}

		public string __TableName
		{
			get 
			{
				return "galmeliotransact_fiscalyears";
			}
		}
		
		/// <summary>
		/// Descending on the name string, so of two names that differ only in a later year, the
		/// later year comes first.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			sl.Add(new Sort("FiscalYearName", SortOrder.Descending));
			return sl;
		}
		
		public override Select GetQuery() 
		{
			return new Select("galmeliotransact_fiscalyears");
		}
	}

}
