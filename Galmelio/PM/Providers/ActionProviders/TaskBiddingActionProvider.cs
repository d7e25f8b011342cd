/*
 * Checks a task bid submission and passes the form data back when it is acceptable. ExecuteAsync
 * reads the dates, bid id, task id and user id from the request object. It rejects a start date
 * after the end date. It then finds the "Open" stage of the user-story task app and rejects the
 * bid if the task is in another stage, or if the user already has a bid on the task and this one
 * is new. On success it blanks remoteid and returns the request object with the default primary
 * key.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Infos;
using Unibase.Dependency;

using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using System.Linq.Expressions;
using Unibase.Platform.Apps.Managers;



using static Galmelio.PM.Resources;

using Microsoft.VisualBasic;

using System.Xml;

namespace Galmelio.PM.Providers.ActionProviders
{
    class TaskBiddingActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "TaskBiddingActionProvider"; }
        }

        public string Description
        {
            get { return "TaskBidding ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.TaskBidding; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        /// <summary>
        /// Every dictionary key read below must be present, because a missing key throws
        /// KeyNotFoundException before any check runs.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region Initialize

            Object IdValue = providerObject.IdValue; 

            ExpandoObject _requestObject = providerObject.RequestObject;

            List<DocParameter> _actionSpecificParams = providerObject.DocParametersList; 

            Int64 defaultPKValue = providerObject.DefaultPKValue; 

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

            SelectRequest srequest = SelectRequest.FromRequest(request);

            IDictionary<string, object> dictObj = _requestObject;

            #endregion

            #region Validation
            DateTime _startDate = Convert.ToDateTime(Convert.ToString(dictObj["startdate"]));
            DateTime _endDate = Convert.ToDateTime(Convert.ToString(dictObj["enddate"]));
            // A biddingid of 0 marks a new bid. Any other value lets an existing bid through the
            // duplicate check further down.
            long _biddingId = Convert.ToInt64(Convert.ToString(dictObj["biddingid"]));
            long _taskId = Convert.ToInt64(Convert.ToString(dictObj["taskid"]));
            long _userId = Convert.ToInt64(Convert.ToString(dictObj["remoteid"]));

            // Only a strictly later start is rejected, so a bid that starts and ends on the same
            // date passes.
            if (_startDate > _endDate)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "End date is less than the Start date.");



            // Fetches this user's existing bids on the task. The result is used only by the
            // duplicate check inside the stage block.
            Exp _exp = Exp.Eq("taskid", _taskId) & Exp.Eq("createdby", _userId);

            Select _select = new Select("galmeliopm_biddings").AllColumns().Where(_exp);

            DataTable dt = await GetDataTableAsync(srequest, _select, _select.GetParameters(SqlDialect.Default()));

            SelectResponse<InstalledApp> _userStoryTaskAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Communication_UserstoryTask_App_UserstoryTask");
            SelectResponse<Stage> _stageInfo = await stageManager.GetStageAsync(srequest, _userStoryTaskAppInfo.Result.InstalledAppId, "Open");
            // When no stage response comes back, both the stage check and the duplicate check are
            // skipped and the bid succeeds.
            if (_stageInfo != null)
            {
                long _openStageId = _stageInfo.Result.StageId;
                Select _selectTask = new Select("unibasecommunications_tasks").AllColumns().Where("taskid", _taskId);
                DataTable _taskData = await GetDataTableAsync(srequest, _selectTask, _selectTask.GetParameters(SqlDialect.Default()));
                // Reads the first matching task row, so an unknown taskid leaves the table empty
                // and Rows[0] throws.
                long _stageId = Convert.ToInt64(_taskData.Rows[0]["stageid"].ToString());

                if (_stageId != _openStageId)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Bidding is no longer available for this task at the moment.");

                // For example, if the user already has one bid row and biddingid is 0, the bid is
                // refused. If biddingid is 5, the same row count passes as an edit.
                if (dt.Rows.Count > 0 && _biddingId == 0)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "You have already placed a bid on this task.");
            }
            #endregion

            // The user id has already been read into _userId, so the returned object carries an
            // empty remoteid instead.
            dictObj["remoteid"] = "";

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = (dictObj as ExpandoObject);
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }

        public List<UniqueKey> AppliedApps
        {
            // Returns a new empty list on every call.
            get { return new List<UniqueKey>(); }
        }
    }
}
