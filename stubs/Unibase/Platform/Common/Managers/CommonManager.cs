using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_connectedtenants.</summary>
    public class CommonManager : BaseManager, ICommonManager
    {
        /// <summary>The tenant's connection to its parent tenant; Result is null for a tenant of its own.</summary>
        public Task<SelectResponse<ConnectedTenant>> GetConnectedTenantAsync(SelectRequest request, long tenantId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tenantid", tenantId));
            return GetSingleAsync<ConnectedTenant>(srequest);
        }

        /// <summary>The child tenants are the rows of unibase_connectedtenants whose parent is the request's
        /// tenant; each runs with its admin identity. The answer is a failure when any child's run failed.</summary>
        public async Task<ActionResponse> ExecuteForAllChildTenantsAsync<TInput, TResult>(System.Func<ActionRequest, TInput, Task<ActionResponse<TResult>>> work, ActionRequest request, TInput input, string name)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("parenttenantid", request.Identity.TenantId));
            var children = await GetListAsync<ConnectedTenant>(srequest);
            var users = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
            var failed = new List<string>();
            foreach (var child in children.Result ?? new List<ConnectedTenant>())
            {
                var childRequest = new ActionRequest { Identity = await users.GenerateAdminAuthenticationAsync(child.TenantId) };
                var result = await work(childRequest, input);
                if (result != null && result.Status != ResponseStatus.Success) failed.Add(child.TenantId + ": " + result.Message);
            }
            return failed.Count == 0 ? ActionResponse.CreateSuccessResponse(name + " done for " + (children.Result?.Count ?? 0) + " tenants")
                : ActionResponse.CreateErrorResponse("1", name + " failed for " + string.Join("; ", failed));
        }

        /// <summary>The tenants the user (by unibase id) may enter.</summary>
        public Task<SelectResponse<List<UserTenant>>> GetUserTenantsAsync(SelectRequest request, string unibaseId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("unibaseid", unibaseId));
            return GetListAsync<UserTenant>(srequest);
        }

        /// <summary>Adds (key 0) or updates the user's access to a tenant.</summary>
        public Task<ActionResponse> SaveUserTenantAsync(ActionRequest request, Requests.UserTenant userTenant)
        {
            var values = new Dictionary<string, object>
            {
                ["tenantid"] = userTenant.TenantId, ["unibaseid"] = userTenant.UnibaseId, ["statusid"] = userTenant.StatusId,
                ["isdefault"] = userTenant.IsDefault, ["totaltickets"] = userTenant.TotalTickets, ["totalanswered"] = userTenant.TotalAnswered,
                ["pendingtickets"] = userTenant.PendingTickets, ["autologin"] = userTenant.AutoLogin
            };
            var options = new EntityOptions { TableName = "unibasecmn_usertenants", PkColumn = "usertenantid", Id = userTenant.UserTenantId, IsNewEntity = userTenant.UserTenantId == 0, IsIdentity = true };
            return _repository.SaveAsync(request, options, values);
        }

        /// <summary>Adds (key 0) or updates a tenant's connection to its parent tenant.</summary>
        public Task<ActionResponse> SaveConnectedTenantAsync(ActionRequest request, Requests.ConnectedTenant connectedTenant)
        {
            var values = new Dictionary<string, object>
            {
                ["parenttenantid"] = connectedTenant.ParentTenantId, ["childtenantid"] = connectedTenant.ChildTenantId, ["lobs"] = connectedTenant.Lobs,
                ["portals"] = connectedTenant.Portals, ["statusid"] = connectedTenant.StatusId, ["supportenabled"] = connectedTenant.SupportEnabled,
                ["supportname"] = connectedTenant.SupportName
            };
            var options = new EntityOptions { TableName = "unibase_connectedtenants", PkColumn = "connectedtenantid", Id = connectedTenant.ConnectedTenantId, IsNewEntity = connectedTenant.ConnectedTenantId == 0, IsIdentity = true };
            return _repository.SaveAsync(request, options, values);
        }

        /// <summary>The user's (by unibase id) access to the tenant; Result is null when there is none.</summary>
        public Task<SelectResponse<UserTenant>> GetUserTenantAsync(SelectRequest request, long tenantId, string unibaseId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("tenantid", tenantId) & Exp.Eq("unibaseid", unibaseId));
            return GetSingleAsync<UserTenant>(srequest);
        }

        /// <summary>The tenant of that name (unibase_tenants); Result is null when there is none.</summary>
        public async Task<SelectResponse<Tenant>> GetTenantByNameAsync(SelectRequest request, string tenantName)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibase_tenants").Where(Exp.Eq("tenantname", tenantName)));
            return new SelectResponse<Tenant> { Result = dt.Rows.Count == 0 ? null : RowMapper.Map<Tenant>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }

        /// <summary>The first prepared tenant whose allocation flag is the one given (false: one free to hand out); null when none.</summary>
        public async Task<SelectResponse<Tenant>> GetAllocateTenantAsync(SelectRequest request, bool isAllocated)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibase_tenants").Where(Exp.Eq("isallocated", isAllocated) & Exp.Eq("statusid", 1)).OrderBy("tenantid"));
            return new SelectResponse<Tenant> { Result = dt.Rows.Count == 0 ? null : RowMapper.Map<Tenant>(dt.Rows[0]), TotalRecords = dt.Rows.Count };
        }

        /// <summary>Hands the first free tenant to the user: registers the user (unibasecmn_users) with that tenant as
        /// its default, names the tenant after the organisation and marks it allocated; an error when no tenant is free.</summary>
        public async Task<ActionResponse> AllocateEmptyTenantAsync(ActionRequest request, Requests.RegisterTenantUser user)
        {
            var free = await GetAllocateTenantAsync(SelectRequest.FromRequest(request), false);
            if (free.Result == null) return ActionResponse.CreateErrorResponse("404", "No tenant is free to allocate");
            long tenantId = free.Result.TenantId;
            string unibaseId = System.Guid.NewGuid().ToString();
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["username"] = user.UserName, ["emailaddress"] = user.Email, ["phonenumber"] = user.ContactNumber,
                ["unibaseid"] = unibaseId, ["defaulttenantid"] = tenantId
            };
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_users", PkColumn = "userid", IsNewEntity = true, IsIdentity = true }, values);
            if (saved.Status != ResponseStatus.Success) return saved;
            await ExecuteAsync(request, "UPDATE unibase_tenants SET tenantname = @tenantname, unibaseid = @unibaseid, isallocated = true WHERE tenantid = @tenantid",
                new System.Collections.Generic.List<Unibase.Data.Parameter> { new("tenantname", user.TenantName), new("unibaseid", unibaseId), new("tenantid", tenantId) });
            user.TenantId = tenantId;
            return ActionResponse.CreateSuccessResponse("Tenant allocated", tenantId);
        }

        /// <summary>The setting of the request's tenant under the key (unibase_settings); null when none is stored.</summary>
        public async Task<SelectResponse<Infos.Setting>> GetSettingByKeyAsync(SelectRequest request, string settingKey)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibase_settings").Where(Exp.Eq("tenantid", request.Identity.TenantId) & Exp.Eq("settingname", settingKey)));
            var setting = dt.Rows.Count == 0 ? null : RowMapper.Map<Infos.Setting>(dt.Rows[0]);
            if (setting != null) setting.SettingKey = settingKey;
            return new SelectResponse<Infos.Setting> { Result = setting, TotalRecords = dt.Rows.Count };
        }

        public async Task<bool> IsSkipMobileNumberValidationEnabled(SelectRequest request, long tenantId)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibase_settings").Where(Exp.Eq("tenantid", tenantId) & Exp.Eq("settingname", "SkipMobileNumberValidation")));
            if (dt.Rows.Count == 0) return false;
            var value = System.Convert.ToString(dt.Rows[0]["settingvalue"]);
            return value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
