/*
 * Describes one line of a salary template: the component it uses, how it is calculated and its
 * monthly and yearly amounts. It is read together with the component's type and earning type.
 * GetQuery inner joins each item to its salary component, so items whose component is missing are
 * not returned. GetDefaultSort puts the newest items first.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class SalaryTemplateItems : BaseInfo, IInfo
    {
        public int SalaryComponentTypeId { get; set; }
        public long SalaryComponentId { get; set; }
        public long TemplateItemId { get; set; }
        public long TemplateId { get; set; }
        public int CalculationTypeId { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountMonthly { get; set; }
        public decimal AmountAnnually { get; set; }
        public long InstalledAppId { get; set; }
        /// <summary>
        /// Comes from the joined component, not from the item, while SalaryComponentTypeId is the
        /// item's own column.
        /// </summary>
        public int ComponentTypeId { get; set; }
        /// <summary>
        /// Taken from the component's earningtypeid under the alias settingtypeid.
        /// </summary>
        public int SettingTypeId { get; set; }
        /// <summary>
        /// Read from the item's rowid column under the alias rowindex. This is the column
        /// SalaryTemplate sorts its rows by.
        /// </summary>
        public int RowIndex { get; set; }

        public string __TableName
        {
            get
            {
                return "public.galmeliopayroll_salarytemplateitems";
            }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("Createddate", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {
            return new Select("public.galmeliopayroll_salarytemplateitems sti")
                .Columns(new string[]
                {
                    "sti.salarycomponenttypeid",
                    "sti.salarycomponentid",
                    "sti.templateitemid",
                    "sti.templateid",
                    "sti.calculationtypeid",
                    "sti.amount",
                    "sti.amountmonthly",
                    "sti.amountannually",
                    "sti.createdby",
                    "sti.createddate",
                    "sti.lastupdateddate",
                    "sti.lastupdatedby",
                    "sti.installedappid",
                    "public.galmeliopayroll_salarycomponents.earningtypeid as settingtypeid",
                    "public.galmeliopayroll_salarycomponents.componenttypeid",
                    "sti.rowid as rowindex"
                })
                .InnerJoin("public.galmeliopayroll_salarycomponents", Exp.EqColumns("public.galmeliopayroll_salarycomponents.salarycomponentid", "sti.salarycomponentid"));                
        }           

        public enum Property
        {
            SalaryComponentTypeId,
            SalaryComponentId,
            TemplateItemId,
            TemplateId,
            CalculationTypeId,
            SettingTypeId,
            ComponentTypeId
        }
    }
}
