/*
 * Runs as a form action with ActionType 1, applied to Support.Actions.TicketGroup, that links a
 * task to a ticket. ExecuteAsync reads "taskid" and "ticketid" from the request object, which it
 * treats as a string-keyed dictionary. It writes the ticket id onto the matching row of
 * unibasecommunications_tasks through the inherited repository. It then returns a success response
 * carrying the request object and the provider's default primary key value.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Support;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.PM.Providers.ActionProviders
{
    public class AssignTaskPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.AssignTaskPreActionProvider";

        public string FormActionName => "Assign TaskPreActionProvider";

        public string Description => "AssignTaskPreActionProvider";

        /// <summary>
        /// Support resolves to the Galmelio.Support namespace. This key must stay equal to
        /// Actions.AssignTaskPreActionProvider for the provider to be found under it.
        /// </summary>
        public UniqueKey UniqueId => Support.Actions.AssignTaskPreActionProvider;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idvalue = providerObject.IdValue;
            var tmprequestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // When RequestObject is not an IDictionary<string, object>, this yields null and the
            // key lookups below throw.
            var requestObject = tmprequestObject as IDictionary<string, object>;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Each value is converted through its string form, so a boxed "42" or 42 both become
            // 42; a missing key, a null value or non-numeric text throws before any update runs.
            long taskid = System.Convert.ToInt64(requestObject["taskid"].ToString());
            long ticketid = System.Convert.ToInt64(requestObject["ticketid"].ToString());
            var Taskupdate = new Update("unibasecommunications_tasks");
            Dictionary<string, object> TaskParameter = new Dictionary<string, object>();
            TaskParameter.Add("ticketid", ticketid);
            // Sets only the ticketid column, on rows whose taskid matches; taskid 7 with ticketid
            // 12 gives every row with taskid 7 ticketid 12.
            Taskupdate.Values(TaskParameter)
            .Where(Exp.Eq("taskid", taskid));
            var ticketresponse = await _repository.ExecuteAsync(request, Taskupdate);
            FormActionResponse returnresponce = new FormActionResponse();
            // Null when the request object is a dictionary of another type than ExpandoObject.
            returnresponce.Obj = requestObject as ExpandoObject;
            returnresponce.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponce);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                    Support.Actions.TicketGroup
                };
            }
        }
    }
}
