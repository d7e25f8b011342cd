using System.Collections.Generic;
using Unibase.Platform.Automation.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Automation.Providers
{
    /// <summary>Stand-in (Unibase platform): an action a rule can run (send mail, create task, ...).</summary>
    public interface IActionProvider
    {
        string ActionName { get; }
        UniqueKey SystemName { get; }
        Package ClassPackage { get; }
        Dictionary<int, string> ResultActions { get; }
        string JsUrl { get; }
        string JsVariableName { get; }
        bool IsInternalAction { get; }
        List<Event> GetResultActions();
    }
}
