/*
 * Describes a split expense header read straight from galmeliotransact_splitexpenses with a column
 * select and no joins or conditions. Results are ordered ascending by splitexpenseid unless the
 * caller changes the sort. The key, total and voucher link map to stored columns.
 */
using Contracts=Galmelio.Transact.Invoices.Requests;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.ComponentModel.DataAnnotations;
using InvoiceInfo = Galmelio.Transact.Invoices.Infos;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Header of a split expense. SplitTotal sits next to the SplitExpenseItems rows that share its
    /// SplitExpenseId.
    /// </summary>
    public class SplitExpenses : BaseInfo, IInfo
    {
        public enum Property
        {
            SplitExpenseId,
            SplitTotal,
            VoucherId,
        }
        /// <summary>
        /// [Key] marks SplitExpenseId as the record key for DataAnnotations-aware code.
        /// </summary>
        [Key]
        public long SplitExpenseId { set; get; }
        /// <summary>
        /// A decimal, so an unset total reads as 0.
        /// </summary>
        public decimal SplitTotal { set; get; }

        /// <summary>
        /// VoucherId is a long, so a header with no voucher set holds 0 rather than null.
        /// </summary>
        public long VoucherId { get; set; }

        public string __TableName { get { return "galmeliotransact_splitexpenses"; } }

        public SortList GetDefaultSort()
        {
            // The sort names the lower-case column, matching the column names used in GetQuery.
            return new SortList { new Sort("splitexpenseid", SortOrder.Asc) };
        }

        /// <summary>
        /// Reads the table directly without joins. Description and the audit columns are selected
        /// but have no matching properties here.
        /// </summary>
        public override Select GetQuery()
        {
            // Each column is qualified with the table name, so the names stay unambiguous if
            // conditions or joins are added to the returned query.
            string[] cols = new string[] 
            {
                "galmeliotransact_splitexpenses.splitexpenseid", 
                "galmeliotransact_splitexpenses.splittotal", 
                "galmeliotransact_splitexpenses.voucherid", 
                "galmeliotransact_splitexpenses.description",
                "galmeliotransact_splitexpenses.installedappid", 
                "galmeliotransact_splitexpenses.createdby", 
                "galmeliotransact_splitexpenses.tenantid",
                "galmeliotransact_splitexpenses.statusid", 
                "galmeliotransact_splitexpenses.createddate", 
                "galmeliotransact_splitexpenses.lastupdatedby", 
                "galmeliotransact_splitexpenses.lastupdateddate",
            };

            // No Where clause is added, so every row in the table is returned unless the caller
            // adds conditions to this Select.
            Select query = new Select("galmeliotransact_splitexpenses")
                .Columns(cols);

            // The Select is returned unexecuted; running it is left to the caller.
            return query;
        }
    }
}
