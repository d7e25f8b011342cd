using System.Threading.Tasks;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;

namespace Unibase.Platform.Automation.Managers
{
    /// <summary>Stand-in (Unibase platform): the automation rules and their executed steps.</summary>
    public interface IRuleManager
    {
        Task<SelectResponse<Infos.Rule>> GetRuleAsync(SelectRequest request, long ruleId);
        SelectResponse<Infos.Rule> GetRule(SelectRequest request, long ruleId);
        Task<SelectResponse<Infos.RuleProvider>> GetRuleProviderAsync(SelectRequest request, long ruleProviderId);
        SelectResponse<Infos.RuleProvider> GetRuleProvider(SelectRequest request, long ruleProviderId);
        Task<System.Data.DataTable> GetExternalReportAsync(SelectRequest request, string refGuid, long externalReportId);
        Task<ActionResponse> _SaveExecutedRuleActionAsync(ActionRequest request, ExecuteAction obj);
        Task<ActionResponse> SaveErrorLogAsync(ActionRequest request, object data, string message, string source, string reference, long referenceId);
    }
}
