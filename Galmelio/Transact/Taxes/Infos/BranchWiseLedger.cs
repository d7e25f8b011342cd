/*
 * Read model for a tax's ledger assignment per branch. Each row links a tax, a branch and a ledger
 * by id. GetQuery reads these rows from the base mapping table and joins in the ledger name and
 * the branch's alias name, so callers get display text along with the ids. A branch id of 0 is
 * shown as 'All' instead of a joined name. Sorting defaults to the mapping id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Infos
{
    public class BranchWiseLedger : BaseInfo, IInfo
    {
        /// <summary>
        /// Names for five of the fields; BranchName and LedgerName have no member here because they
        /// come from joined tables, not the mapping table.
        /// </summary>
        public enum Property
        {
            BranchWiseLedgerId,
            TaxId,
            BranchId,
            LedgerId,
            UpdateGuid
        }
        #region "-- Properties --"
        public long BranchWiseLedgerId { get; set; }
        public long TaxId { get; set; }
        public long BranchId { get; set; }
        public long LedgerId { get; set; }
        public string BranchName { get; set; }
        public string LedgerName { get; set; }
        public string UpdateGuid { get; set; }
        #endregion
        /// <summary>
        /// Points at a view name, while GetQuery builds its select on the base table
        /// galmelio_branchwiseledgers.
        /// </summary>
        public string __TableName { get { return "vw_Galmelio_BranchWiseLedgers"; } }
        /// <summary>
        /// Ascending by mapping id, so rows come back in id order when no other sort is given.
        /// </summary>
        public SortList GetDefaultSort() { SortList sl = new SortList(); sl.Add(new Sort("BranchWiseLedgerId", Unibase.Data.Enums.SortOrder.Ascending)); return sl; }




        public override Select GetQuery()
        {
            // The same id is selected twice, the second time as expr1. The CASE turns branch id 0
            // into the literal 'All'. The PostgreSQL ::character varying cast gives both CASE
            // branches the same text type.
            var Columns = new string[]
       {
            "galmelio_branchwiseledgers.branchid",
            "galmelio_branchwiseledgers.ledgerid",
            "galmelio_branchwiseledgers.taxid",
            "galmelio_branchwiseledgers.branchwiseledgerid",
            "galmelio_branchwiseledgers.branchwiseledgerid AS expr1",
            "CASE WHEN galmelio_branchwiseledgers.branchid = 0 THEN 'All'::character varying ELSE galmeliocrm_contactaddress.aliasname END AS branchname",
            "galmeliotransact_ledgers.ledgername",
            "galmelio_branchwiseledgers.tenantid",
            "galmelio_branchwiseledgers.versionguid",
            "galmelio_branchwiseledgers.statusid",
            "galmelio_branchwiseledgers.createddate",
            "galmelio_branchwiseledgers.createdby",
            "galmelio_branchwiseledgers.lastupdateddate",
            "galmelio_branchwiseledgers.lastupdatedby",
            "galmelio_branchwiseledgers.updateguid"
       };

            // Both joins are left outer joins, so a mapping is still returned when its ledger or
            // branch has no matching row; ledgername or the alias then comes back null. Rows with
            // branch id 0 therefore survive even though no address row is expected to match.
            return new Select("galmelio_branchwiseledgers")
                .Columns(Columns)
                .LeftOuterJoin("galmeliotransact_ledgers", Exp.EqColumns("galmelio_branchwiseledgers.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmelio_branchwiseledgers.branchid", "galmeliocrm_contactaddress.contactaddressid"));
        }
    }
}
