using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): runs before (ActionType 1) or after (2) a form is saved.</summary>
    public interface IFormActionProvider
    {
        UniqueKey UniqueId { get; }
        Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject);
    }
}
