using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): reads and writes unibase_partitionlogs.</summary>
    public class PartitionManager : BaseManager, IPartitionManager
    {
        public Task<SelectResponse<Unibase.Platform.Apps.Infos.PartitionLog>> GetPartitionLogByDocTypeAndPartitionAsync(SelectRequest request, long docTypeId, long partitionId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("doctypeid", docTypeId) & Exp.Eq("partitionid", partitionId));
            return GetSingleAsync<Unibase.Platform.Apps.Infos.PartitionLog>(srequest);
        }

        /// <summary>Adds the partition (a new id when PartitionId is 0) or rewrites its row; the
        /// answer carries it with its id.</summary>
        public Task<SelectResponse<Unibase.Platform.Apps.Infos.Partition>> GetPartitionByPartitionDateAsync(SelectRequest request, System.DateTime date)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Le("fromdate", date) & Unibase.Data.Expressions.Exp.Ge("todate", date));
            return GetSingleAsync<Unibase.Platform.Apps.Infos.Partition>(srequest);
        }

        public async Task<ActionResponse<Unibase.Platform.Apps.Requests.Partition>> SavePartitionAsync(ActionRequest request, Unibase.Platform.Apps.Requests.Partition obj)
        {
            var values = new Dictionary<string, object>
            {
                { "partitionname", obj.PartitionName }, { "fromdate", obj.FromDate }, { "todate", obj.ToDate }, { "refid", obj.RefId }
            };
            bool isNew = obj.PartitionId == 0;
            if (!isNew)
            {
                var exists = await GetDataTableAsync(request, "SELECT partitionid FROM unibase_partitions WHERE partitionid = @partitionid",
                    new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("partitionid", obj.PartitionId) });
                if (exists.Rows.Count == 0) { isNew = true; values["partitionid"] = obj.PartitionId; }
            }
            var options = new EntityOptions { IsNewEntity = isNew, IsIdentity = obj.PartitionId == 0, Id = obj.PartitionId, TableName = "unibase_partitions", PkColumn = "partitionid" };
            var saved = await _repository.SaveAsync(request, options, values);
            if (saved.Status == ResponseStatus.Error) return ActionResponse<Unibase.Platform.Apps.Requests.Partition>.CreateErrorResponse(saved.Code, saved.Message);
            obj.PartitionId = System.Convert.ToInt64(saved.PkValue);
            return ActionResponse<Unibase.Platform.Apps.Requests.Partition>.CreateSuccessResponse("Partition saved", obj);
        }

        public Task<ActionResponse> SavePartitionLogAsync(ActionRequest request, Unibase.Platform.Apps.Requests.PartitionLog obj)
        {
            var options = new EntityOptions { IsNewEntity = obj.PartitionLogId == 0, IsIdentity = true, Id = obj.PartitionLogId, TableName = "unibase_partitionlogs", PkColumn = "partitionlogid" };
            return _repository.SaveAsync(request, options, new Dictionary<string, object>
            {
                { "partitionid", obj.PartitionId }, { "doctypeid", obj.DocTypeId }, { "partitiontablename", obj.PartitionTableName }
            });
        }
    }
}
