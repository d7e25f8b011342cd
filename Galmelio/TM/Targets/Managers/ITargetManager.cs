/*
 * Declares the target manager calls that the providers resolve from the container: breakup dates
 * for a definition and date range, one target definition, and one target provider.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.TM.Targets.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.TM.Targets.Managers
{
    /// <summary>The target manager as the providers reach it through the container.</summary>
    public interface ITargetManager : IManager
    {
        /// <summary>
        /// FromDate, ToDate and BreakupTenureId are passed as strings.
        /// </summary>
        Task<SelectResponse<List<BreakupTenuresDates>>> GetBreakupDatesAsync(SelectRequest srequest, string FromDate, string ToDate, long TargetDefinitionId, string BreakupTenureId);
        Task<SelectResponse<TargetDefinition>> GetTargetDefinitionAsync(SelectRequest srequest, long TargetDefinitionId);
        Task<SelectResponse<TargetProvider>> GetTargetProviderAsync(SelectRequest srequest, long TargetlProviderId);
    }
}
