/*
 * Describes one step of a bill of materials production template: the operation master it uses, the
 * employee who performs it, its workstation, time and cost, and its position among the template's
 * steps. GetQuery starts from the operations table and inner-joins employees, operation masters
 * and production templates, taking the operation name from the master, the resource name from the
 * employee's first name and BomItemId from the template. Lists are ordered by operationindex
 * ascending.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Operations.Infos
{
    public class Operation : BaseInfo, IInfo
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
            OperationName,
            BomItemName,
            BomTemplateId,
            BoMItemId // ItemManager filters operations by it
        }

        public long OperationId { get; set; }
        public long BomItemId { get; set; }
        public string BomItemName { get; set; }
        public long OperationMasterId { get; set; }
        public string WorkStation { get; set; }
        public string WorkStationNames { get; set; }
        public decimal CostPerHour { get; set; }
        public string Time { get; set; }
        public decimal Cost { get; set; }
        public long ResourceId { get; set; }
         public string ResourceName { get; set; }
        public string OperationName { get; set; }
        /// <summary>
        /// Read as stored text from op.parentoperationids; this class neither splits nor checks it.
        /// </summary>
        public string ParentOperationIds { get; set; }
        public int OperationIndex { get; set; }
        public long BomTemplateId { get; set; }
        #endregion

        #region __Info Implementation

        public string __TableName => "galmeliotransact_operations";

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Uses a literal column name because Property has no OperationIndex member; steps come
            // back lowest index first.
            sortList.Add(new Sort("operationindex", SortOrder.Asc));
            return sortList;
        }
        public override Select GetQuery()
        {
            string[] selectCols = new string[]
            {
                "op.operationid",
                "pt.bomitemid",
                "op.operationmasterid",
                "op.workstation",
                "op.costperhour",
                "op.time",
                "op.cost",
                "op.resourceid",
                "emp.firstname as resourcename",
                "op.workstation_text as workstationnames",
                "om.operationname",
                "op.parentoperationids",
                "op.operationindex",
                "op.bomtemplateid"
            };

            // All joins are inner, so an operation whose resource id matches no employee, or whose
            // master or template row is missing, is left out of the result entirely.
            Select select = new Select("galmeliotransact_operations op")
                .Columns(selectCols)
                .InnerJoin("galmeliocrm_employees emp", Exp.EqColumns("emp.employeeid", "op.resourceid"))
                .InnerJoin("galmeliotransact_operationmasters om", Exp.EqColumns("op.operationmasterid", "om.operationmasterid"))
                .InnerJoin("galmeliotransact_productiontemplate pt", Exp.EqColumns("pt.bomtemplateid", "op.bomtemplateid"));

            return select;
        }
        #endregion
    }
}
