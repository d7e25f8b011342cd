/*
 * Reads a salary template together with each of its items and the salary component behind each
 * item, one row per item. GetQuery starts from galmeliopayroll_salarytemplate, inner joins its
 * items by templateid and each item's component by salarycomponentid, so the template's own
 * columns repeat on every item row. GetDefaultSort orders rows by the item's rowid, lowest first,
 * which keeps items in their stored row order.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class SalaryTemplate : BaseInfo, IInfo
    {
        public long InstalledappId { get; set; }
        public long AnnualCTC { get; set; }
        public string TemplateName { get; set; }
        public string Description { get; set; }
        public string PaySlipName { get; set; }
        public string EarningName { get; set; }
        public long TemplateId { get; set; }    
        /// <summary>
        /// AmountAnnually, AmountMonthly, Amount and CalculationTypeId come from the template item,
        /// so they hold the values set for this template. MaxAmount and CalculationTypeName come
        /// from the component.
        /// </summary>
        public decimal AmountAnnually { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Holds the component's own amount, read under the alias maxamount.
        /// </summary>
        public decimal MaxAmount { get; set; }
        public decimal AmountMonthly { get; set; }
        /// <summary>
        /// Built from the component's calculationtypeid, not the item's: 1 gives 'Fixed Amount', 2
        /// gives '% of Basic' and 3 gives '% of CTC'. Any other value gives an empty string.
        /// </summary>
        public string CalculationTypeName { get; set; }
        public int CalculationTypeId { get; set; }
        public int ComponentTypeId { get; set; }
        public int RowId { get; set; }
        /// <summary>
        /// Same value as EarningTypeId, taken from the component's earningtypeid under a second
        /// alias.
        /// </summary>
        public int SettingTypeId { get; set; }
        public int EarningTypeId { get; set; }
        public long TemplateItemId { get; set; }
        public long SalaryComponentId { get; set; }
        public long SeriesId { get; set; }
        public bool IsSystemGenerated { get; set; }
        public bool IsMaximumAmount { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_salarytemplate";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("rowid", SortOrder.Ascending));
            return sortlist;
        }

        public override Select GetQuery()
        {
            // Both joins are inner. A template without items returns no rows, and an item whose
            // component record is missing is dropped.
            return new Select("public.galmeliopayroll_salarytemplate")
                .Columns(new string[]
                {
                    "public.galmeliopayroll_salarytemplate.installedappid",
                    "public.galmeliopayroll_salarytemplate.createddate",
                    "public.galmeliopayroll_salarytemplate.seriesid",
                    "public.galmeliopayroll_salarytemplate.annualctc",
                    "public.galmeliopayroll_salarytemplate.templatename",
                    "public.galmeliopayroll_salarytemplate.description",
                    "public.galmeliopayroll_salarytemplate.templateid",
                    "public.galmeliopayroll_salarytemplate.createdby",
                    "public.galmeliopayroll_salarytemplateitems.amountannually",
                    "public.galmeliopayroll_salarytemplateitems.amountmonthly",
                    "public.galmeliopayroll_salarytemplateitems.amount",
                    "public.galmeliopayroll_salarytemplateitems.calculationtypeid",
                    "public.galmeliopayroll_salarytemplateitems.templateitemid",
                    "public.galmeliopayroll_salarytemplateitems.salarycomponentid",
                    "public.galmeliopayroll_salarytemplateitems.rowid",
                    "public.galmeliopayroll_salarycomponents.earningname",
                    "public.galmeliopayroll_salarycomponents.payslipname",
                    "public.galmeliopayroll_salarycomponents.earningtypeid",
                    "public.galmeliopayroll_salarycomponents.earningtypeid as settingtypeid",
                    "public.galmeliopayroll_salarycomponents.componenttypeid",
                    "public.galmeliopayroll_salarycomponents.amount as maxamount",
                    "public.galmeliopayroll_salarycomponents.ismaximumamount",
                    "public.galmeliopayroll_salarycomponents.issystemgenerated",
                    "case when public.galmeliopayroll_salarycomponents.calculationtypeid=1 then 'Fixed Amount' when public.galmeliopayroll_salarycomponents.calculationtypeid=2 then '% of Basic' when public.galmeliopayroll_salarycomponents.calculationtypeid=3 then '% of CTC' else '' end as calculationtypename"
                })
                .InnerJoin("public.galmeliopayroll_salarytemplateitems", Exp.EqColumns("public.galmeliopayroll_salarytemplate.templateid", "public.galmeliopayroll_salarytemplateitems.templateid"))
                .InnerJoin("public.galmeliopayroll_salarycomponents", Exp.EqColumns("public.galmeliopayroll_salarycomponents.salarycomponentid", "public.galmeliopayroll_salarytemplateitems.salarycomponentid"));
        }           

        public enum Property
        {
            TemplateId,
            CalculationTypeId,
            EarningTypeId,
            SalaryComponentId,
            TemplateItemId,
            IsSystemGenerated,
            SettingTypeId
        }
    }
}
