using System;
using Unibase.Platform.Data;

namespace Unibase.Platform.Automation.Requests
{
    /// <summary>Stand-in (Unibase platform): one executed step of an automation rule. The platform
    /// raises OnExecutedAction after it runs a step, so the parts can record what the step produced.</summary>
    public class ExecuteAction
    {
        public static event Action<ActionRequest, ExecuteAction> OnExecutedAction;

        public string ExecuteActionId { get; set; }
        public string ActionTypeName { get; set; }
        public long ReminderCount { get; set; }

        /// <summary>Runs the handlers the parts hooked, as the rule engine does after a step.</summary>
        public static void Executed(ActionRequest request, ExecuteAction action) => OnExecutedAction?.Invoke(request, action);
    }
}
