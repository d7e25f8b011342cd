using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): runs when a field (such as a stage) of a record changes:
    /// OnChangingAsync before, OnChangedAsync after. A provider of the older form gives the synchronous
    /// OnChanging/OnChanged(request, versionguid, oldId, newId) instead; the platform calls those for it.</summary>
    public interface IDocPropertyActionProvider
    {
        UniqueKey UniqueId { get; }
        /// <summary>A provider that writes no before-change side lets the change go on.</summary>
        Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(OnChanging(request, obj.Versionguid, obj.OldId, obj.NewId));
        Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj) =>
            Task.FromResult(OnChanged(request, obj.Versionguid, obj.OldId, obj.NewId));

        /// <summary>The older, synchronous forms; one that a provider does not give has nothing to do.</summary>
        ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId) =>
            ActionResponse.CreateSuccessResponse("Success");
        ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId) =>
            ActionResponse.CreateSuccessResponse("Success");
    }
}
