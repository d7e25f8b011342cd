using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): runs when a field (such as a stage) of a record changes:
    /// OnChangingAsync before, OnChangedAsync after.</summary>
    public interface IDocPropertyActionProvider
    {
        UniqueKey UniqueId { get; }
        /// <summary>A provider that writes no before-change side lets the change go on.</summary>
        Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(ActionResponse.CreateSuccessResponse("Success"));
        Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj);
    }
}
