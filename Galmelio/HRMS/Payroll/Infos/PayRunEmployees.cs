/*
 * Lists pay run entries per employee together with the run's name and creation date. GetQuery
 * starts from the pay run table as pr and inner joins its employee entries as premp, which gives
 * one row per entry. GetDefaultSort orders by CreatedDate, which here is the run's creation date,
 * newest first.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class PayRunEmployees : BaseInfo, IInfo
    {
        public long PayRunEmployeeId { get; set; }
        public long EmployeeId { get; set; }
        public long PayRunId { get; set; }
        public string Reason { get; set; }
        public int PayRunStatusId { get; set; }
        /// <summary>
        /// Dates are held as strings here, unlike the DateTime pair on PayRunEmployee, which reads
        /// the same premp columns.
        /// </summary>
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string PayRunName { get; set; }
        public decimal LOPDays { get; set; }
        public decimal NetPay { get; set; }
        public decimal GrossPay { get; set; }
        public decimal Deductions { get; set; }
        public decimal Taxes { get; set; }
        public decimal Benefits { get; set; }
        public decimal Reimbursements { get; set; }
        public decimal PayableDays { get; set; }
        public decimal ActualPayabledays { get; set; }
        public long TemplateId { get; set; }
        public string CreatedDate { get; set; }


        public string __TableName
        {
            get
            {
                return "galmeliopayroll_payrun";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("CreatedDate", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {
            // Because the join is inner, a run with no employee entries produces no rows, and a
            // run with several entries repeats its name and creation date on each. The lop,
            // payable and actual payable day columns are aliased to the property names.
            return new Select("galmeliopayroll_payrun pr")
                .Columns(new string[]
                {
                    "premp.payrunemployeeid",
                    "premp.employeeid",
                    "premp.payrunstatusid",
                    "premp.reason",
                    "premp.payrunid",
                    "premp.fromdate",
                    "premp.todate",
                    "premp.lop_days as lopdays",
                    "premp.netpay",
                    "premp.payable_days as payabledays",
                    "premp.actualpayable_days as actualpayabledays",
                    "pr.payrunname",
                    "pr.createddate"
                })
                .InnerJoin("galmeliopayroll_payrunemployees premp", Exp.EqColumns("pr.payrunid", "premp.payrunid"));

        }
        public enum Property
        {
            PayRunEmployeeId,
            EmployeeId,
            PayRunId,
            Reason,
            PayRunStatusId,
            FromDate,
            ToDate,
            TemplateId,
            CreatedDate
        }
    }
}
