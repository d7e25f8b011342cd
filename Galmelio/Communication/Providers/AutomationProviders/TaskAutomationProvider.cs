/*
 * Turns a fired automation rule into one saved task per recipient, all inside a single request
 * transaction. Execute reads its settings from the rule action's generic String/BString slots and
 * fills subject, body and URL from templates using the triggering row's tokens. It then walks
 * rule, rule provider and doc type to find the primary key column, which supplies the task's
 * reference id. GetResultActions and ResultActions both describe the same two outcomes, Approve
 * and Reject, that a task can report back to the automation engine.
 */
using Galmelio.Communications;
using Galmelio.Communications.Enums;
using Galmelio.Communications.Managers;
using Galmelio.Communications.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using Unibase.Dependency;
using Unibase.Platform.Automation.Infos;
using Unibase.Platform.Automation.Managers;
using Unibase.Platform.Automation.Providers;
using Unibase.Platform.Automation.Requests;
using Unibase.Platform.Communications.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Helpers;
using Task = Galmelio.Communications.Requests.Task;

namespace Galmelio.Communication.Providers.AutomationProviders
{
    /// <summary>
    /// Registered as an internal action named "Send Task"; the engine locates the client-side
    /// editor through JsUrl and JsVariableName.
    /// </summary>
    public class TaskAutomationProvider : BaseActionProvider, IActionProvider
    {
        public string ActionName => "Send Task";
        public UniqueKey SystemName => Communications.Resources.AutomationProviders.SendTask;
        /// <summary>
        /// A new Package instance is built on every read of this property.
        /// </summary>
        public Package ClassPackage => new("Galmelio.Communication.Providers.AutomationProviders.TaskAutomationProvider", "Galmelio.Communications");

        /// <summary>
        /// Keys 1 and 2 line up with the Approve and Reject events returned by GetResultActions; a
        /// new dictionary is built on every read.
        /// </summary>
        public Dictionary<int, string> ResultActions => new() { { 1, "Approve" }, { 2, "Reject" } };

        public string JsUrl => "platform/automation/components/actions/actions.task.js";

        public string JsVariableName => "Unibase.Platform.Automation.Components.SendTask";

        public bool IsInternalAction => true;

        public ActionResponse Execute(ActionRequest request, DataRow Tokens, RuleAction ruleActionInfo, List<Listener> Listeners, ActiveRule activeRuleInfo)
        {
            // Managers are resolved from the container on each call rather than held in fields, so
            // each execution gets whatever the container currently provides.
            IRuleManager ruleManager = DependencyConfig.Resolve<IRuleManager>();
            IDocTypeManager docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
            ITaskManager tManager = DependencyConfig.Resolve<ITaskManager>();
            TemplateHelper Template = new();
            // Task saves and the final commit share this transaction, so the tasks for all
            // recipients are committed together.
            using (RequestTransaction rt = request.BeginTransaction())
            {
                SelectRequest SelectRequest = SelectRequest.FromRequest(request);
                string accessguids = ruleActionInfo.String3;
                string subtext = ruleActionInfo.String1;
                long ruleId = ruleActionInfo.RuleId;
                string guid = activeRuleInfo.RefGuId;
                // The default tokens carry the old and new values of the change that fired the
                // rule, so templates can refer to them alongside the row's own columns.
                var defaultTokens = GetDefaultTokens(SelectRequest, request.Identity.TenantId, activeRuleInfo.OldValue, activeRuleInfo.NewValue);
                string subject = Template.GetTemplatedText(SelectRequest, ruleActionInfo.BString1, defaultTokens, Tokens);
                string body = Template.GetTemplatedText(SelectRequest, ruleActionInfo.BString2, defaultTokens, Tokens);
                // Each lookup's Result feeds the next one: the rule gives the provider id, and the
                // provider gives the doc type whose primary key column is read from Tokens.
                var resRule = ruleManager.GetRule(SelectRequest, ruleActionInfo.RuleId);
                var resProvider = ruleManager.GetRuleProvider(SelectRequest, resRule.Result.RuleProviderId);
                var resDoc = docTypeManager.GetDocType(SelectRequest, resProvider.Result.DoctypeId);
                // The cell must hold a boxed long; any other stored type, DBNull included, makes
                // this unboxing cast throw.
                long id = (long)Tokens[resDoc.Result.PrimaryKeyColumn];
                // An empty or missing reference guid leaves Guid.Empty; a non-empty value that is
                // not a valid guid throws FormatException.
                Guid Guid = Guid.Empty; if (!string.IsNullOrEmpty(guid)) Guid = Guid.Parse(guid.ToString());
                string TaskUrl = "";
                if (!string.IsNullOrEmpty(ruleActionInfo.String5))
                    TaskUrl = Template.GetTemplatedText(SelectRequest, ruleActionInfo.String5, defaultTokens, Tokens);
                DateTime? ResTime;
                ResTime = null;
                // MaxResTime is in minutes: a value of 30 gives a deadline 30 minutes after the
                // current UTC time, and 0 means no deadline.
                if (ruleActionInfo.MaxResTime != 0) { ResTime = DateTime.UtcNow.AddMinutes(ruleActionInfo.MaxResTime); } else ResTime = null;
                TaskType taskType = TaskType.Task;
                if (ruleActionInfo.ApproveStageId != 0 && ruleActionInfo.RejectStageId != 0)
                {
                    taskType = TaskType.Todo;
                }

                long ApprovalFormId = 0;
                long ApprovalFormPkId = 0;
                long RejectFormId = 0;
                long RejectFormPkId = 0;
                // BString8 and BString10 hold form ids as literal numbers, while BString9 and
                // BString11 name Tokens columns whose values are the form record ids; any of them
                // left empty stays 0.
                if (!string.IsNullOrEmpty(ruleActionInfo.BString8))
                {
                    ApprovalFormId = Convert.ToInt64(ruleActionInfo.BString8);
                }
                if (!string.IsNullOrEmpty(ruleActionInfo.BString9))
                {
                    ApprovalFormPkId = Convert.ToInt64(Tokens[ruleActionInfo.BString9]);
                }
                if (!string.IsNullOrEmpty(ruleActionInfo.BString10))
                {
                    RejectFormId = Convert.ToInt64(ruleActionInfo.BString10);
                }
                if (!string.IsNullOrEmpty(ruleActionInfo.BString11))
                {
                    RejectFormPkId = Convert.ToInt64(Tokens[ruleActionInfo.BString11]);
                }
                // Points comes from String4 through Convert.ToInt32, so a null string gives 0 and
                // non-numeric text throws.
                Task reqTask = new()
                {
                    TaskId = 0,
                    DueDate = DateTime.UtcNow,
                    TaskType = taskType.ToString(),
                    StartDate = DateTime.UtcNow,
                    AcceptedBy = request.Identity.UserId,
                    AcceptedDate = DateTime.UtcNow,
                    Points = Convert.ToInt32(ruleActionInfo.String4),
                    RuleId = ruleId,
                    TaskStatusId = 1,
                    MaxResTime = ResTime,
                    ApproveStageId = ruleActionInfo.ApproveStageId,
                    RejectStageId = ruleActionInfo.RejectStageId,
                    RuleActionId = ruleActionInfo.RuleActionId,
                    DelayTime = ruleActionInfo.DelayTime,
                    RefId = id.ToString(),
                    Body = body,
                    IsSystemGenerated = true,
                    Subject = subject,
                    RefGuid = Guid.ToString(),
                    TaskUrl = TaskUrl,
                    GroupName = ruleActionInfo.BString3,
                    FromUserId = request.Identity.UserId,
                    ExecutedActionId = ruleActionInfo.ExecuteActionId,
                    InstalledAppId = resProvider.Result.InstalledAppId,
                    ApprovalFormId = ApprovalFormId,
                    ApprovalFormPkId = ApprovalFormPkId,
                    RejectFormId = RejectFormId,
                    RejectFormPkId = RejectFormPkId,
                    ConfirmKeyText = ruleActionInfo.BString12,
                    RejectKeyText = ruleActionInfo.BString13
                };

                // For parent actions, String2 and String3 name token columns: String2 replaces the
                // primary-key RefId, and String3 supplies the parent reference guid.
                if (ruleActionInfo.IsParent)
                {
                    if (!string.IsNullOrEmpty(ruleActionInfo.String2))
                    {
                        reqTask.RefId = Tokens[ruleActionInfo.String2].ToString();
                    }
                    if (!string.IsNullOrEmpty(ruleActionInfo.String3))
                    {
                        reqTask.ParentRefGuid = Tokens[ruleActionInfo.String3].ToString();
                    }
                }
                // The response is "Sent" even when no recipients are found and no task is saved.
                ActionResponse response = ActionResponse.CreateSuccessResponse("Sent");
                List<Recipient> recipients = GetReceipients(SelectRequest, ruleActionInfo, Tokens, Listeners);
                // The same Task object is reused and only AssignedTo changes, so each recipient
                // gets a task with identical content.
                foreach (Recipient receipient in recipients)
                {
                    reqTask.AssignedTo = receipient.ToUserId;
                    tManager.SaveTask(request, reqTask);
                }
                // Commits only when this call opened the transaction; when a caller's transaction
                // is already active, committing is left to that caller.
                if (rt.StartedLocal) request.CommitTransaction();
                return response;
            }
        }

        /// <summary>
        /// Each event has EventTypeId 9 and a SystemName taken from the task result resources,
        /// matching the names in ResultActions.
        /// </summary>
        public List<Event> GetResultActions()
        {
            return new List<Event>() {

                new()
                {
                    EventName = "Approve",
                    SystemName = Communications.Resources.ResultActions.TaskApproved.ToString()
                    , EventTypeId = 9
                },
                 new()
                 {
                     EventName = "Reject",
                     SystemName = Communications.Resources.ResultActions.TaskRejected.ToString()
                     ,EventTypeId = 9
                 }
            };
        }
    }
}
