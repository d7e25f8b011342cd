/*
 * Carries one work order operation as a data-contract request, with its workstation, resource,
 * time, cost and links to parent operations. It holds no logic and checks nothing.
 */
using System.Runtime.Serialization;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Requests
{
    [DataContract]
    public class WorkOrderOperation : BaseRequest
    {
        [DataMember]
        public long WorkOrderOperationId { get; set; }
        [DataMember]
        public long OperationId{ get; set; }
        [DataMember]
        public string OperationName { get; set; }
        [DataMember]
        public long OrderId { get; set; }
        [DataMember]
        public string WorkStation { get; set; }
        [DataMember]
        public long ResourceId { get; set; }
        /// <summary>
        /// Time is a string paired with the string TimeUnit, so nothing here parses a time or adds
        /// times together.
        /// </summary>
        [DataMember]
        public  string Time { get; set; }
        [DataMember]
        public string TimeUnit { get; set; }
        [DataMember]
        public decimal Cost { get; set; }
        /// <summary>
        /// ParentOperationIds is one string rather than a list, and this type does not parse it or
        /// check it against OperationIndex.
        /// </summary>
        [DataMember]
        public string ParentOperationIds { get; set; }
        [DataMember]
        public int OperationIndex { get; set; }
        [DataMember]
        public long InstalledAppId { get; set; }
        [DataMember]
        public bool IsSaveWorkOrderTask { get; set; }

    }
}
