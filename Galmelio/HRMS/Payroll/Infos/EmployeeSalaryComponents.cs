/*
 * Reads an employee's salary split into its components. Each result row pairs one salary details
 * record with one of its component amounts, that component's definition and the template the
 * details record uses. GetQuery starts from the details table and inner-joins the other three, so
 * the properties mix per-record values such as NetPay and AnnualCTC with per-component values such
 * as AmountMonthly. GetDefaultSort orders the rows by creation date, newest first.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting;

namespace Galmelio.Hrms.Payroll.Infos
{
	public class EmployeeSalaryComponents : BaseInfo, IInfo
	{
        /// <summary>
        /// Gives explicit numbers to the properties that callers can refer to by enum value; six of
        /// the many properties are listed.
        /// </summary>
        public enum Property
        {
            EmployeeSalaryDetailId = 0,
            EmployeeId = 1,
            SalarytemplateId = 2,
            SalaryComponentId = 3,
            EmployeeSalaryComponentId = 4,
            SettingTypeId = 5
        }

        public long EmployeeSalaryDetailId { get; set; }
        public long EmployeeId { get; set; }
        public long InstalledappId { get; set; }
        public DateTime ReviseSalaryEffectiveFrom { get; set; }
        public DateTime PayoutMonth { get; set; }
        public decimal NetPay { get; set; }
        public decimal AnnualCTC { get; set; }
        /// <summary>
        /// GetQuery reads this through COALESCE, so a null revisepercentage arrives as 0.
        /// </summary>
        public decimal RevisePercentage { get; set; }
        public long SalaryComponentId { get; set; }
        public long SalaryTemplateId { get; set; }
        public long EmployeeSalaryComponentId { get; set; }
        /// <summary>
        /// GetQuery selects the component's earningtypeid twice, under its own name and under the
        /// alias settingtypeid, so this column and the settingtypeid column carry the same value.
        /// </summary>
        public int EarningTypeId { get; set; }
        public int SettingTypeId { get; set; }
        public int SalaryComponentTypeId { get; set; }
        public int CalculationTypeId { get; set; }
        public int ComponentTypeId { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountMonthly { get; set; }
        public decimal AmountAnnually { get; set; }
        /// <summary>
        /// Worked out in SQL from the component's calculationtypeid: 1 gives 'Fixed Amount', 2
        /// gives '% of Basic', 3 gives '% of CTC', and any other value gives an empty string.
        /// </summary>
        public string CalculationTypeName { get; set; }
        public string EarningName { get; set; }
        public string TemplateName { get; set; }
        public string PaySlipName { get; set; }
        public int ReviseCalculationType { get; set; }
        /// <summary>
        /// Names the component table, while GetQuery reads from the salary details table and
        /// reaches the components only through a join.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "galmeliopayroll_employeesalarycomponents";
            }
        }
        public SortList GetDefaultSort()
        {
            var sortList = new SortList();
            // The column name has no table prefix; among the selected columns, only es.createddate
            // has that name.
            sortList.Add(new Sort("Createddate", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }

        public override Select GetQuery()
        {
            // Because the joins are inner, a details record yields one row for each linked
            // component and repeats its own columns on each row. For example, a record with three
            // components gives three rows. A record with no components, or whose template row is
            // absent, gives no rows.
            return new Select("galmeliopayroll_employeesalarydetails")
                  .Columns(new[] { "galmeliopayroll_employeesalarydetails.employeesalarydetailid",
                        "galmeliopayroll_employeesalarydetails.employeeid",
                        "galmeliopayroll_employeesalarydetails.salarytemplateid",
                        "galmeliopayroll_employeesalarydetails.revisecalculationtype",
                        "galmeliopayroll_employeesalarydetails.revisesalaryeffectivefrom",
                        "galmeliopayroll_employeesalarydetails.payoutmonth",
                        "galmeliopayroll_employeesalarydetails.netpay",
                        "galmeliopayroll_employeesalarydetails.annualctc",
                        "COALESCE(galmeliopayroll_employeesalarydetails.revisepercentage,0) as revisepercentage",
                        "es.salarycomponentid",
                        "es.salarycomponenttypeid",
                        "es.Amount",
                        "es.amountannually",
                        "es.amountmonthly",
                        "es.employeesalarycomponentid",
                        "es.createddate",
                        "public.galmeliopayroll_salarycomponents.earningname",
                        "public.galmeliopayroll_salarycomponents.payslipname",
                        "public.galmeliopayroll_salarycomponents.calculationtypeid",
                        "public.galmeliopayroll_salarycomponents.earningtypeid",
                        "public.galmeliopayroll_salarycomponents.earningtypeid as settingtypeid",
                        "public.galmeliopayroll_salarycomponents.componenttypeid",
                         "case when public.galmeliopayroll_salarycomponents.calculationtypeid=1 then 'Fixed Amount'"+ 
                         " when public.galmeliopayroll_salarycomponents.calculationtypeid=2 then '% of Basic'" +
                         " when public.galmeliopayroll_salarycomponents.calculationtypeid=3 then '% of CTC'"+
                         " else '' end as calculationtypename",
                        "galmeliopayroll_salarytemplate.templatename"})
                   .InnerJoin("galmeliopayroll_employeesalarycomponents es", Unibase.Data.Expressions.Exp.EqColumns("galmeliopayroll_employeesalarydetails.employeesalarydetailid", "es.employeesalaryid"))
                    .InnerJoin("galmeliopayroll_salarycomponents", Unibase.Data.Expressions.Exp.EqColumns("galmeliopayroll_salarycomponents.salarycomponentid", "es.salarycomponentid"))
                    .InnerJoin("galmeliopayroll_salarytemplate", Unibase.Data.Expressions.Exp.EqColumns("galmeliopayroll_salarytemplate.templateid", "galmeliopayroll_employeesalarydetails.salarytemplateid"))
                   ;
        }
    }
}
