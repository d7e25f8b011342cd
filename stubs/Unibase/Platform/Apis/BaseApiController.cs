using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apis
{
    /// <summary>Stand-in (Unibase platform): base of the parts' API controllers. Sign-in is the host's
    /// stand-in: the request names its user and tenant (X-User-Id, X-Tenant-Id, X-User-Name headers, or
    /// user/tenant/username in the query); a request that names no user has no identity.</summary>
    public class BaseApiController : ControllerBase
    {
        private string Read(string header, string query)
        {
            var value = Request.Headers[header].ToString();
            return string.IsNullOrEmpty(value) ? (string)Request.Query[query] : value;
        }

        /// <summary>The action request of the signed-in caller; null when the request names no user.</summary>
        protected Task<ActionRequest> GetActionRequestAsync()
        {
            var user = Read("X-User-Id", "user");
            if (string.IsNullOrEmpty(user) || !long.TryParse(user, out var userId)) return Task.FromResult<ActionRequest>(null);
            long.TryParse(Read("X-Tenant-Id", "tenant") ?? "1", out var tenantId);
            var identity = AppIdentity.Create(userId, tenantId == 0 ? 1 : tenantId, Read("X-User-Name", "username") ?? "user");
            return Task.FromResult(new ActionRequest { Identity = identity });
        }

        protected ActionResponse GetUnAuthorizeActionResponse()
        {
            Response.StatusCode = 401;
            return ActionResponse.CreateErrorResponse("401", "Unauthorized");
        }
    }
}
