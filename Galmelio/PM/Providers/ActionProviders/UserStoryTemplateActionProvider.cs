/*
 * Copies the documentation entries and tasks of a template user story onto a user story after its
 * form is saved. The story id and template id come from the submitted galmeliopm_userstories
 * document. When the template id is not zero, the template's documentation rows are copied first,
 * then its tasks. Each copied task gets its app's Draft stage, a freshly generated series code,
 * and a galmeliopm_tasks row that links the new task id to a task group taken from the template
 * task's skill data. Success echoes the submitted object and primary key, and a failed series code
 * or missing skill stops the copy with an error response.
 */
namespace Galmelio.PM.Providers.ActionProviders
{
    using System;
    using System.Dynamic;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Unibase.Platform;
    using Unibase.Platform.Data;
    using Unibase.Platform.Series.Requests;
    using System.ComponentModel.DataAnnotations;
    using Unibase.Data;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Helpers;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Objects;
    using Unibase.Platform.Series.Infos;
    using Unibase.Platform.Series.Managers;
    using System.Text.Json;
    using Galmelio.PM.Managers;
    using Unibase.Platform.Apps.Managers;
    
    internal partial class UserStoryTemplateActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Runs after the story form is saved, so the story row already exists and its id can be
        /// written into the copied rows. A template id of zero skips every lookup and save and
        /// falls straight through to the success response.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> PostSaveFormActionProviderAsync(SelectRequest request, ProviderObject providerObject)
        {
            var entityId = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var lstrecord = providerObject.DocParametersList;
            var pk = providerObject.DefaultPKValue;
            IDictionary<string, dynamic> request_obj = requestObject;
            // This copy of the request is used for the data queries and manager lookups. The
            // original request is passed to the series generator and the repository saves.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            List<DocParameter> DocParameters=request_obj["DocParameters"];
            IDictionary<string, object> RequestObj=request_obj["RequestObj"] as IDictionary<string, object>;
            // The document type is lowercased before the compare, so any casing of
            // galmeliopm_userstories matches. If no document matches, doc is null and the next
            // line throws.
            var doc=DocParameters.Find(x=>x.DocType.ToLower()=="galmeliopm_userstories");
            IDictionary<string, dynamic> formsubmittedvalues=doc.Parameters;
            // The story id, template id and code all come from the galmeliopm_userstories document
            // in the request. The ids are converted from their string form to Int64, and a missing
            // key or a value that is not a number throws here.
            var UserStoryID = Convert.ChangeType(formsubmittedvalues["userstoryid"].ToString(),System.Type.GetType("System.Int64"));
            var connectorcode = formsubmittedvalues["code"];
            var MasterTemplateID = Convert.ChangeType(formsubmittedvalues["templateid"].ToString(),System.Type.GetType("System.Int64"));

            // The converted id is dynamic here because the submitted values are dynamic, so this
            // compares the Int64 value numerically. For example, "12" becomes 12 and the copy
            // runs, while "0" skips it.
            if (MasterTemplateID != 0)
            {
                // Documentation is looked up by the template's id in the userstoryid column, so it
                // selects the template story's entries.
                var MasterTemplateQuery = new Select().AllColumns().From("galmeliopm_documentation").Where("userstoryid",MasterTemplateID);
                // Resolved once here and reused for every task in the series loop below.
                ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                Parameter temp = new Parameter("userstoryid", MasterTemplateID);
                var masterdata = await GetDataTableAsync(selectRequest, MasterTemplateQuery,new List<Parameter>{temp});

                if (masterdata.Rows.Count > 0)
                {
                    for(int i = 0; i < masterdata.Rows.Count;i++)
                    {
                        var heading = masterdata.Rows[i]["heading"].ToString();
                        var summary = masterdata.Rows[i]["summary"].ToString();
                        
                        // Each documentation row is saved as a new identity row with status 1. It
                        // keeps the template's heading, summary and documentationindex but points
                        // userstoryid at the new story.
                        EntityOptions options = new EntityOptions();
                        Dictionary<string, object> postobj = new Dictionary<string, object>();
                        options.Id = 0;
                        options.IsNewEntity = true;
                        postobj.Add("__IsNewEntity", true);
                        postobj.Add("__Id", 0);
                        options.IsIdentity = true;
                        options.PkColumn = "documentationid";
                        options.TableName = "galmeliopm_documentation";
                        postobj.Add("statusid", 1);
                        postobj.Add("summary", summary);
                        postobj.Add("heading", heading);
                        postobj.Add("documentationindex", masterdata.Rows[i]["documentationindex"]);
                        postobj.Add("userstoryid", UserStoryID);
                        ActionResponse response = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, options, postobj);
                    }
                }

                // Tasks are selected the same way, by the template's id in their userstoryid
                // column.
                var Query = new Select().AllColumns().From("unibasecommunications_tasks").Where("userstoryid",MasterTemplateID);
                Parameter taskParameter = new Parameter("userstoryid", MasterTemplateID);
                var data = await GetDataTableAsync(selectRequest, Query,new List<Parameter>{taskParameter});
                
                if (data.Rows.Count > 0)
                {
                    for(int i = 0; i< data.Rows.Count;i++)
                    {
                        var subject = data.Rows[i]["subject"].ToString();
                        string body = data.Rows[i]["body"].ToString();
                        var installedappid = data.Rows[i]["installedappid"];
                        var seriesid = data.Rows[i]["seriesid"];
                                
                        // Each copied task starts in the "Draft" stage of the app recorded on the
                        // template task. The stage is looked up again for every row, even when
                        // rows share an app.
                        IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
                        var stagedetails = await _stageManager.GetStageAsync(selectRequest , installedappid , "Draft");
                        
                        var stageid= stagedetails.Result.StageId;

                        
                        // A new code is generated from the template task's own series, so the copy
                        // gets its own number rather than the template's code.
                        GenerateSeries generateSeries = new GenerateSeries();
                        generateSeries.SeriesId = Convert.ToInt64(seriesid);
                        generateSeries.TransactionDate = DateTime.Now;
                        generateSeries.TableName = "unibasecommunications_tasks";
                        generateSeries.SeriesColumnName = "code";
                        var taskseriesCode=await _seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
            
                        // Returning here ends the whole loop. Documentation and tasks saved
                        // earlier in this call are not removed by this method.
                        if(taskseriesCode.Status==ResponseStatus.Failure) return ActionResponse<FormActionResponse>.CreateErrorResponse("1",taskseriesCode.Message);
                    
                        string taskcode = taskseriesCode.Result.SeriesCode;
                        
                        // The task is saved as a new identity row carrying the template's subject,
                        // body, series and app, with the new code, the Draft stage and the new
                        // story id.
                        EntityOptions entityOptions = new EntityOptions();
                        Dictionary<string, object> taskobj = new Dictionary<string, object>();
                        entityOptions.Id = 0;
                        entityOptions.IsNewEntity = true;
                        taskobj.Add("__IsNewEntity", true);
                        taskobj.Add("__Id", 0);
                        entityOptions.IsIdentity = true;
                        entityOptions.PkColumn = "taskid";
                        entityOptions.TableName = "unibasecommunications_tasks";
                        taskobj.Add("statusid", 1);
                        taskobj.Add("subject", subject);
                        taskobj.Add("body", body);
                        taskobj.Add("userstoryid", UserStoryID);
                        taskobj.Add("seriesid", seriesid);
                        taskobj.Add("code", taskcode);
                        taskobj.Add("stageid", stageid);
                        taskobj.Add("installedappid", installedappid);
                            
                            
                        var selectTask = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, entityOptions, taskobj);
                        var taskId = selectTask.Result as IDictionary<string, object>;
                        // The new task's id is read from the "_Id" key of the save result, and
                        // that id becomes the primary key of the galmeliopm_tasks row below.
                        var taskid = Convert.ToInt64(taskId["_Id"].ToString());

                        var taskskill = DependencyConfig.Resolve<ITaskManager>();
                        // The skill is looked up by the template row's taskid, not by the new
                        // task. This check runs after the new task has already been saved.
                        var getTaskSkillById = await taskskill.getTaskSkillByIdAsync(selectRequest, Convert.ToInt64(data.Rows[i]["taskid"].ToString()));
                        if(getTaskSkillById.Result.Data=="")
                        {
                            // The error message uses the template row's "Code" value to name the
                            // task that has no skill assigned.
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("404",data.Rows[i]["Code"]+" Please Assign Skill to This task");
                        }

                        // The skill data is a JSON array of objects, and only the first element's
                        // taskgroupid is used.
                        IDictionary<string,object>[] taskResult = Unibase.Core.Helpers.JsonHelper.DeserializeJson(getTaskSkillById.Result.Data, typeof(IDictionary<string, object>[])) as IDictionary<string,object>[];
                        long taskgroupid = Convert.ToInt64(taskResult[0]["taskgroupid"].ToString());

                        // This mapping row is not an identity row. Its primary key pmtaskid is set
                        // explicitly to the new task's id, which gives one galmeliopm_tasks row
                        // per copied task.
                        EntityOptions taskMapOptions = new EntityOptions();
                        Dictionary<string, object> taskMapobj = new Dictionary<string, object>();
                        entityOptions.Id = 0;
                        taskMapOptions.IsNewEntity = true;
                        taskMapobj.Add("__IsNewEntity", true);
                        taskMapobj.Add("__Id", 0);
                        taskMapOptions.IsIdentity = false;
                        taskMapOptions.PkColumn = "pmtaskid";
                        taskMapOptions.TableName = "galmeliopm_tasks";
                        taskMapobj.Add("statusid", 1);
                        taskMapobj.Add("pmtaskid", taskid);
                        taskMapobj.Add("taskgroupid", taskgroupid);
                            
                            
                        var savePMtask=await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, taskMapOptions, taskMapobj);

                    }
                }
            }
            
            // The response returns the incoming request object and the default primary key
            // unchanged, whether or not anything was copied.
            FormActionResponse objresult = new FormActionResponse();
            objresult.Obj = requestObject as ExpandoObject;
            objresult.PkValue = pk;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success",objresult);
        }
    }
}
