/*
 * Serializable request object that carries one operation's data: its order, work station,
 * resource, time with its unit, cost, parent operations and position. All of its members are plain
 * settable properties with no logic beyond what BaseRequest supplies.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;

namespace Galmelio.Transact.Operations.Requests
{
    [Serializable]
    public class Operation : BaseRequest
    {
        public long OperationId { get; set; }
        public string OperationName { get; set; }
        public long OrderId { get; set; }
        public string WorkStation { get; set; }
        public long ResourceId { get; set; }
        public int Time { get; set; }
        public string TimeUnit { get; set; }
        public decimal Cost { get; set; }
        public long InstalledAppId { get; set; }
        public string ParentOperationIds { get; set; }
        public int OperationIndex { get; set; }
        public int WorkOrderOperationId { get; set; }

    }
}
