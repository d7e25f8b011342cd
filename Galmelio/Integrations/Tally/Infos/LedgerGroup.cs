/*
 * Reads ledger groups with their parent's name by joining the groups table to itself under the
 * alias parent. GetDefaultSort orders by LedgerGroupId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class LedgerGroup : BaseInfo, IInfo
    {
        public long LedgerGroupId { get; set; }
        //Other fields
        public string GroupName { get; set; }
        public long ParentId { get; set; }
        public string ParentName { get; set; }
        public bool IsChild { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("LedgerGroupId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // Both sides of the self-join have the same columns, so every name is qualified, and
            // the parent's groupname is aliased to parentname so it fills ParentName rather than
            // GroupName.
            string[] keys = new string[]{
               "galmeliotransact_ledgergroups.ledgergroupid",
               "galmeliotransact_ledgergroups.groupname",
               "galmeliotransact_ledgergroups.parentid",
               "galmeliotransact_ledgergroups.ischild",
               "parent.groupname AS parentname",
               "galmeliotransact_ledgergroups.lastupdateddate",
               "galmeliotransact_ledgergroups.versionguid",

            };

            // With a left outer join, a group whose parentid matches no ledgergroupid still
            // appears, with ParentName null.
            return new Unibase.Data.Sql.Select("galmeliotransact_ledgergroups")
                .Columns(keys)
                .LeftOuterJoin("galmeliotransact_ledgergroups parent", Unibase.Data.Expressions.Exp.EqColumns("galmeliotransact_ledgergroups.parentid", "parent.ledgergroupid"));
        }

        public new enum Property
        {
            LastUpdatedDate
        }
    }
}
