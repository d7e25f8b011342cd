/*
 * Describes one employee's entry in a pay run and reads it together with the employee's first name
 * and annual CTC. GetQuery starts from galmeliopayroll_payrunemployees under the alias premp,
 * inner joins the employee record and left joins the salary details. GetDefaultSort orders rows by
 * PayRunEmployeeId, highest first.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using System;
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class PayRunEmployee : BaseInfo, IInfo
    {
        public long PayRunEmployeeId { get; set; }
        public long EmployeeId { get; set; }
        public long PayRunId { get; set; }
        public string Reason { get; set; }
        public int PayRunStatusId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }  
        public string FirstName { get; set; }
        /// <summary>
        /// Read from the lop_days column. The query aliases it to lopdays, and likewise
        /// payable_days and actualpayable_days, so each result column carries the property's name.
        /// </summary>
        public decimal LOPDays { get; set; }
        public decimal NetPay { get; set; }
        public decimal GrossPay { get; set; }
        public decimal Deductions { get; set; }
        public decimal Taxes { get; set; }
        public decimal Benefits { get; set; }
        public decimal Reimbursements { get; set; }
        /// <summary>
        /// Comes from the left-joined salary details, so it has no value in the row when the
        /// employee has no salary-details row.
        /// </summary>
        public decimal AnnualCTC { get; set; }
        public decimal PayableDays { get; set; }
        public decimal ActualPayabledays { get; set; }
        public int NoticePayTypeId { get; set; }
        public bool IsHoldNoticePay { get; set; }
        public decimal ReceivableAmount { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_payrunemployees";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("PayRunEmployeeId", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {

            // The inner join drops any entry whose employeeid has no galmeliocrm_employees row.
            // The salary details join is outer and keyed on employee id alone, so each matching
            // salary-details row for an employee produces a separate result row for the same
            // entry.
            return new Select("galmeliopayroll_payrunemployees premp")
                .Columns(new string[]
                {
                    "premp.payrunemployeeid",
                    "premp.employeeid",
                    "premp.payrunstatusid",
                    "premp.reason",
                    "premp.payrunid",
                    "premp.fromdate",
                    "premp.todate",
                    "galmeliocrm_employees.firstname",
                    "premp.lop_days as lopdays",
                    "premp.netpay",
                    "premp.payable_days as payabledays",
                    "premp.actualpayable_days as actualpayabledays",
                    "empsal.annualctc",
                    "premp.noticepaytypeid",
                    "premp.isholdnoticepay",
                    "premp.receivableamount"
                })
                .InnerJoin("galmeliocrm_employees", Exp.EqColumns("premp.employeeid", "galmeliocrm_employees.employeeid"))
                .LeftOuterJoin("galmeliopayroll_employeesalarydetails empsal", Exp.EqColumns("galmeliocrm_employees.employeeid", "empsal.employeeid"));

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
            FirstName
        }
    }
}
