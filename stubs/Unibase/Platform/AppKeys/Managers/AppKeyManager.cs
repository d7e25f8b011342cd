using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.AppKeys.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.AppKeys.Managers
{
    /// <summary>Stand-in (Unibase platform): gives the app key of a unique name, adding the row when
    /// there is none yet.</summary>
    public class AppKeyManager : BaseManager, IAppKeyManager
    {
        public async Task<ActionResponse<AppKey>> GetOrCreateAppKeyAsync(ActionRequest request, string uniqueName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(AppKey.Property.UniqueName.ToString(), uniqueName));
            var found = await GetSingleAsync<AppKey>(srequest);
            if (found.Result != null) return ActionResponse<AppKey>.CreateSuccessResponse("App key", found.Result);
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibase_appkeys", PkColumn = "appkeyid", IsNewEntity = true, IsIdentity = true },
                new Dictionary<string, object> { ["uniquename"] = uniqueName });
            if (saved.Status != ResponseStatus.Success) return ActionResponse<AppKey>.CreateErrorResponse("1", saved.Message);
            return ActionResponse<AppKey>.CreateSuccessResponse("App key created", new AppKey { AppKeyId = System.Convert.ToInt64(saved.PkValue), UniqueName = uniqueName });
        }
    }
}
