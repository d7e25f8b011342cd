/*
 * Reads journal headers as vouchers. GetQuery maps journalid to VoucherId and journalno to
 * VoucherNumber, and takes the voucher type name from the series. The party comes from the
 * journal's contact, the party ledger from its first ledger, and the branch from the contact
 * address matching its branchid. GetDefaultSort orders by VoucherId ascending. LedgerEntries and
 * CostCenter are not among the query's columns.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class Journal : BaseInfo, IInfo
    {
        public long VoucherId { get; set; }

        //Other fields
        public string VoucherNumber { get; set; }
        public string VoucherTypeName { get; set; }
        public string Narration { get; set; }
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime VoucherDate { get; set; }
        public string VersionId { get; set; }
        /// <summary>
        /// Not filled by GetQuery; LedgerEntry's own query reads entries keyed by JournalId.
        /// </summary>
        public List<LedgerEntry> LedgerEntries { get; set; }
        public int JournalTypeId { get; set; }
        public string BranchName { get; set; }
        public string CostCenter { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("VoucherId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // journaltypeid is read under its own name, so it maps to JournalTypeId without an
            // alias.
            string[] keys = new string[]{
          "galmeliotransact_journals.journalid as voucherid",
          "galmeliotransact_journals.journalno as vouchernumber",
          "unibase_series.seriesname as vouchertypename",
          "galmeliotransact_journals.notes as narration",
          "galmeliocrm_contacts.contactname as partyname",
          "galmeliotransact_ledgers.ledgername as partyledgername",
          "galmeliotransact_journals.refno",
          "galmeliotransact_journals.refdate",
          "galmeliotransact_journals.journaldate as voucherdate",
          "galmeliotransact_journals.versionguid as versionid",
            "galmeliotransact_journals.journaltypeid",
          "ca.aliasname as branchname",
            "galmeliotransact_journals.lastupdateddate"
        };

            // Ledgers are joined twice: under the table name for firstledgerid and as
            // galmeliotransact_ledgers_1 for secondledgerid. PartyLedgerName reads the first of
            // these. Both ledger joins are inner, so a journal missing either ledger is dropped.
            // Series, branch address and contact are left outer and give nulls when absent.
            return new Unibase.Data.Sql.Select("galmeliotransact_journals")
              .Columns(keys)
              .InnerJoin("galmeliotransact_ledgers", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_journals.firstledgerid", "galmeliotransact_ledgers.ledgerid"))
              .InnerJoin("galmeliotransact_ledgers galmeliotransact_ledgers_1", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_journals.secondledgerid", "galmeliotransact_ledgers_1.ledgerid"))
              .LeftOuterJoin("unibase_series", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_journals.seriesid", "unibase_series.seriesid"))
            .LeftOuterJoin("galmeliocrm_contactaddress ca", Unibase.Data.Expressions.Exp.EqColumns("ca.contactaddressid", "galmeliotransact_journals.branchid"))
              .LeftOuterJoin("galmeliocrm_contacts", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_journals.contactid", "galmeliocrm_contacts.contactid"));
        }

        /// <summary>
        /// Includes LastUpdatedDate, which matches a selected column but has no property, and
        /// CostCenter, which the query does not select.
        /// </summary>
        public new enum Property
        {
            VoucherId,
            CostCenter,
            VoucherTypeName,
            BranchName,
            LastUpdatedDate,
            JournalTypeId
        }
    }
}
