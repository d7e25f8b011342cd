using Galmelio.Transact.Automation.Entities;
using Unibase.Platform.Managers;
using Unibase.Platform.Web;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
    {
    }
}
