/*
 * Describes one journal and builds the query that loads it. GetQuery reads the tenant's roundoff
 * setting from the request identity and casts each amount column to that many decimal places. It
 * joins the journal table to its two ledgers, its series and its journal type. The column aliases
 * line up with the property names below, and GetDefaultSort supplies the order when a caller gives
 * none.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;
using System.Collections.Generic;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Accounting.Infos
{
    /// <summary>
    /// A journal header with its two ledgers, series, type and amounts, rounded to the tenant's
    /// configured decimal places.
    /// </summary>
    public class Journal : BaseInfo, IInfo
    {
        /// <summary>
        /// No member has an explicit value, so each is numbered by its position from 0: RemoteId is
        /// 0, JournalId is 1 and CurrencyId is 27. Inserting, removing or reordering a member
        /// shifts the number of every member after it.
        /// </summary>
        public enum Property
        {
            RemoteId,
            JournalId,
            JournalDate,
            JournalTypeId,
            JournalTypeName,
            RefId,
            RefNo,
            JournalNo,
            SeriesId,
            SeriesName,
            TotalAmount,
            FirstLedgerId,
            PaymentModeId,
            ReconcileNo,
            FirstLedgerName,
            SecondLedgerId,
            SecondLedgerName,
            JournalStatusId,
            StatusName,
            IsSystemGenerated,
            BranchId,
            LastUpdatedDate,
            ContactId,
            ApplyTypeId,
            /// <summary>
            /// These two members keep their lower-case spelling, and this class has no property of
            /// either name.
            /// </summary>
            journalallocid,
            alloctypeid,
            ConversionRate,
            CurrencyId
        }
        public long JournalId { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime JournalDate { get; set; }
        public int JournalTypeId { get; set; }
        /// <summary>
        /// Null when the journal's type id matches no journal type row, because the type is a left
        /// join.
        /// </summary>
        public string JournalTypeName { get; set; }
        public string Description { get; set; }
        public string RefId { get; set; }
        public string RefNo { get; set; }
        public string JournalNo { get; set; }
        public long SeriesId { get; set; }
        public long ContactId { get; set; }
        /// <summary>
        /// Null when the journal has no matching series, because the series is a left join.
        /// </summary>
        public string SeriesName { get; set; }
        public string PaymentAccount { get; set; }
        /// <summary>
        /// Filled from the cast totalamount column, so it has exactly roundoff decimal places, e.g.
        /// 2 when the setting is unset.
        /// </summary>
        public decimal TotalAmount { get; set; }
        /// <summary>
        /// Must match an existing ledger row for the journal to be returned at all; its name comes
        /// from the unaliased ledger join.
        /// </summary>
        public long FirstLedgerId { get; set; }
        public string FirstLedgerName { get; set; }
        public string FirstLedgerAliasName { get; set; }
        /// <summary>
        /// Must also match an existing ledger row; its name comes from the second copy of the
        /// ledger table, aliased galmeliotransact_ledgers_1.
        /// </summary>
        public long SecondLedgerId { get; set; }
        public string SecondLedgerName { get; set; }
        public string SecondLedgerAliasName { get; set; }
        public bool IsRecuring { get; set; }
        public long BranchId { get; set; }
        public string PortalGroupName { get; set; }
        public bool IsSystemGenerated { get; set; }
        public int JournalStatusId { get; set; }
        public string ReconcileNo { get; set; }
        public DateTime ReconcileDate { get; set; }
        public long BankId { get; set; }
        public string BankName { get; set; }
        public string BankBranch { get; set; }
        public DateTime Createdate { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public int PaymentModeId { get; set; }
        public string PaymentModeName { get; set; }
        /// <summary>
        /// Read as stored from the journal's own decimalpoints column; it plays no part in the
        /// amount casts, which use the roundoff setting.
        /// </summary>
        public int DecimalPoints { get; set; }
        public int? ApplyTypeId { get; set; }
        public List<JournalEntry> JournalEntries { get; set; }
        public string Notes { get; set; }
        public string SystemName { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// A null conversionrate comes back as 0 through coalesce, so this non-nullable decimal
        /// always receives a value.
        /// </summary>
        public decimal ConversionRate { get; set; }
        /// <summary>
        /// A null currencyid likewise comes back as 0 rather than null.
        /// </summary>
        public long CurrencyId { get; set; }
        public string __TableName
        {
            get
            {
                // GetQuery builds its select from the galmeliotransact_journals table with its own
                // joins, not from the view named here.
                return "vw_GalmelioTransact_JournalInfo";
            }
        }

        /// <summary>
        /// The default order is by journal id ascending.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // When ids grow with each insert, lower ids come first, so the oldest journals lead
            // the list.
            sortList.Add(new Sort("JournalId", SortOrder.Asc));
            return sortList;
        }
        /// <summary>
        /// Unlike a parameterless GetQuery, this one needs the request: srequest and its Identity
        /// are read before any column is built. The journal id is also returned a second time as
        /// pk_id.
        /// </summary>
        public override Select GetQuery(SelectRequest srequest)
        {
            // The roundoff setting gives the number of decimal places used for amount columns;
            // zero or an unset value falls back to 2.
            int roundoff = srequest.Identity.GetSetting<int>("roundoff");

            // Only exactly zero is replaced. Any other setting, e.g. 4, is used unchanged and
            // gives numeric(18,4).
            roundoff = roundoff == 0 ? 2 : roundoff;

            // Each amount column is cast to numeric(18, roundoff). For example, with a roundoff of
            // 3, 12.34567 is returned as 12.346.
            string[] columns = new string[] {
                "galmeliotransact_journals.journalid",
		        "galmeliotransact_journals.journalno",
		        "galmeliotransact_journals.journaldate",
		        "galmeliotransact_journals.journaltypeid",
		        "galmeliotransact_journaltypes.journaltypename",
                "galmeliotransact_journals.totalamount::numeric(18,"+roundoff.ToString()+") AS totalamount",
		        "galmeliotransact_journals.firstledgerid",
		        "galmeliotransact_journals.secondledgerid",
		        "galmeliotransact_journals.refid",
		        "galmeliotransact_journals.refno",
		        "galmeliotransact_journals.integerpart",
		        "galmeliotransact_journals.seriesid",
		        "galmeliotransact_journals.branchid",
		        "galmeliotransact_journals.refdate",
                "galmeliotransact_journals.issystemgenerated",
		        "galmeliotransact_journals.journalstatusid",
		        "galmeliotransact_journals.reconcileno",
		        "galmeliotransact_journals.reconciledate",
		        "galmeliotransact_journals.bankrefno",
		        "galmeliotransact_journals.bankrefdate",
		        "galmeliotransact_journals.bankbranch",
		        "galmeliotransact_journals.paymentmodeid",
		        "galmeliotransact_journals.bankid",
		        "galmeliotransact_journals.taxclassificationid",
		        "galmeliotransact_journals.contactid",
		        "galmeliotransact_journals.decimalpoints",
		        "galmeliotransact_journals.notes",
		        "galmeliotransact_journals.statusid",
		        "galmeliotransact_journals.versionguid",
		        "galmeliotransact_journals.createddate",
		        "galmeliotransact_journals.createdby",
		        "galmeliotransact_journals.lastupdateddate",
		        "galmeliotransact_journals.lastupdatedby",
		        "galmeliotransact_journals.latid",
		        "galmeliotransact_journals.lngid",
		        "galmeliotransact_journals.sourceid",
		        "galmeliotransact_journals.ownerid",
		        "galmeliotransact_journals.remoteid",
                "galmeliotransact_journals.adjustedamount::numeric(18,"+roundoff.ToString()+") AS adjustedamount",
                "galmeliotransact_journals.clearanceamount::numeric(18,"+roundoff.ToString()+") AS clearanceamount",
                "galmeliotransact_journals.discountamount::numeric(18,"+roundoff.ToString()+") AS discountamount",
            "galmeliotransact_journals.tenantid",
			"galmeliotransact_journals.journalid AS pk_id",
			"galmeliotransact_ledgers.ledgername AS firstledgername",
			"galmeliotransact_ledgers_1.ledgername AS secondledgername",
			"unibase_series.seriesname",
            "coalesce(galmeliotransact_journals.conversionrate,0) as conversionrate",
            "coalesce(galmeliotransact_journals.currencyid,0) as currencyid"
	};

            // The first and second ledgers are inner joined, so a journal with either ledger
            // missing is excluded; series and type are optional left joins.
            return new Select("galmeliotransact_journals")
            .Columns(columns)
            .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journals.firstledgerid", "galmeliotransact_ledgers.ledgerid"))
            .InnerJoin("galmeliotransact_ledgers galmeliotransact_ledgers_1", Exp.EqColumns("galmeliotransact_journals.secondledgerid", "galmeliotransact_ledgers_1.ledgerid"))
            .LeftOuterJoin("unibase_series", Exp.EqColumns("galmeliotransact_journals.seriesid", "unibase_series.seriesid"))
            .LeftOuterJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_journals.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"));
        }

    }
}
