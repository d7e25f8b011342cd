using Galmelio.Transact.Automation.Entities;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
    {
    }
}
