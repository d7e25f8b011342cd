/*
 * Records the amount of one split expense item against an invoice, keyed by SplitItemId. GetQuery
 * reads the split item table directly, with no joins or filter, and returns the amount and links
 * together with tenant, status and audit columns.
 */
using System;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Transact.Invoices.Infos
{
    [Serializable]
    public class SplitExpenseItems : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceId,
            SplitItemId,
            SplitExpenseId,
            SplitItemAmount,
        }

        /// <summary>
        /// Not among the columns GetQuery selects.
        /// </summary>
        public string InvoiceId_InvoiceNo { set; get; }

        /// <summary>
        /// The data annotations Key attribute marks this id as the record's identity.
        /// </summary>
        [Key]
        public long SplitItemId { set; get; }

        public long SplitExpenseId { set; get; }

        public decimal SplitItemAmount { set; get; }

        public long InvoiceId { set; get; }
        /// <summary>
        /// Same table that GetQuery reads, so both paths address one source.
        /// </summary>
        public string __TableName { get { return "galmeliotransact_splitexpenseitems"; } }

        public SortList GetDefaultSort()
        {
            // Ascending id order returns split items in the order their ids were assigned.
            return new SortList { new Sort("SplitItemId", SortOrder.Asc) };
        }

        /// <summary>
        /// Lists the columns explicitly rather than selecting all of them, so any other column of
        /// the table is not read.
        /// </summary>
        public override Select GetQuery()
        {
            string[] cols = new string[] 
            {
                "galmeliotransact_splitexpenseitems.splititemid", 
                "galmeliotransact_splitexpenseitems.invoiceid", 
                "galmeliotransact_splitexpenseitems.splititemamount", 
                "galmeliotransact_splitexpenseitems.splitexpenseid",
                "galmeliotransact_splitexpenseitems.installedappid", 
                "galmeliotransact_splitexpenseitems.createdby", 
                "galmeliotransact_splitexpenseitems.tenantid",
                "galmeliotransact_splitexpenseitems.statusid", 
                "galmeliotransact_splitexpenseitems.createddate", 
                "galmeliotransact_splitexpenseitems.lastupdateddate",
            };

            Select query = new Select("galmeliotransact_splitexpenseitems")
                .Columns(cols);
                                            
            return query;
        }
    }
}
