using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// The transfer account of a branch: the organization and contact that stand for the branch
    /// when a challan or GRN moves stock between branches.
    /// </summary>
    internal partial class DcManager
    {
        public async Task<SelectResponse<TransaferAccounts>> GetTransferAccDetailsAsync(SelectRequest request, long BranchId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq("ta.branchid", BranchId);
            request.Filter(exp);
            return await GetSingleAsync<TransaferAccounts>(request);
        }
    }
}
