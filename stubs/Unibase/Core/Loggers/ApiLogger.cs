using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;

namespace Unibase.Core.Loggers
{
    /// <summary>Stand-in (Unibase platform): writes API log entries to unibase_apilogs and gives back
    /// the entry's guid.</summary>
    public class ApiLogger
    {
        public Task<string> LogErrorAsync(ApiLog log, long tenantId) => WriteAsync(log, tenantId, true);

        public Task<string> LogSuccessAsync(ApiLog log, long tenantId) => WriteAsync(log, tenantId, false);

        private static async Task<string> WriteAsync(ApiLog log, long tenantId, bool isError)
        {
            await Db.ExecuteAsync(null,
                "INSERT INTO unibase_apilogs (apiname, iserror, statuscode, refguid, refid, stacktrace, responseobject, requestobject, parentid, tenantid, createddate) " +
                "VALUES (@apiname, @iserror, @statuscode, @refguid, @refid, @stacktrace, @responseobject, @requestobject, @parentid, @tenantid, now())",
                new List<Parameter>
                {
                    new Parameter("apiname", log.ApiName), new Parameter("iserror", isError), new Parameter("statuscode", log.StatusCode),
                    new Parameter("refguid", log.RefGuid), new Parameter("refid", log.RefId), new Parameter("stacktrace", log.StackTrace),
                    new Parameter("responseobject", log.ResponseObject), new Parameter("requestobject", log.RequestObject), new Parameter("parentid", log.ParentId), new Parameter("tenantid", tenantId)
                });
            return log.RefGuid;
        }
    }
}
