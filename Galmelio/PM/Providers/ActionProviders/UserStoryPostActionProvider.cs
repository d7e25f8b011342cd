/*
 * Copies the parent user story's content onto a newly posted user story and creates all copied
 * rows with statusid 1. ExecuteAsync reads the user story and its parent from the
 * "galmeliopm_userstories" document parameters. It then copies each galmeliopm_documentation row
 * of the parent to the new story. Next it copies each unibasecommunications_tasks row of the
 * parent, giving each copy the app's "Draft" stage, a freshly generated series code and a
 * galmeliopm_tasks row that links it to a task group. The first failed code generation or missing
 * skill ends the run with an error response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.PM.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.PM.Providers.ActionProviders
{
    /// <summary>
    /// Exposes its identity (name, unique key, action type) through the IFormActionProvider
    /// properties and does all of its work in ExecuteAsync. Saves and queries go through the
    /// inherited _repository and GetDataTableAsync.
    /// </summary>
    internal class UserStoryPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "UserStory"; } }
        public string Description { get { return "UserStory ActionProvider"; } }
        public UniqueKey UniqueId { get { return Resources.Actions.UserStorypost; } }
        public int ActionType { get { return 2; } }
        /// <summary>
        /// A new empty list is returned on every read, so callers cannot share or change a stored
        /// list.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>(); } }
        /// <summary>
        /// Returns an error response on the first task whose series code cannot be generated or
        /// whose skill data is empty. Otherwise it returns a success response that echoes the
        /// incoming request object and the default primary key value.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var expandoData = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var requestObj = expandoData as IDictionary<string, dynamic>;
            var selectReq = SelectRequest.FromRequest(request);
            // The request object must carry a "DocParameters" list. The cast throws if the entry
            // is missing or has another type.
            var docparam = ((List<DocParameter>)requestObj["DocParameters"]);
            var requestobj = requestObj["RequestObj"] as IDictionary<string, object>;

            // Matches the document type case-insensitively by lowering it. If no entry matches,
            // taskDocParam is null and the next line throws.
            var taskDocParam = docparam.Find(x => x.DocType.ToLower() == "galmeliopm_userstories");
            dynamic taskRequestDoc = (IDictionary<string, object>)taskDocParam.Parameters;
            // The value goes through a string to a boxed Int64, so a stored "42" becomes 42L. A
            // non-numeric value throws a FormatException.
            var userstoryid = Convert.ChangeType(taskRequestDoc["userstoryid"].ToString(), Type.GetType("System.Int64"));
            var code = taskRequestDoc["code"];
            var parentuserstoryid = Convert.ChangeType(taskRequestDoc["parentuserstoryid"].ToString(), Type.GetType("System.Int64"));
            // The source rows belong to the parent user story. Both this query and the next one
            // filter on parentuserstoryid and pass it again as the "userstoryid" parameter.
            var documentationquery = new Select().AllColumns().From("galmeliopm_documentation").Where("userstoryid", parentuserstoryid);
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var _taskmanager = DependencyConfig.Resolve<ITaskManager>();
            var Parameters = new List<Parameter>();
            Parameters.Add(new Parameter("userstoryid", parentuserstoryid));
            var taskListResult = await GetDataTableAsync(selectReq, documentationquery, Parameters);
            // With no documentation rows the loop is skipped and the method moves on to the tasks.
            if (taskListResult.Rows.Count > 0)
            {
                for (int i = 0; i < taskListResult.Rows.Count; i++)
                {
                    var heading = taskListResult.Rows[i]["heading"].ToString();
                    var summary = taskListResult.Rows[i]["summary"].ToString();
                    var documentationindex = taskListResult.Rows[i]["documentationindex"];
                    var installedAppId = taskListResult.Rows[i]["installedappid"];
                    // Id 0 together with IsNewEntity and IsIdentity makes the save insert a new
                    // row whose documentationid the database assigns. Only heading, summary and
                    // documentationindex are carried over, and the copy is reattached to the new
                    // userstoryid.
                    var entityOptions = new EntityOptions { Id = 0, IsNewEntity = true };
                    var jObject = new Dictionary<string, object>
                    {
                        { "__IsNewEntity", true },
                        { "__Id", 0 },
                        { "statusid", 1 },
                        { "summary",summary},
                        { "heading",heading},
                        { "documentationindex",documentationindex},
                        { "userstoryid",userstoryid}};
                    entityOptions.IsIdentity = true;
                    entityOptions.PkColumn = "documentationid";
                    entityOptions.TableName = "galmeliopm_documentation";
                    var resp = await _repository.SaveAsync(request, entityOptions, jObject);

                }
            }

            //taskquery
            var taskquery = new Select().AllColumns().From("unibasecommunications_tasks").Where("userstoryid", parentuserstoryid);
            // Each parent task is recreated under the new user story. The original row's taskid is
            // still used to look up its skill.
            var taskParameters = new List<Parameter>();
            taskParameters.Add(new Parameter("userstoryid", parentuserstoryid));
            var query = await GetDataTableAsync(selectReq, taskquery, taskParameters);
            if (query.Rows.Count > 0)
            {
                for (int i = 0; i < query.Rows.Count; i++)
                {
                    var subject = query.Rows[i]["subject"].ToString();
                    var body = query.Rows[i]["body"].ToString();
                    var installedAppId = query.Rows[i]["installedappid"];
                    var seriesId = query.Rows[i]["seriesid"];
                    var _stageManager = DependencyConfig.Resolve<IStageManager>();
                    // Resolves the "Draft" stage of the task's own installed app. Its StageId
                    // becomes the copy's stageid, so each copy starts in that app's Draft stage
                    // whatever stage the source task was in.
                    var taskstageResponse = await _stageManager.GetStageAsync(selectReq, installedAppId, "Draft");
                    var statusResult = taskstageResponse.Result.StageId;
                    GenerateSeries generateTaskCodeRequest = new GenerateSeries();
                    // The code comes from the source task's series, dated now, and is checked
                    // against the "code" column of unibasecommunications_tasks.
                    generateTaskCodeRequest.SeriesId = System.Convert.ToInt64(seriesId);
                    generateTaskCodeRequest.TransactionDate = DateTime.Now;
                    generateTaskCodeRequest.TableName = "unibasecommunications_tasks";
                    generateTaskCodeRequest.SeriesColumnName = "code";
                    var generateTaskCodeResult = await seriesManager.GenerateSeriesCodeAsync(request, generateTaskCodeRequest);
                    // Stops at the first failure with error code "1" and the series manager's
                    // message. Copies already saved in earlier iterations are not removed here.
                    if (generateTaskCodeResult.Status == ResponseStatus.Failure)
                    {
                        var errorResponse = ActionResponse<FormActionResponse>.CreateErrorResponse("1", generateTaskCodeResult.Message);
                        return errorResponse;
                    }

                    var serialnumber = generateTaskCodeResult.Result.SeriesCode;
                    // Inserts the task copy with a database-assigned taskid, keeping the source's
                    // subject, body, series and installed app.
                    var entityOptions2 = new EntityOptions { Id = 0, IsNewEntity = true };
                    var jObject2 = new Dictionary<string, object>
                    {
                        { "__IsNewEntity", true },
                        { "__Id", 0 },
                        { "statusid", 1 },
                        {"subject",subject },
                        {"body",body },

                        {"userstoryid",userstoryid },
                        {"seriesid",seriesId },
                        {"code",serialnumber },
                        {"stageid",statusResult },
                        {"installedappid",installedAppId}
                    };
                    entityOptions2.IsIdentity = true;
                    entityOptions2.PkColumn = "taskid";
                    entityOptions2.TableName = "unibasecommunications_tasks";
                    var resp2 = await _repository.SaveAsync(request, entityOptions2, jObject2);
                    var httpresponsedata2 = resp2.Result as IDictionary<String, dynamic>;
                    // The new task's key comes back under "_Id" in the save result and becomes
                    // pmtaskid in galmeliopm_tasks.
                    var Id = Convert.ToInt64(httpresponsedata2["_Id"].ToString());
                    // Skill data is fetched for the source task (query.Rows[i]["taskid"]), not for
                    // the copy just saved.
                    var skillresponse = _taskmanager.getTaskSkillByIdAsync(selectReq, System.Convert.ToInt64(query.Rows[i]["taskid"])).Result;
                    // An empty skill string ends the run with code "404" and a message naming the
                    // source task's code, so every copied task needs an assigned skill.
                    if (skillresponse.Result.Data == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("404", query.Rows[i]["code"] + " Please Assign Skill to This task");
                    }

                    // The skill data is a JSON array of objects. Only the first element's
                    // "taskgroupid" is used, so for [{"taskgroupid":"7"},{"taskgroupid":"9"}] the
                    // link gets 7.
                    var taskdatabody = Unibase.Core.Helpers.JsonHelper.DeserializeJson(skillresponse.Result.Data, typeof(System.Collections.Generic.IDictionary<string, object>[])) as System.Collections.Generic.IDictionary<string, object>[];
                    var taskgroupid = Convert.ToInt64(taskdatabody[0]["taskgroupid"].ToString());
                    var entityOptions3 = new EntityOptions();
                    entityOptions2.Id = 0;
                    entityOptions3.IsNewEntity = true;
                    var jObject3 = new Dictionary<string, object>
                    {
                        { "__IsNewEntity", true },
                        { "__Id", 0 },
                        { "statusid", 1 },
                        {"pmtaskid",Id },
                        {"taskgroupid",taskgroupid }
                    };
                    // IsIdentity is false because pmtaskid is not generated here. It is the new
                    // task's id read from "_Id" above, which ties the galmeliopm_tasks row
                    // one-to-one to the copied task.
                    entityOptions3.IsIdentity = false;
                    entityOptions3.PkColumn = "pmtaskid";
                    entityOptions3.TableName = "galmeliopm_tasks";
                    var resp3 = await _repository.SaveAsync(request, entityOptions3, jObject3);
                }
            }

            // Reached only when every task copy succeeded. The response carries the original
            // request object, not the saved records.
            var formActionResponse = new FormActionResponse();
            formActionResponse.Obj = requestObj as ExpandoObject;
            formActionResponse.PkValue = defaultPKValue;
            var actionResponse = ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
            return actionResponse;
        }
    }
}
