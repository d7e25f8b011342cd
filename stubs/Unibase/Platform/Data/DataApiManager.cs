using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): writes each call log as a row of unibase_dataapilogs.</summary>
    public class DataApiManager : IDataApiManager
    {
        public async Task<ActionResponse> SaveApiLogItemAsync(ActionRequest request, DataApiLog log)
        {
            var parameters = new List<Parameter>
            {
                new Parameter("@dataapilogid", log.DataApiLogId),
                new Parameter("@refid", log.RefId),
                new Parameter("@statuscode", log.StatusCode),
                new Parameter("@exceptionmessage", log.ExceptionMessage),
                new Parameter("@stacktrace", log.StackTrace),
                new Parameter("@innerexception", log.InnerException),
                new Parameter("@tenantid", request.Identity?.TenantId ?? 0)
            };
            var count = await Db.ExecuteAsync(request.Connection,
                "INSERT INTO unibase_dataapilogs (dataapilogid, refid, statuscode, exceptionmessage, stacktrace, innerexception, tenantid, createddate) " +
                "VALUES (@dataapilogid, @refid, @statuscode, @exceptionmessage, @stacktrace, @innerexception, @tenantid, now())", parameters);
            return ActionResponse.CreateSuccessResponse("Saved", count);
        }
    }
}
