/*
 * Builds one flat journal voucher row per journal and stage row, resolving its series name, branch
 * alias, party contact, first ledger name and stage status through joins. The column aliases line
 * up with the property names. GetQuery supplies the select and GetDefaultSort orders by voucher
 * id. __TableName is empty, so instances are read through the query and not written to a table.
 * CostCenter is not selected and keeps its default.
 */
using System;
using System.Collections.Generic;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    /// <summary>
    /// Journal voucher view. LedgerEntries is not filled by this query and has to be loaded
    /// separately.
    /// </summary>
    public class Journal : BaseInfo, IInfo
    {
        /// <summary>
        /// VoucherId is the journal id; it is also the default sort key and one of the filter
        /// names.
        /// </summary>
        public long VoucherId { get; set; }
        public string VoucherNumber { get; set; }
        /// <summary>
        /// VoucherTypeName is the series name and is null when the journal's series row is missing,
        /// because that join is a left join.
        /// </summary>
        public string VoucherTypeName { get; set; }
        /// <summary>
        /// Narration is read from the journal's notes column.
        /// </summary>
        public string Narration { get; set; }

        /// <summary>
        /// PartyName is null when the journal has no matching contact, because the contact join is
        /// a left join.
        /// </summary>
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime VoucherDate { get; set; }
        public string VersionId { get; set; }
        public List<LedgerEntry> LedgerEntries { get; set; }
        public int JournalTypeId { get; set; }

        public string BranchName { get; set; }
        public string CostCenter { get; set; }
        /// <summary>
        /// StageStatusName is the status of the stage that is reached through the journal's voucher
        /// row.
        /// </summary>
        public string StageStatusName { get; set; }
        public enum Property
        {
            VoucherId,
            CostCenter,            
            VoucherTypeName,
            BranchName,
            LastUpdatedDate,
            JournalTypeId
        }

        /// <summary>
        /// The stage join is keyed on galmeliotransact_vouchers.stageid, which comes through a left
        /// join. A journal with no vouchers row therefore has a null stageid, fails the inner stage
        /// join and is dropped. The second ledger contributes no columns, so its join only filters.
        /// The stagestatus expression yields a true or false value only for series whose installed
        /// app is titled 'Vouchers', and null otherwise.
        /// </summary>
        public override Select GetQuery()
        {
            // The two ledger joins are inner joins. A journal therefore appears only when both its
            // first and second ledger exist. PartyLedgerName comes from the first ledger only. The
            // stage and stagestatus joins are also inner joins, so a journal with no matching
            // stage row is left out.
            var query = new Select("galmeliotransact_journals").Columns
            (
                "galmeliotransact_journals.journalid as voucherid",
                "galmeliotransact_journals.journalno as vouchernumber",
                "ellano_series.seriesname as vouchertypename",
                "galmeliotransact_journals.notes as narration",                                
                "galmeliocrm_contacts.contactname as partyname",
                "galmeliotransact_ledgers.ledgername as partyledgername",                
                 "galmeliotransact_journals.refno",
                "galmeliotransact_journals.refdate",
                "galmeliotransact_journals.journaldate as voucherdate",
                "galmeliotransact_journals.versionguid as versionid",                
                "galmeliotransact_journals.journaltypeid",
                "ca.aliasname as branchname",                
                "galmeliotransact_journals.lastupdateddate",
                "ellano_installedapps.apptitle",
                "case when apptitle='Vouchers' then st.stagestatusname<>'Active' else null end as stagestatus",
                "st.stagestatusname"
            )
                .LeftOuterJoin("galmeliotransact_vouchers", Exp.EqColumns("galmeliotransact_vouchers.voucherid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journals.firstledgerid", "galmeliotransact_ledgers.ledgerid"))
                .InnerJoin("galmeliotransact_ledgers galmeliotransact_ledgers_1", Exp.EqColumns("galmeliotransact_journals.secondledgerid", "galmeliotransact_ledgers_1.ledgerid"))
                .LeftOuterJoin("ellano_series", Exp.EqColumns("galmeliotransact_journals.seriesid", "ellano_series.seriesid"))
                .LeftOuterJoin("ellano_installedapps", Exp.EqColumns("ellano_installedapps.installedappid", "ellano_series.installedappid"))
                .LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "galmeliotransact_journals.branchid"))
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_journals.contactid", "galmeliocrm_contacts.contactid"))
	            .InnerJoin("ellano_stages stgs", Exp.EqColumns("stgs.stageid", "galmeliotransact_vouchers.stageid"))
                .InnerJoin("ellano_stagestatus st", Exp.EqColumns("stgs.stagestatusid", "st.stagestatusid"));
            return query;
        }

        /// <summary>
        /// The name is empty because rows come from GetQuery rather than from a single table.
        /// </summary>
        public string __TableName
        {
            get { return ""; }
        }

        /// <summary>
        /// Orders by journal id ascending, so journals come back in id order.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("VoucherId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
