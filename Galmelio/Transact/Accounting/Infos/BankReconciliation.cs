/*
 * Maps one reconciliation record and builds the select that reads it with its stage and stage
 * status. GetQuery reads the reconciliation table and inner joins the stage table and then the
 * stage status table, so the status columns on each row come from the stage the record points to.
 * GetDefaultSort puts the highest bankreconcileid first. The Property enum gives each of the
 * fourteen properties a fixed number.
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
    [Serializable]
    public class BankReconciliation : BaseInfo, IInfo
    {
		
		public long BankReconcileId
		{
			get;
			set;
		}

		public long PortabilityId
		{
			get;
			set;
		}

		public long LedgerId
		{
			get;
			set;
		}

		public DateTime FromDate
		{
			get;
			set;
		}

		public DateTime ToDate
		{
			get;
			set;
		}

		public DateTime StatementFromDate
		{
			get;
			set;
		}

		public DateTime StatementToDate
		{
			get;
			set;
		}

		public string FilePathName
		{
			get;
			set;
		}

		public long InstalledAppId
		{
			get;
			set;
		}

		public long StageId { get; set; }

		public long FilePathId
		{
			get;
			set;
		}

		public string StageStatusName
		{
			get;
			set;
		}

		public long StageStatusId
		{
			get;
			set;
		}

		public int RefStatusId
		{
			get;
			set;
		}
		/// <summary>
		/// Numbers the fourteen properties 0 to 13 in an order that differs from their declaration
		/// order, so look up a property by its number, not by its position in the class.
		/// </summary>
		public enum Property : int
		{
			BankReconcileId = 0,
            LedgerId = 1,
            PortabilityId = 2,
            FromDate = 3,
            ToDate = 4,
            FilePathName = 5,
            InstalledAppId = 6,
            FilePathId = 7,
            StatementFromDate = 8,
            StatementToDate = 9,
            StageStatusName = 10,
            StageStatusId = 11,
            RefStatusId = 12,
            StageId = 13,
		}
		
		public string __TableName
		{
			get 
			{
				return "galmeliotransact_reconciliation";
			}
		}

		public override Select GetQuery()
		{
				
			// stg.stagename is selected although this class declares no property of that name,
			// while StageStatusId, StageStatusName and RefStatusId are filled from the joined
			// status row, not from the reconciliation table.
			string[] cols = { "galmeliotransact_reconciliation.bankreconcileid",
			"galmeliotransact_reconciliation.fromdate",
			"galmeliotransact_reconciliation.todate",
			"galmeliotransact_reconciliation.filepathname",
			"galmeliotransact_reconciliation.filepathid",
   			"galmeliotransact_reconciliation.LedgerId",
			"galmeliotransact_reconciliation.installedappid",
			"galmeliotransact_reconciliation.PortabilityId",
			"galmeliotransact_reconciliation.stageid",
			"galmeliotransact_reconciliation.statementfromdate",
			"galmeliotransact_reconciliation.statementtodate",
			"stg.stagename",
			"status.stagestatusid",
			"status.stagestatusname",
			"status.refstatusid",
			"galmeliotransact_reconciliation.versionguid"
		
		};

			// The second join's condition uses stg, so the stage join has to come first; a record
			// whose stage or stage status row is missing drops out of the result because both
			// joins are inner.
			Select sel = new Select("galmeliotransact_reconciliation")
			.Columns(cols)
				.InnerJoin("unibase_stages stg", Exp.EqColumns("galmeliotransact_reconciliation.stageid", "stg.stageid"))
				.InnerJoin("unibase_stagestatus status", Exp.EqColumns("status.stagestatusid", "stg.stagestatusid"));

			return sel;
		}
		
		/// <summary>
		/// Sorts by bankreconcileid descending, so a record with id 42 is listed before one with id
		/// 41.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sl =  new SortList();			
			sl.Add(new Sort("bankreconcileid", SortOrder.Descending));
			return sl;
		}
	}
}
