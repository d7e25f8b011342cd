using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Requests;

namespace Unibase.Platform.Integrations.Managers
{
    /// <summary>Stand-in (Unibase platform): posts the service's JSON body, with its headers, to
    /// {GALMELIO_INTEGRATIONS}/{service code} (default http://127.0.0.1:5090, this machine) and hands
    /// back the reply's text as Result; a reply that is not 2xx, or no reply, is a failed response. The caller's tenant and
    /// user go along as the X-Tenant-Id and X-User-Id headers.</summary>
    public class IntegratorManager : IIntegratorManager
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string BaseUrl => (Environment.GetEnvironmentVariable("GALMELIO_INTEGRATIONS") ?? "http://127.0.0.1:5090").TrimEnd('/');

        /// <summary>Finds the installed app of the service's AppId and sets the stage of its records
        /// (key column of its table in RecordIds) to MoveToStageId.</summary>
        public async Task<Responses.ProcessResponse> ProcessAsync(BaseRequest request, ExecuteService service)
        {
            var table = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT tablename, primarykeycolumn FROM unibase_installedapps WHERE appid = @appid ORDER BY installedappid LIMIT 1",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("appid", service.AppId) });
            if (table.Rows.Count == 0 || table.Rows[0]["tablename"] is not string tableName || string.IsNullOrEmpty(tableName))
                return new Responses.ProcessResponse { Status = Unibase.Core.Enums.Status.Error, ErrorCode = "404", Message = "The app has no table to move the records in." };
            var pk = table.Rows[0]["primarykeycolumn"] as string;
            if (string.IsNullOrEmpty(pk)) pk = "id";
            var update = new Unibase.Data.Sql.Update(tableName).Value("stageid", service.MoveToStageId)
                .Where(Unibase.Data.Expressions.Exp.In(pk, service.RecordIds ?? new System.Collections.Generic.List<long>()));
            var result = await Unibase.Platform.Managers.BaseManager._repository.ExecuteAsync(request, update);
            if (result.Status == ResponseStatus.Error)
                return new Responses.ProcessResponse { Status = Unibase.Core.Enums.Status.Error, ErrorCode = result.Code, Message = result.Message };
            return new Responses.ProcessResponse { Status = Unibase.Core.Enums.Status.Success, Message = "Success" };
        }

        public async Task<ActionResponse> ExecuteRequestByServiceCodeAsync(BaseRequest request, string serviceCode, ExecuteService service)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/" + Uri.EscapeDataString(serviceCode))
            {
                Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(service?.PayLoad), Encoding.UTF8, "application/json")
            };
            if (service?.Headers != null)
                foreach (var h in service.Headers)
                    message.Headers.TryAddWithoutValidation(h.Key, Convert.ToString(h.Value));
            // The integrator knows the account of the tenant that calls it: the caller's tenant and user go along, as a
            // service that calls the platform back (subscription_createorder) signs in with them.
            if (request?.Identity != null)
            {
                message.Headers.TryAddWithoutValidation("X-Tenant-Id", request.Identity.TenantId.ToString());
                message.Headers.TryAddWithoutValidation("X-User-Id", request.Identity.UserId.ToString());
            }
            try
            {
                using var reply = await Http.SendAsync(message);
                var text = await reply.Content.ReadAsStringAsync();
                if (!reply.IsSuccessStatusCode)
                    return new ActionResponse { Status = ResponseStatus.Failed, Code = ((int)reply.StatusCode).ToString(), Message = text, Result = text };
                return ActionResponse.CreateSuccessResponse("Success", text);
            }
            catch (HttpRequestException ex)
            {
                return ActionResponse.CreateErrorResponse("503", serviceCode + ": " + ex.Message);
            }
        }
    }
}
