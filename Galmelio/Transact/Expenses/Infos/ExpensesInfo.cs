/*
 * Reads expense header rows from galmelioexpense_expenses, covering date range, submitter, line of
 * business, installed app and code. By default it returns them with the highest id first.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;

namespace Galmelio.Transact.Expenses.Infos
{
    public class ExpensesInfo : BaseInfo, IInfo
    {
        public long ExpenseId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long InstalledAppId { get; set; }
        public long Lob { get; set; }
        public long SubmitTo { get; set; }
        public string ExpenseName { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Returns the table name together with its alias e, the same text GetQuery uses as the
        /// FROM source.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "galmelioexpense_expenses e";
            }
        }
        public override Select GetQuery()
        {
            string[] Query = new string[] {"e.expenseid", "e.fromdate", "e.code", "e.seriesid", "e.expensename", "e.submitto", "e.fromdate", "e.todate", "e.lob", "e.stageid", "e.installedappid", "e.versionguid" };
            return new Select("galmelioexpense_expenses e").Columns(Query);
        }
        public SortList GetDefaultSort()
        {
            SortList Sorts = new SortList();
            // Descending on ExpenseId, so given ids 10 and 11 the row with 11 comes first.
            Sorts.Add(new Sort("ExpenseId", Unibase.Data.Enums.SortOrder.Descending));
            return Sorts;
        }
        public enum Property
        {
            /// <summary>
            /// Includes StatusId, VersionGuid and StageId, which have no matching property on this
            /// class.
            /// </summary>
            ExpenseId, FromDate, StatusId, InstalledAppId, VersionGuid, SubmitTo, Lob, ExpenseName, Code, ToDate, StageId
        }
    }
}
