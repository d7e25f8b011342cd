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
