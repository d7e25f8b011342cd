using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Managers;

namespace Unibase.Platform.DataSources.Managers
{
    /// <summary>Stand-in (Unibase platform): a log header goes to unibase_dataapilogs (new when IsNew or
    /// without a key), each item to unibase_dataapilogitems under the header's key.</summary>
    public class DataApiManager : BaseManager, IDataApiManager
    {
        public async Task<ActionResponse> SaveDataApiLogAsync(ActionRequest request, DataApiLog log)
        {
            long id = KeyOf(log);
            bool isNew = log.IsNew || id == 0;
            var values = new Dictionary<string, object>
            {
                ["apiname"] = log.ApiName, ["apitypeid"] = log.ApiTypeId, ["statuscode"] = log.StatusCode,
                ["totalcount"] = log.TotalCount, ["errorcount"] = log.ErrorCount,
                ["refcolumnname1"] = log.RefColumnName1, ["refcolumnvalue1"] = log.RefColumnValue1,
                ["refcolumnname2"] = log.RefColumnName2, ["refcolumnvalue2"] = log.RefColumnValue2,
            };
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_dataapilogs", PkColumn = "dataapilogid", Id = id, IsNewEntity = isNew, IsIdentity = true }, values);
            // The callers read the log's key from Result.
            if (saved.Status == ResponseStatus.Success) saved.Result = saved.PkValue;
            return saved;
        }

        private static long KeyOf(DataApiLog log) =>
            log.DataApiLogId == null || string.IsNullOrWhiteSpace(log.DataApiLogId.ToString()) ? 0 : System.Convert.ToInt64(log.DataApiLogId);

        public Task<ActionResponse> SaveApiLogItemAsync(ActionRequest request, DataApiLog log)
        {
            var values = new Dictionary<string, object>
            {
                ["dataapilogid"] = KeyOf(log), ["apiname"] = log.ApiName, ["apitypeid"] = log.ApiTypeId,
                ["statuscode"] = log.StatusCode, ["errorcount"] = log.ErrorCount, ["tenantname"] = log.TenantName,
                ["refguid"] = log.RefGuid, ["refid"] = log.RefId,
                ["refcolumnname1"] = log.RefColumnName1, ["refcolumnvalue1"] = log.RefColumnValue1,
                ["refcolumnname2"] = log.RefColumnName2, ["refcolumnvalue2"] = log.RefColumnValue2,
                ["errorcode"] = log.ErrorCode, ["requestobject"] = log.RequestObject,
                ["responseobject"] = log.ResponseObject, ["exceptionmessage"] = log.ExceptionMessage,
                ["innerexception"] = log.InnerException, ["stacktrace"] = log.StackTrace,
            };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_dataapilogitems", PkColumn = "dataapilogitemid", IsNewEntity = true, IsIdentity = true }, values);
        }
    }
}
