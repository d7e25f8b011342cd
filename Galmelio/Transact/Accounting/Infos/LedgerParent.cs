/*
 * Maps rows of the ledger parents table, each pairing a ledger id and name with a parent id, and
 * selects those four columns straight from the table, ordered by ledgerparentid ascending.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Accounting.Infos
{
    public class LedgerParent : BaseInfo, IInfo
    {
        public enum Property
        {
            LedgerparentId,
            ParentId,
            LedgerId,
            LedgerName
        }
        public long LedgerparentId { get; set; }
        public long ParentId { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        public long childId { get; set; }
        public long parentId { get; set; }
        public string LedgerParents { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_ledgerparents";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("ledgerparentid", SortOrder.Asc));
            return sortList;
        }
        /// <summary>
        /// Only one table is read, so the column names need no table prefix; the select has no
        /// filter, so every row of the table is returned.
        /// </summary>
        public override Select GetQuery()
        {
            string[] columns = new string[] {
                "ledgerparentid",
                "ledgerid",
                "parentid",
                "ledgername"
            };
            return new Select("galmeliotransact_ledgerparents")
                .Columns(columns);
        }
    }
}
