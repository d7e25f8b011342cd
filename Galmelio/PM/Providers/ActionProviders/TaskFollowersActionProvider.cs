/*
 * Handles a form action for task submissions: it replaces the follower list stored for the task
 * and fills in a missing series id on the task row. Input arrives as an ExpandoObject whose
 * "DocParameters" entry holds the task's submitted values and whose "RequestObj" entry says which
 * fields were submitted. The task id decides between a new task and an existing one, and that
 * choice sets where the version guid comes from and whether old followers are deleted first. The
 * overload taking a FormActionProviderObject unpacks it into the main ExecuteAsync.
 */
using Galmelio.PM.Managers;
using static Galmelio.PM.Resources;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Managers;

namespace Galmelio.PM.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider registered under the Resources.Actions.TaskFollowers key, which is both
    /// its UniqueId and its only applied app.
    /// </summary>
    class TaskFollowersActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.PM.Objects.Providers.ActionProviders.TaskFollowersActionProvider"; } }
        public string FormActionName { get { return "Task Followers"; } }
        public string Description { get { return "Task Followers ActionProvider"; } }

        /* This is the unique id to identify actions & emails being binded to an app */
        public UniqueKey UniqueId { get { return Resources.Actions.TaskFollowers; } }

        public int ActionType { get { return 2; } }

        /// <summary>
        /// Reads its inputs from the "DocParameters" and "RequestObj" entries of obj rather than
        /// from the docParametersList and IdValue arguments. It always returns a success response
        /// carrying obj and defaultPKValue.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {           
            var selectRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            IDictionary<string, object> dict = obj;
            List<DocParameter> docParameters = (dynamic)dict["DocParameters"];
            var applyLeaveObj = dict["RequestObj"] as IDictionary<string, object>;

            // The DocType match ignores case, and a matching entry must exist, because docParam is
            // dereferenced directly below.
            var docParam = docParameters.Find(x => x.DocType.ToLower() == "unibasecommunications_tasks");

            dynamic docParam_partialObj = (IDictionary<string, object>)docParam.Parameters;
            dynamic iid = 0;
            dynamic taskid = 0;
            dynamic seriesid = 0;
            string followers = "";

            var getApp = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Communication_Tasks_App_Tasks");

            iid = getApp.Result.InstalledAppId;

            // The id is converted to the .NET type whose name is stored in Pk_DatatypeUniqueKey.
            taskid = Convert.ChangeType(docParam_partialObj["__Id"], Type.GetType(docParam.Pk_DatatypeUniqueKey));

            // Starts as the submitted "taskid" value; for an existing task it is replaced by the
            // task id below, and it becomes the saved FollowId.
            seriesid = Convert.ChangeType(docParam_partialObj["taskid"].ToString(), Type.GetType("System.Int64"));

            var _followerManager = DependencyConfig.Resolve<IFollowerManager>();

            // Presence is checked in RequestObj, but the value is read from the task's parameters.
            if (applyLeaveObj.ContainsKey("followers"))
                followers = docParam_partialObj["followers"].ToString();

            dynamic versionGuid = "";

            var taskMgr = DependencyConfig.Resolve<ITaskManager>();

            bool isEditCompleted;
            // An id of 0 means a new task, whose version guid comes from the submitted
            // "versionguid". Otherwise the guid is loaded from the stored task.
            if (Convert.ToInt64(taskid) == 0)
            {
                isEditCompleted = true;
                versionGuid = Convert.ChangeType(docParam_partialObj["versionguid"].ToString(), Type.GetType("System.String"));
            }
            else
            {
                isEditCompleted = false;
                var task = await taskMgr.GetTaskAsync(selectRequest, Convert.ToInt64(taskid));
                versionGuid = task.Result.VersionGuid;
                seriesid = Convert.ToInt64(taskid);
            }

            if (!string.IsNullOrEmpty(followers) && followers != "0")
            {
                // Pipe-separated ids become comma-separated, e.g. "12|15" becomes "12,15".
                string follow = followers.Replace('|', ',');

                // Only existing tasks have their current followers for this version guid deleted,
                // so the save below replaces the list instead of adding to it.
                if (!Convert.ToBoolean(isEditCompleted))
                {

                    var g = await _followerManager.GetFollowersAsync(selectRequest, versionGuid);

                    long followerId = 0;
                    if (g.Result.Count > 0)
                    {
                        for (int i = 0; i < g.Result.Count; i++)
                        {
                            followerId = g.Result[i].FollowerId;

                            // Entries with a FollowerId of 0 are skipped.
                            if (followerId != 0)
                                await _repository.DeleteAsync<Unibase.Platform.Forms.Entities.FollowerEntity>(request, followerId);
                        }
                    }
                }
                // A single Follower carries all contact ids, tied to the version guid, the
                // installed tasks app and the follow id.
                Follower followerFilter = new Follower();
                followerFilter.ContactIds = follow;
                followerFilter.FollowGuid = versionGuid;
                followerFilter.InstalledAppId = Convert.ToInt64(iid);
                followerFilter.IsManager = false;
                followerFilter.IsSystemGenerated = false;
                followerFilter.FollowId = Convert.ToInt64(seriesid);

                var saveFollower = await _followerManager.SaveFollowerAsync(request, followerFilter);
                follow = null;
                followerFilter = null;
            }

            if (applyLeaveObj.ContainsKey("seriesid"))
            {
                dynamic seriesId = docParam_partialObj["seriesid"].ToString();

                // A series is assigned only when the submitted series id is 0.
                if (Convert.ToInt64(seriesId) == 0)
                {
                    if (getApp.Result != null)
                    {
                        // The filter is added to the shared selectRequest, so it applies to this
                        // series lookup, which runs after the earlier app and task lookups.
                        Exp indexFilter = Exp.Eq(Series.Property.SeriesKeyId.ToString(), 1);
                        selectRequest.Filter(indexFilter);

                        var getSeries = await _seriesManager.GetSeriesAsync(selectRequest, getApp.Result.AppKeyId, "Task");

                        if (getSeries.Result != null)
                        {
                            seriesId = getSeries.Result.SeriesId;
                        }
                    }

                    dynamic q = new Dictionary<string, object>();

                    // The column is set only when a non-zero series id was found.
                    if (Convert.ToInt64(seriesId) != 0)
                    {
                        q.Add("seriesid", seriesId);
                    }

                    // The row is matched on the submitted "taskid" parameter, parsed as a long.
                    var updaterequestIdentifier = new Update("unibasecommunications_tasks")
                    .Values(q)
                    .Where(Exp.Eq("taskid", Convert.ToInt64(((IDictionary<string, object>)docParam.Parameters)["taskid"].ToString())));

                    var updaterequestIdentifierCompleted = await _repository.ExecuteAsync(request, updaterequestIdentifier);
                }
            }

            var result = new FormActionResponse();
            result.Obj = obj as ExpandoObject;
            result.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success",result);
        }

        /// <summary>
        /// Passes the provider object's fields to the main overload in its parameter order.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                   Resources.Actions.TaskFollowers,
                };
            }
        }
    }
}
