/*
 * Maps ledger groups together with their parents. GetQuery reads galmeliotransact_ledgergroups and
 * joins the same table again under the alias parent, matching parentid to the parent's
 * ledgergroupid, to fill ParentName. GetDefaultSort orders results by LedgerGroupId ascending.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class LedgerGroup: BaseInfo, IInfo
    {
        public long LedgerGroupId { get; set; }
        public string GroupName { get; set; }
        public long ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsChild { get; set; }
        /// <summary>The group's narration as Tally gives it (filled when groups are read from Tally).</summary>
        public string Narration { get; set; }

        public enum Property
        {
            LastUpdatedDate
        }        

        public override Select GetQuery()
        {
            // Columns carry the full table name because the self-join would make bare column names
            // ambiguous. The join is a left outer join, so a group whose parentid matches no row
            // is kept with a null parentname rather than dropped.
            var query = new Select("galmeliotransact_ledgergroups").Columns
            (
               "galmeliotransact_ledgergroups.ledgergroupid",
               "galmeliotransact_ledgergroups.groupname",
               "galmeliotransact_ledgergroups.parentid",
               "galmeliotransact_ledgergroups.ischild",
               "parent.groupname AS parentname",
               "galmeliotransact_ledgergroups.lastupdateddate",
               "galmeliotransact_ledgergroups.versionguid"
            )
            .LeftOuterJoin("galmeliotransact_ledgergroups parent", Exp.EqColumns("galmeliotransact_ledgergroups.parentid", "parent.ledgergroupid"));
            return query;
        }

        public string __TableName
        {
            get { return ""; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("LedgerGroupId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
