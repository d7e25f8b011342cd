using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using AliasManager = Galmelio.TM.Objects.Targets.Infos.AliasManager;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        /// <summary>
        /// The alias manager row that the request's filter selects (CreateCustomerwiseTargetAsync sets
        /// the filter on ContactId before calling).
        /// </summary>
        public async Task<SelectResponse<AliasManager>> GetAliasManagerAsync(SelectRequest srequest)
        {
            return await this.GetSingleAsync<AliasManager>(srequest);
        }
    }
}
