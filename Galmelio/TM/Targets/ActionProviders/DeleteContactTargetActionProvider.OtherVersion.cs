/*
 * Deletes a contact's link to a target along with the records that depend on it. The contact id
 * and target id come from either the form details or the first selected document. Tasks, call ids
 * and linked deals are then read through the ITargetManager taken from the request session. Each
 * task row is sent as its own delete-task action request, with the queued call-reminder deletions
 * going out first. Every deal that ties the same contact to another target gets a sub-action
 * request, and an audit log entry keyed by the target id is written last.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Galmelio.CRM;
using Unibase.Data;
using Galmelio.TM.Targets.Managers;

namespace Galmelio.TM.Targets.ActionProviders
{
    public partial class DeleteContactTargetActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// This constant is returned as ControllerClass and is also one of the FormUid values the
        /// task query matches, so changing it changes which tasks are found and deleted.
        /// </summary>
        private const string className = "Galmelio.Transact.Providers.ActionProviders.DeleteContactTargetActionProvider";

        public string ControllerClass
        {
            get
            {
                return className;
            }
        }

        public string FormActionName
        {
            get
            {
                return "DeleteContactTarget";
            }
        }

        public string Description
        {
            get
            {
                return "Targets";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.DeleteContactTarget;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            ActionResponse<FormActionResponse> actionResultResponse = new();

            var mypage = providerObject;
            // Every query below goes through this manager with the request's DbContext.
            ITargetManager _manager = GetSession<ITargetManager>(request);

            dynamic expando = new ExpandoObject();
            List<DocParameter> level1Req = new List<DocParameter>();
            // Both ids stay 0 when there are no form details and no selected documents. The
            // queries then run against 0, and the deal branch is skipped because contactId is not
            // positive.
            long contactId = 0;
            long bId = 0;

            if (mypage.FormDetails != null)
            {
                var data = (IDictionary<string, object>)mypage.FormDetails;
                var query = new SelectRequest("ContactId", typeof(long));
                query.Conditions.Add(x => x.Equal(nameof(Galmelio.Storage.CRM.TargetContacts.TargetGalmelioId), data["targets_tasks_tasks_id"]));
                var ddd = _manager.List(query, request.DbContext);
                // The contact id falls back in order: the ContactId stored for the target, then
                // the form's ContactId unless it is "0", then the target id itself. Example: no
                // stored row, no ContactId key and targets_tasks_tasks_id 57 give contactId 57 and
                // bId 57; with ContactId "12" instead, contactId is 12.
                if (ddd == null || ddd.Count == 0)
                {
                    var dContactId = (data.ContainsKey("ContactId")) ? data["ContactId"].ToString() : "0";
                    contactId = dContactId != "0" ? Convert.ToInt64(dContactId) : data["targets_tasks_tasks_id"].ToString().ToLong();
                }
                else
                {
                    contactId = Convert.ToInt64(ddd[0]);
                }
                bId = data["targets_tasks_tasks_id"].ToString().ToLong();
            }
            else if (mypage.SelectedDocs.HasAny())
            {
                // Only the first selected document is used; any further selections are not read.
                var row = mypage.SelectedDocs[0];
                var query = new SelectRequest("ContactId,TargetGalmelioId", typeof(long));
                query.Conditions.Add(x => x.Equal(nameof(Galmelio.Storage.CRM.TargetContacts.Id), row));
                var res = _manager.List(query, request.DbContext);
                // The values arrive in select-list order: index 0 is ContactId and index 1 is
                // TargetGalmelioId.
                contactId = Convert.ToInt64(res[0]);
                bId = Convert.ToInt64(res[1]);
            }

            // Reads each task of the target whose FormUid is this controller or one of the two
            // task controllers, together with its joined task value. The three columns become the
            // task_id, id and value parameters below.
            var query1 = new SelectRequest("tasks.id,targets_tasks_id,tasks_values_value", typeof(long), typeof(long), typeof(string));
            query1.Conditions.AddRange(x => x.Equal(nameof(Galmelio.Core.Storage.Task.TargetId), bId));
            // The flag is set on the TargetId condition just added, before the FormUid condition
            // is appended after it.
            query1.Conditions[query1.Conditions.Count - 1].Properties.CanBeAnd = true;
            query1.Conditions.AddRange(x => x.In(nameof(Galmelio.Core.Storage.Task.FormUid), new List<string>() { className, "TaskController", "AddTaskController" }));
            query1.Joins.Add(x => x.LeftJoinWithSelect(
                typeof(Galmelio.Core.Storage.TasksValues), nameof(Galmelio.Core.Storage.TaskValue.TaskId),
                JoinTableOption.CompleteTable, nameof(Galmelio.Storage.CRM.Deal.SmartViewFieldId),
                Galmelio.Core.Storage.Tables.TaskValueId.ToString(), JoinType.Left));
            var res1 = _manager.List(query1, request.DbContext);

            var query3 = new SelectRequest("ContactId,CallId", typeof(long), typeof(Guid), typeof(String));
            query3.Conditions.Add(x => x.Equal("TargetGalmelioId", bId));

            var resq3 = _manager.List(query3, request.DbContext);
            // Every value of every row returned here is queued as a DeleteCallReminder entry in
            // level1Req. These entries go out with the first task delete request below.
            foreach (var item in resq3)
            {
                foreach (var it in item.Values)
                {
                    level1Req.Add(new DocParameter { ActionCode = "DeleteCallReminder", SubData = new List<DocParameter>() { new DocParameter { Code = "CallId", Value = it } } });
                }
            }

            var query2 = new SelectRequest(GetSmartProperties("DealId", request.DbContext, typeof(long)), typeof(long), typeof(int), typeof(string));
            query2.Conditions.Add(x => x.Equal(nameof(Galmelio.Core.Storage.TasksValues.Value), bId));
            var res2 = _manager.List(query2, request.DbContext);

            if (res1.HasAny())
            {
                foreach (var ids in res1)
                {
                    // Each row's three values are appended to the shared list and sent as one
                    // delete-task request.
                    level1Req.Add(new DocParameter { Code = "task_id", Value = ids[0] });
                    level1Req.Add(new DocParameter { Code = "id", Value = ids[1] });
                    level1Req.Add(new DocParameter { Code = "value", Value = ids[2] });
                    var resp = await SendActionRequest(Actions.DeleteTaskController.Uid, request, level1Req);
                    // Clearing after each send stops rows from piling up, so the second request
                    // carries only the second row's three parameters.
                    level1Req.Clear();
                }
            }

            if (contactId > 0)
            {
                var squery = new SelectRequest("DealId,DealGalmelioId", typeof(long), typeof(long));
                squery.Joins.Add(jn => jn.LeftJoinWithSelect(
                    typeof(Galmelio.Storage.CRM.TargetContacts), nameof(Galmelio.Storage.CRM.Deal.SmartViewFieldId),
                    JoinTableOption.SelectedFields, nameof(Galmelio.Storage.CRM.TargetContacts.TargetId).ToCamelCase(),
                    Unibase.Platform.Core.Tables.TargetId.ToString(), JoinType.Left, null, resultAliases: new[] { "DealId", "DealGalmelioId" }));
                // The negated condition excludes links to this target, and the ContactId condition
                // keeps only this contact. The result is therefore the deals that connect the same
                // contact through other targets.
                squery.Conditions.AddWithNot(x => x.Equal(nameof(Galmelio.Storage.CRM.TargetContacts.TargetGalmelioId), bId));
                squery.Conditions[squery.Conditions.Count - 1].Properties.CanBeAnd = true;
                squery.Conditions.Add(x => x.Equal(nameof(Galmelio.Storage.CRM.TargetContacts.ContactId), contactId));
                var sres = _manager.List(squery, request.DbContext);
                if (sres.HasAny())
                {
                    // These casts unbox, so each column value must be a boxed long; any other
                    // numeric type throws InvalidCastException.
                    long[] dealIds = sres.Select(x => (long)x[0]).ToArray();
                    long[] dealBIds = sres.Select(x => (long)x[1]).ToArray();
                    // dealIds and dealBIds are built from the same rows, so one index pairs each
                    // deal with its Galmelio id.
                    for (int i = 0; i < dealIds.Length; i++)
                    {
                        var pDocParameters = new List<DocParameter>()
                        {
                            new DocParameter(){ Code = "ContactId", Value = contactId},
                            new DocParameter(){ Code = "DealId", Value = dealIds[i]},
                            new DocParameter(){ Code = "DealGalmelioId", Value = dealBIds[i]}
                        };
                        // Sub-action requests are awaited one at a time, in the order the rows
                        // were returned.
                        await SendSubActionRequest("TM-000423", request, pDocParameters);
                    }
                }
            }

            // The audit entry is written after all delete requests, and it is written even when
            // bId is 0.
            await AddAuditLog(Resources.Actions.DeleteContactTarget, request, bId, name: "bulkDelete");

            // The response is returned exactly as it was created at the start; the results of the
            // sent requests are not copied into it.
            return actionResultResponse;
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each read builds a new list that holds only this action's key.
                return (new List<UniqueKey>() { Resources.Actions.DeleteContactTarget });
            }
        }
    }
}
