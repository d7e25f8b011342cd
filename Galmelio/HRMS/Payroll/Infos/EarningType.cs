/*
 * Maps rows of the galmeliopayroll_earningtypes table for the Unibase data layer, and supplies the
 * query that reads them and the order they come back in. GetQuery returns the name, id and
 * creation date of each row, and GetDefaultSort lists rows by that creation date, newest first.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Hrms.Payroll.Infos
{
	public class EarningType : BaseInfo, IInfo
	{
        public enum Property
        {
            EarningTypeName = 0,
            EarningTypeId = 1,
        }

        public long EarningTypeId { get; set; }
        public int ComponentTypeId { get; set; }
        public string EarningTypeName { get; set; }
        public bool IsActive { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliopayroll_earningtypes";
            }
        }
        /// <summary>
        /// Newest types come first; createddate is one of the columns GetQuery selects.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var sortList = new SortList();
            sortList.Add(new Sort("createddate", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }

        public override Select GetQuery()
        {
            return new Select("galmeliopayroll_earningtypes")
                  .Columns(new[] { "galmeliopayroll_earningtypes.earningtypename",
                        "galmeliopayroll_earningtypes.earningtypeid",
                        "galmeliopayroll_earningtypes.createddate " });
        }
    }
}
