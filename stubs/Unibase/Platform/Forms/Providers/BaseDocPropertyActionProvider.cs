using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the field change providers, with a manager's data access;
    /// a provider overrides the side it handles. A side it does not override runs the provider's older,
    /// synchronous form of it (OnChanging/OnChanged(request, versionguid, oldId, newId)) when it gives one,
    /// else lets the change go on.</summary>
    public class BaseDocPropertyActionProvider : BaseManager
    {
        public virtual Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(OlderForm("OnChanging", request, obj));

        public virtual Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(OlderForm("OnChanged", request, obj));

        private ActionResponse OlderForm(string name, ActionRequest request, DocPropertyActionObj obj)
        {
            var method = GetType().GetMethod(name, new[] { typeof(ActionRequest), typeof(string), typeof(long), typeof(long) });
            if (method == null || method.DeclaringType == typeof(BaseDocPropertyActionProvider))
                return ActionResponse.CreateSuccessResponse("Success");
            return (ActionResponse)method.Invoke(this, new object[] { request, obj.Versionguid, obj.OldId, obj.NewId });
        }
    }
}
