/*
 * Maps the operation master table, where each master gives an operation a name and a workstation
 * id. GetQuery selects every column of that table with no joins, and lists default to the highest
 * OperationMasterId first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Operations.Infos
{
    public class OperationMaster : BaseInfo, IInfo
    {
        #region Members

        public enum Property
        {
            OperationId = 0,
            BomItemId,
            OperationMasterId,
            WorkStation,
            CostPerHour,
            Time,
            Cost,
            ResourceId,
            OperationName

        }

        public long OperationMasterId { get; set; }
        public string OperationName { get; set; }
        public long WorkStation { get; set; }
        #endregion

        #region __Info Implementation

        public string __TableName => "galmeliotransact_operationmasters";

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Descending order on the enum member's name as text, so rows with ids 3, 7 and 5 come
            // back as 7, 5, 3.
            sortList.Add(new Sort(Property.OperationMasterId.ToString(), SortOrder.Desc));
            return sortList;
        }
        public override Select GetQuery()
        {
            return new Select("galmeliotransact_operationmasters")
               .AllColumns();
        }
        #endregion
    }
}
