using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// Serial numbers of a whole challan, as the Welvivia serial number action queues them.
    /// </summary>
    internal partial class DcManager
    {
        /// <summary>
        /// Generates the serial numbers of every line of the challan into the branch: the lines
        /// are read by the challan's id and handed to GenerateSerialNosAsync.
        /// </summary>
        public async Task<ActionResponse<Stock>> BravetoGenerateSerialNosAsync(ActionRequest request, long BranchId, long DcId)
        {
            SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var dciteminfo = await GetDcItemsbydcIdAsync(srequest, DcId);
            return await GenerateSerialNosAsync(request, BranchId, DcId, dciteminfo);
        }

        public ActionResponse<Stock> BravetoGenerateSerialNos(ActionRequest request, long BranchId, long DcId) =>
            BravetoGenerateSerialNosAsync(request, BranchId, DcId).GetAwaiter().GetResult();
    }
}
