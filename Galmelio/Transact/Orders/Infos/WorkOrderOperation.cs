/*
 * Reads work order operations together with their order number, operation name, parent operation
 * ids, production template, resource contact name and workstation branch names. GetQuery joins the
 * operation rows to those tables and computes the workstation names with a correlated subquery.
 * GetDefaultSort orders by operation id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using Unibase.Data.Sorting;

// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class WorkOrderOperation : BaseInfo, IInfo
    {
        public long WorkOrderOperationId { get; set; }

        public long OperationId { get; set; }

        public long OrderId { get; set; }

        /// <summary>
        /// Pipe-separated branch ids, such as '4|9'; WorkStationNames holds the matching branch
        /// names.
        /// </summary>
        public string WorkStation { get; set; }

        public long ResourceId { get; set; }

        public string Time { get; set; }

        public string TimeUnit { get; set; }

        public decimal Cost { get; set; }

        public string OperationName { get; set; }

        public string ResourceName { get; set; }

        public string WorkStationNames { get; set; }

        public string OrderNo { get; set; }

        public string ParentOperationIds { get; set; }

        public int OperationIndex { get; set; }

        public DateTime ActualStartDate { get; set; }

        public DateTime ActualEndDate { get; set; }

        public long BomTemplateId { get; set; }

        public string Template { get; set; }

        public string __TableName => "galmeliotransact_workorderoperations";

        public override Select GetQuery()
        {
            // All joins are inner, so an operation is left out when its order, operation,
            // operation master, production template or resource contact row is missing. For a
            // workstation of '4|9', the subquery splits the text into '4' and '9', compares each
            // branch id cast to text against them, and joins the matched alias names with '|'.
            // Branches without an address row are skipped. string_agg has no ORDER BY, so the name
            // order need not follow the id order. A null workstation, or one with no match, gives
            // null.
            var qry = new Select(@"galmeliotransact_workorderoperations wop")
            .InnerJoin("galmeliotransact_orders o", Exp.EqColumns("wop.OrderId", "o.OrderId"))
            .InnerJoin("galmeliotransact_operations op", Exp.EqColumns("wop.OperationId", "op.OperationId"))
            .InnerJoin("galmeliotransact_operationmasters om", Exp.EqColumns("op.OperationMasterId", "om.OperationMasterId"))
            .InnerJoin("galmeliotransact_productiontemplate pt", Exp.EqColumns("pt.BomTemplateId", "op.BomTemplateId"))
            .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("wop.ResourceId", "c.ContactId"))
           
            .Columns("wop.workorderoperationid, wop.operationid, wop.operationindex, wop.orderid, wop.workstation, wop.resourceid, wop.time, wop.timeunit, wop.cost, wop.actualstartdate, wop.actualenddate, o.orderno, om.operationname, op.ParentOperationIds, c.contactname as resourcename, pt.BomTemplateId, pt.template, " +
            "(select string_agg(branchname,'|') as Names from (select b.branchid, c.aliasname as branchname from galmeliocrm_branches b inner join galmeliocrm_contactaddress c on c.contactaddressid=b.branchid)q where cast(branchid as text) = ANY(string_to_array(wop.workstation, '|'))) AS workstationnames"
            );
            return qry;
        }

        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            // The enum member's name, WorkOrderOperationId, is used as the sort column.
            sort.Add(new Sort(Property.WorkOrderOperationId.ToString()));

            return sort;
        }

        public enum Property
        {
            WorkOrderOperationId,
            OrderId
        }
    }
}
