/*
 * Maps ledger types, an id and a name, selected from the ledger types table with no join, and
 * lists them by name in descending order.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Accounting.Infos
{
    public class LedgerType : BaseInfo, IInfo
    {
        public enum Property
        {
            ledgertypeid,
            ledgertypename,
        }
        public long ledgertypeid { get; set; }
        public string ledgertypename { get; set; }
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_LedgerTypeInfo";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Descending order runs names from Z to A, so a type named Income comes before one
            // named Expense.
            sortList.Add(new Sort("ledgertypename", SortOrder.Desc));
            return sortList;
        }
        public override Select GetQuery()
        {
            string[] columns = new string[] {
                "galmeliotransact_ledgertypes.ledgertypeid",
                "galmeliotransact_ledgertypes.ledgertypename"
            };
            // Reads the base table, although __TableName above names a view.
            return new Select("galmeliotransact_ledgertypes")
                .Columns(columns);
        }
    }
}
