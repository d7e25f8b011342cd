/*
 * Holds one row of the galmeliotransact_operations table: ids tying an operation to a BOM item, an
 * operation master and a resource, plus workstation, hourly cost, time and cost. It also gives the
 * table name and a default sort.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using System.Data.Common;
using Unibase.Data;
using System.Data.SqlClient;

namespace Galmelio.Transact.Modules.Operations
{
    public class Operations : BaseInfo, IInfo
    {
        public long OperationId { get; set; }
        public long BomItemId { get; set; }
        public long OperationMasterId { get; set; }
        public string WorkStation { get; set; }
        public decimal CostPerHour { get; set; }
        public string Time { get; set; }
        public decimal Cost { get; set; }
        public long ResourceId { get; set; }
        /// <summary>
        /// The enum members match the properties above one-to-one, in the same order.
        /// </summary>
        public enum Property
        {
            OperationId,
            BomItemId,
            OperationMasterId,
            WorkStation,
            CostPerHour,
            Time,
            Cost,
            ResourceId
        }
        public string __TableName => "galmeliotransact_operations";
    


        
        public SortList GetDefaultSort()
        {
            // Each call builds a new list holding one ascending sort on the id column.
            SortList defaultSort = new SortList();
            defaultSort.Add(new Sort("Operationid", SortOrder.ASC));
            return defaultSort;
        }
    }
}
