/*
 * Maps rows of the reconciliation details table, each linking a ledger id to a portability id, and
 * selects the three columns straight from that table with no join or filter, ordered by
 * ReconciliatioDetailsid ascending.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;

using Unibase.Data.Sql;


namespace Galmelio.Transact.Accounting.Infos
{
    [Serializable]
    public class ReconciliationDetails : BaseInfo, IInfo
    {
        public enum Property
        {
            ReconciliatioDetailsid,
            LedgerId,
            PortabilityId,
        }

        public long ReconciliatioDetailsid { get; set; }
        public long PortabilityId { get; set; }
        public long LedgerId { get; set; }
        public string __TableName
        {
            get
            {
                return "galmeliotransact_reconciliationdetails";
            }
        }

        public override Select GetQuery()
        {
            // PostgreSQL folds unquoted identifiers to lower case, so these mixed-case names still
            // match the table's lower-case columns.
            string[] columns = new string[]{
		"galmeliotransact_reconciliationdetails.ReconciliatioDetailsid",
		"galmeliotransact_reconciliationdetails.LedgerId",
		"galmeliotransact_reconciliationdetails.PortabilityId"
	};
            return new Select("galmeliotransact_reconciliationdetails")
            .Columns(columns);
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();

            // Ascending by ReconciliatioDetailsid lists rows from the lowest id to the highest.
            sortList.Add(new Sort("ReconciliatioDetailsid", SortOrder.Asc));
            return sortList;
        }
    }
}
