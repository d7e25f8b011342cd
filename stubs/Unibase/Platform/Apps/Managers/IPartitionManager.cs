using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): the partition tables made for the doc types.</summary>
    public interface IPartitionManager
    {
        Task<SelectResponse<Unibase.Platform.Apps.Infos.PartitionLog>> GetPartitionLogByDocTypeAndPartitionAsync(SelectRequest request, long docTypeId, long partitionId);
        /// <summary>The partition whose date range holds the date (Result null when none does).</summary>
        Task<SelectResponse<Unibase.Platform.Apps.Infos.Partition>> GetPartitionByPartitionDateAsync(SelectRequest request, System.DateTime date);
        Task<ActionResponse> SavePartitionLogAsync(ActionRequest request, Unibase.Platform.Apps.Requests.PartitionLog obj);
        Task<ActionResponse<Unibase.Platform.Apps.Requests.Partition>> SavePartitionAsync(ActionRequest request, Unibase.Platform.Apps.Requests.Partition obj);
    }
}
