/*
 * Describes an employee leverage record read straight from the galmeliotransact_employeeleverages
 * table. __TableName and GetQuery name the same table, GetQuery takes every column, and
 * GetDefaultSort orders by EmployeeId.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Automation.Infos
{
    /// <detail>
    /// <general name="Employee Leverage" prefix="Employee Leverage" icon="transact/employeeleverage.png" />
    /// <querycriterias>
    /// <querycriteria text="applicableto" caption="Applicable To" description="Applicable To"></querycriteria>
    /// </querycriterias>
    /// </detail>
    public class EmployeeLeverage : BaseInfo, IInfo
    {
        public enum Property
        {
            EmployeeId,
            EmployeeName,
            LeveragePercent,
            LobId,
            EmployeeLeverageId
        }

        [IgnoreProperty]
        public long EmployeeId { get; set; }

        [IgnoreProperty]
        public long EmployeeLeverageId { get; set; }

        [IgnoreProperty]
        public string EmployeeName { get; set; }

        [IgnoreProperty]
        public decimal LeveragePercent { get; set; }

        [IgnoreProperty]
        public long LobId { get; set; }

        [IgnoreProperty]
        public string LobName { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliotransact_employeeleverages";
            }

        }
        /// <summary>
        /// AllColumns makes the select follow the table's current columns, so a column added to the
        /// table appears in results without a change here.
        /// </summary>
        public override Select GetQuery()
        {
            return new Select("galmeliotransact_employeeleverages").AllColumns();
        }

        /// <summary>
        /// Several leverage rows for one employee, for example one per LobId, come out next to each
        /// other, but this sort sets no order among them.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();

            sorts.Add(new Sort("EmployeeId"));

            return sorts;
        }
    }
}
