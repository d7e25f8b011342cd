using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the field change providers, with a manager's data access;
    /// a provider overrides the side it handles, the other lets the change go on.</summary>
    public class BaseDocPropertyActionProvider : BaseManager
    {
        public virtual Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(ActionResponse.CreateSuccessResponse("Success"));

        public virtual Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(ActionResponse.CreateSuccessResponse("Success"));
    }
}
