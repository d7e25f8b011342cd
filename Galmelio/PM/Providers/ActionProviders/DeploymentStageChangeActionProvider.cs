/*
 * Moves unibasecommunications_tasks rows from one stage to another as a form action. ExecuteAsync
 * reads the from-stage, to-stage, milestone and date from the deployment-log document parameter in
 * the request, moves the date to the end of that day, and sets the stageid of matching tasks. With
 * milestone 0 it updates by stage and date directly; otherwise it first selects matching task ids
 * through a join and updates by id. When the two stages are equal nothing is written, and a
 * success response is returned either way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;


namespace Galmelio.PM.Providers.ActionProviders
{
    internal class DeploymentStageChangeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "DeploymentStageChange";
        public string Description => "DeploymentStageChange ActionProvider";
        public UniqueKey UniqueId => Resources.Actions.DeploymentStageChange;
        public int ActionType => 2;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            List<DocParameter> autosaveDocs = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _requestObject = requestObject as IDictionary<string, dynamic>;
            List<DocParameter> _DocParameters = _requestObject["DocParameters"];
            var _autosaveObject = _requestObject["RequestObj"] as IDictionary<string, dynamic>;
            // The doc type is lower-cased before comparing, so any casing of the deployment-log
            // type matches; the first match in the list is used.
            var parentParameter = _DocParameters.Find(x => (string)x.DocType.ToLower() == "unibasecommunications_deploymentlogs");
            dynamic paramsData = (IDictionary<string, dynamic>)parentParameter.Parameters;
            // Each value is turned into a string and then converted to Int64, so both numbers and
            // numeric strings are accepted; a missing key or non-numeric text throws here.
            dynamic stageid = Convert.ChangeType(paramsData["fromstageid"].ToString(), Type.GetType("System.Int64"));
            dynamic tostageid = Convert.ChangeType(paramsData["tostageid"].ToString(), Type.GetType("System.Int64"));
            dynamic milestoneid = Convert.ChangeType(paramsData["milestoneid"].ToString(), Type.GetType("System.Int64"));
            dynamic _ID = 0;
            DateTime _date = Convert.ToDateTime(paramsData["date"].ToString());
            var _tasks = new Dictionary<string, dynamic>();
            long[] ids = new long[] { stageid };
            // Keeps the day but sets the time to 23:59:59, so for a date at 10:30 the <=
            // comparisons still include tasks updated later that same day.
            var dateTime = new DateTime(_date.Year, _date.Month, _date.Day, 23, 59, 59);
            var update = new Update("unibasecommunications_tasks");
            // Both update branches use this single value, stageid = tostageid.
            _tasks.Add("stageid", tostageid);
            // A milestone id of 0 means no milestone filter: every task in the from-stage whose
            // StageUpdatedDate is on or before the cutoff is moved.
            if (stageid != tostageid && milestoneid == 0)
            {
                update.Values(_tasks).Where(Exp.In("stageid", ids) & Exp.Le("StageUpdatedDate", dateTime));
                var actionRes = await _repository.ExecuteAsync(request, update);
            }
            else if (stageid != tostageid)
            {
                // The milestone is read by joining to galmeliopm_tasks, so only tasks with a PM
                // row for that milestone are selected.
                var _stageSearchQuery = @"select * from unibasecommunications_tasks t inner join galmeliopm_tasks pt on pt.pmtaskid = t.taskid where stageid=@stageid and  milestoneid =@milestoneid and stageupdateddate <=@stageupdateddate";
                List<Parameter> _stageParameters = new List<Parameter>();
                _stageParameters.Add(new Parameter("milestoneid", milestoneid));
                _stageParameters.Add(new Parameter("stageid", stageid));
                _stageParameters.Add(new Parameter("stageupdateddate", dateTime));
                var dt = await GetDataTableAsync(selectRequest, _stageSearchQuery, _stageParameters);
                int count = dt.Rows.Count;
                // The array starts with one element and is then resized to the row count, so it is
                // empty when no rows match, and otherwise the loop below overwrites every slot.
                long[] _ids = new long[] { _ID };
                Array.Resize(ref _ids, count);
                for (int exp = 0; exp < dt.Rows.Count; exp++)
                {
                    // The join makes pmtaskid equal to taskid, so these ids identify the same
                    // unibasecommunications_tasks rows in the update below.
                    _ID = dt.Rows[exp]["pmtaskid"];
                    _ids[exp] = _ID;
                }
                // Stage, milestone and date were already applied by the query, so the update only
                // filters on the collected task ids.
                update.Values(_tasks).Where(Exp.In("taskid", _ids));
                var actionRes = await _repository.ExecuteAsync(request, update);
            }
            var formResponse = new FormActionResponse();

            // The response carries the incoming request object and the default PK value; the
            // updates above do not change either of them.
            formResponse.Obj = _requestObject as ExpandoObject;
            formResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formResponse);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
