using System.Threading.Tasks;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Data;

namespace Unibase.Platform.Automation.Managers
{
    /// <summary>Stand-in (Unibase platform): the automation rules and their executed steps.</summary>
    public interface IRuleManager
    {
        Task<ActionResponse> _SaveExecutedRuleActionAsync(ActionRequest request, ExecuteAction obj);
        Task<ActionResponse> SaveErrorLogAsync(ActionRequest request, object data, string message, string source, string reference, long referenceId);
    }
}
