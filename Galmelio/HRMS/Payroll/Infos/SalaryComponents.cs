/*
 * Describes a salary component, with its type, calculation method, amount and payslip and
 * contribution flags, and reads it with the name of its earning type. GetQuery selects the
 * component columns, adds the earning type name through a left join, and derives a readable
 * calculation type name. GetDefaultSort lists the newest components first. Several properties are
 * filled from aliased copies of other columns rather than from columns of their own.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class SalaryComponents : BaseInfo, IInfo
    {
        public long SalaryComponentId { get; set; }
        public long SeriesId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public int ComponentTypeId { get; set; }
        public int EarningTypeId { get; set; }
        /// <summary>
        /// Copied from earningtypeid under the alias settingtypeid, so it equals EarningTypeId for
        /// every row this query returns.
        /// </summary>
        public int SettingTypeId { get; set; }
        public string PaySlipName { get; set; }
        public int CalculationTypeId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Filled from the same amount column as Amount under the alias maxamount, so both
        /// properties carry one value.
        /// </summary>
        public decimal MaxAmount { get; set; }
        public decimal AmountMonthly { get; set; }
        public decimal AmountAnnually { get; set; }
        public bool IsActive { get; set; }
        public bool EmpSalStructure { get; set; }
        public bool ProRatabasis { get; set; }
        public int EPFId { get; set; }
        public bool PaySlipComponent { get; set; }
        public int TaxDeductionId { get; set; }
        public int DeductionFrequencyId { get; set; }
        public int DeductionPlanId { get; set; }
        public long InvestmentId { get; set; }
        public long SubInvestmentId { get; set; }
        public bool EmployersContribution { get; set; }
        public int ReimbursementTypeId { get; set; }
        public bool EPFContribution { get; set; }
        public bool IsMaximumAmount { get; set; }
        public bool ESIContribution { get; set; }
        public bool IsSystemGenerated { get; set; }
        public long InstalledAppId { get; set; }
        public long DeviceId { get; set; }
        public string IpAddress { get; set; }
        public long SourceId { get; set; }
        /// <summary>
        /// Derived in the query from calculationtypeid: 1 gives 'Fixed Amount', 2 gives '% of
        /// Basic' and 3 gives '% of CTC'. Any other value, null included, gives an empty string.
        /// </summary>
        public string CalculationTypeName { get; set; }
        public string EarningName { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Comes from galmeliopayroll_earningtypes. Because that join is outer, a component whose
        /// earningtypeid matches no earning type still appears, with this name empty.
        /// </summary>
        public string EarningTypeName { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_salarycomponents";
            }
        }

        /// <summary>
        /// Orders by creation date, newest first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("Createddate", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {
            // The earning type join is the only join, so each component yields exactly one row as
            // long as its earningtypeid matches at most one earning type.
            return new Select("galmeliopayroll_salarycomponents")
                .Columns(new string[]
                {
                    "galmeliopayroll_salarycomponents.salarycomponentid",
                    "galmeliopayroll_salarycomponents.componenttypeid",
                    "galmeliopayroll_salarycomponents.earningtypeid",
                    "galmeliopayroll_salarycomponents.earningtypeid as settingtypeid",
                    "galmeliopayroll_salarycomponents.payslipname",
                    "galmeliopayroll_salarycomponents.calculationtypeid",
                    "galmeliopayroll_salarycomponents.amount",
                    "galmeliopayroll_salarycomponents.amount as maxamount",
                    "galmeliopayroll_salarycomponents.isactive",
                    "galmeliopayroll_salarycomponents.empsalstructure",
                    "galmeliopayroll_salarycomponents.proratabasis",
                    "galmeliopayroll_salarycomponents.epfid",
                    "galmeliopayroll_salarycomponents.payslipcomponent",
                    "galmeliopayroll_salarycomponents.taxdeductionid",
                    "galmeliopayroll_salarycomponents.deductionfrequencyid",
                    "galmeliopayroll_salarycomponents.deductionplanid",
                    "galmeliopayroll_salarycomponents.investmentid",
                    "galmeliopayroll_salarycomponents.subinvestmentid",
                    "galmeliopayroll_salarycomponents.employerscontribution",
                    "galmeliopayroll_salarycomponents.reimbursementtypeid",
                    "galmeliopayroll_salarycomponents.epfcontribution",
                    "galmeliopayroll_salarycomponents.taxablecomponent",
                    "galmeliopayroll_salarycomponents.esicontribution",
                    "galmeliopayroll_salarycomponents.installedappid",
                    "galmeliopayroll_salarycomponents.statusid",
                    "galmeliopayroll_salarycomponents.versionguid",
                    "galmeliopayroll_salarycomponents.createddate",
                    "galmeliopayroll_salarycomponents.ismaximumamount ",
                    "galmeliopayroll_earningtypes.earningtypename",
                    "galmeliopayroll_salarycomponents.earningname",
                    "galmeliopayroll_salarycomponents.issystemgenerated",
                    "case when galmeliopayroll_salarycomponents.calculationtypeid='1' then 'Fixed Amount' when galmeliopayroll_salarycomponents.calculationtypeid='2' then '% of Basic' when galmeliopayroll_salarycomponents.calculationtypeid='3' then '% of CTC' else '' end as calculationtypename"
                })
                .LeftOuterJoin("galmeliopayroll_earningtypes", Exp.EqColumns("galmeliopayroll_earningtypes.earningtypeid", "galmeliopayroll_salarycomponents.earningtypeid"));                    
        }           

        public enum Property
        {
            SalaryComponentId,
            ComponentTypeId,
            PaySlipName,
            EarningName,
            IsActive,
            IsSystemGenerated,
            SettingTypeId,
            EmpSalStructure,
            StatusId

        }
    }
}
