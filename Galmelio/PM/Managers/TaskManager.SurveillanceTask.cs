/*
 * Turns a surveillance message (topic, timestamp and a JSON payload holding a base64 image and its
 * path) into a task saved through a dynamic form, then stores the image on that task's row. Inside
 * one request transaction it loads the form, reads the lake and camera from the topic, takes a
 * vehicle number from the image file name, and looks up the lake, the series and the lake's
 * default incharge. It then saves the form, reusing a task already matched by topic and vehicle
 * number. On every error return it rolls back, and on the normal path it commits, but only when
 * the transaction was started here. A missing payload, topic, content or lake name, or a lake id
 * of 0, still ends in a success response with nothing saved.
 */
using Unibase.Core.Helpers.Files.Requests;
using File = Unibase.Core.Helpers.Files.Requests.File;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Galmelio.PM.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers.Files;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using System.Data.Common;
using Unibase.Platform.Forms.Infos;
using System.Dynamic;
using static System.Net.Mime.MediaTypeNames;
namespace Galmelio.PM.Managers
{
    internal partial class TaskManager
    {
        #region

        [ActionMethod(ApiName = "save surveillance task", AppName = "pm", Description = "save surveillance task", UniqueName = "unibase_pm_save_surveillancetask", MethodName = "savesurveillancetask", ModuleName = "tasks", PackageName = "unibase")]
        public async Task<ActionResponse> SaveSurveillanceTask(ActionRequest request, SurveillanceTask obj)
        {
            // The lookups, the form save and the image update share this transaction. StartedLocal
            // decides whether this method rolls back or commits it, so a transaction begun by a
            // caller is left for that caller to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync()) { 
            // These locals stay empty when their part of the input is missing, and the checks
            // below test for that emptiness.
            string path = "";
            string base64ImageData = "";
            string vehicleNo = "";
            string eventType = "";
            string LakeName = "";
            string CameraName = "";
            string fileName = "";

                #region Save Surveillance Task
                string topic = obj.Topic;
                string timeStamp = obj.Timestamp;
                // Payload is JSON text; if it deserializes to null, the whole save block below is
                // skipped.
                SurveillancePayload dt = JsonHelper.DeserializeJson<SurveillancePayload>(obj.Payload);
                IFileHelper _filehelper = DependencyConfig.Resolve<IFileHelper>();
                IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();

                SelectRequest srequest = SelectRequest.FromRequest(request);
                // The form is loaded first because later steps use two of its values:
                // FormInstalledAppId picks the series and FormId is the target of the save.
                string FormUniqueId = "Galmelio_Extension_Communication_Tasks_App_Tasks_CreateSurveillanceTask";
                var formInfo = await _formManager.GetFormAsync(srequest, FormUniqueId);
                // No task can be saved without the form, so this returns error code "1" after
                // rolling back.
                if(formInfo.Result == null)
                {
                     if (requestTrans.StartedLocal)
                await request.RollbackTransactionAsync();

                    return ActionResponse.CreateErrorResponse("1", "Surveillance Task Form not found");
                    
                }
               
                
                if (dt != null && !string.IsNullOrEmpty(topic)) {                   

                    
                    // Element 1 of the split topic is the lake name and element 2, if present, is
                    // the camera. For "site/LakeA/Cam3" this gives LakeName "LakeA" and CameraName
                    // "Cam3". "site/LakeA" gives an empty camera, and a topic with no '/' leaves
                    // LakeName empty, which skips all saving.
                    string[] parts = topic.Split('/');
                    if (parts.Length > 1)
                    {


                        LakeName = parts[1];
                        CameraName = parts.Length > 2 ? parts[2] : "";

                    }

                    if (!string.IsNullOrEmpty(dt.Content))
                    {
                        base64ImageData = dt.Content.ToString();
                        path = dt.Path;
                        eventType = dt.EventType;

                        // Doubled backslashes in the path are collapsed before Path.GetFileName
                        // takes the last segment.
                        string modifiedString = dt.Path.Replace("\\\\", "\\");
                        fileName = Path.GetFileName(modifiedString);

                        if (!string.IsNullOrEmpty(fileName))
                        {                            
                            // The vehicle number is the text after the first underscore. If the
                            // name has no underscore, IndexOf returns -1 and the whole name is
                            // kept. For "123_AB12_1_0_0_1.jpg" this step gives "AB12_1_0_0_1.jpg",
                            // and the Replace below reduces it to "AB12".
                            vehicleNo = fileName.Substring(fileName.IndexOf("_") + 1);
                            
                            // Only these two suffixes, each with ".jpg", are removed. Any other
                            // name keeps its full remainder, extension included.
                            if (vehicleNo.Contains("1_0_0_1")) {
                                vehicleNo = vehicleNo.Replace("_1_0_0_1.jpg","");
                            }
                            else if (vehicleNo.Contains("1_0_1_0"))
                            {
                                vehicleNo = vehicleNo.Replace("_1_0_1_0.jpg", "");
                            }
                        }

                        if (!string.IsNullOrEmpty(LakeName))
                        {
                            Select lakeSelect = new Select()
                                                    .From("galmeliosm_lakes")
                                                    .Where("lakename", LakeName)
                                                    .Columns("lakeid");

                            // The lake id is read by name. Only a non-zero result lets the task be
                            // created below.
                            long LakeId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), lakeSelect.ToString(), Unibase.Data.Enums.InstructionType.Read, lakeSelect.GetParameters(SqlDialect.Default()));

                            Select seriesSelect = new Select()
                                                    .From("unibase_series")
                                                    .Where("installedappid", formInfo.Result.FormInstalledAppId)
                                                    .Columns("seriesid");


                            // The series belongs to the form's installed app and is passed to the
                            // form as seriesid.
                            long SeriesId =  await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), seriesSelect.ToString(), Unibase.Data.Enums.InstructionType.Read, seriesSelect.GetParameters(SqlDialect.Default()));
                            // The lake's default incharge becomes the task's assignedto.
                            Select incharge_query = new Select()
                                                        .From("galmeliosm_lakeincharges")
                                                        .Where("lakeid", LakeId)
                                                        .Where("isdefault",true)
                                                        .Columns("inchargeid");

                            long AssignedTo = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), incharge_query.ToString(), Unibase.Data.Enums.InstructionType.Read, incharge_query.GetParameters(SqlDialect.Default()));

                            // Zero means no existing task was matched. For any vehicle number
                            // other than "unknown" (compared case-insensitively), a task is
                            // matched on refno1 = topic and refno2 = vehicle number, so a second
                            // image for the same vehicle goes to that task.
                            long taskId = 0;
                            if (vehicleNo.ToLower() != "unknown") {
                                Select task_query = new Select()
                                                            .From("unibasecommunications_tasks")
                                                            .Where("refno1",topic)
                                                            .Where("refno2", vehicleNo)
                                                            .Columns("taskid");

                           taskId =await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), task_query.ToString(), Unibase.Data.Enums.InstructionType.Read, task_query.GetParameters(SqlDialect.Default()));
                            }
                            

                            if (LakeId != 0 )
                            {
                                // Keys are the form's field names. Several display fields are
                                // filled with "0", and taskid holds the matched id or 0.
                                IDictionary<string, object> expando = new ExpandoObject();

                                expando.Add("seriesid_Name", "0");
                                expando.Add("assignedto_employeename", "0");
                                expando.Add("priorityid_priorityname", "0");
                                expando.Add("followers_employeename", "0");
                                expando.Add("taskid", taskId);
                                expando.Add("code", "0");
                                expando.Add("stageid", "0");
                                expando.Add("refid", LakeId);
                                expando.Add("Subject", "Task for Lake '"+LakeName+"' and Camera '"+CameraName+"'");
                                expando.Add("assignedto", AssignedTo);
                                expando.Add("startdate", DateTime.UtcNow);
                                expando.Add("priorityid", "1");
                                expando.Add("points", "");
                                expando.Add("alerttime", "30 mins");
                                expando.Add("duration", "");
                                expando.Add("followers", "0");
                                expando.Add("seriesid", SeriesId);
                                expando.Add("Description", obj.Topic);                                
                                expando.Add("remarks", eventType);

                                
                                // If the save reports an error, its message is returned after a
                                // rollback.
                                ActionResponse res = await _formManager.SaveDynamicFormAsync(request, formInfo.Result.FormId, (ExpandoObject)expando, null, 0, true);
                                
                                if (res.Status == ResponseStatus.Error)
                                    {
                                        if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();

                                        return ActionResponse.CreateErrorResponse("1", res.Message);
                                }
                                // When no task was matched, the new task's id is taken from the
                                // save result so that the update below can target it.
                                if (taskId == 0)
                                {
                                    taskId = Convert.ToInt64(res.Result);
                                    
                                }

                                
                                   if(!string.IsNullOrEmpty(base64ImageData))
                                   {
                                        // Convert.FromBase64String throws a FormatException on
                                        // invalid base64, and it runs before anything is written
                                        // to file storage.
                                        byte[] imageBytes = Convert.FromBase64String(base64ImageData);
                                        File requesr = new File(base64ImageData, fileName);
                                        // The file is saved under the request's tenant, and the
                                        // returned path is written to the task row.
                                        string filePath = await _filehelper.SaveFileAsync(requesr, request.Identity.TenantId);
                                        Dictionary<string, object> _values = new Dictionary<string, object>();
                                        // The marker in the file name decides whether the path
                                        // goes to imagepath1 or imagepath2. Both forms also write
                                        // the topic, vehicle number and timestamp to refno1 to
                                        // refno3, which is what the task match above reads back.
                                        if (fileName.Contains("1_0_0_1"))
                                            _values = new Dictionary<string, object>() { { "imagepath1", filePath }, { "refno1", topic }, { "refno2", vehicleNo }, { "refno3", timeStamp } };
                                        else if(fileName.Contains("1_0_1_0"))
                                            _values = new Dictionary<string, object>() { { "imagepath2", filePath }, { "refno1", topic }, { "refno2", vehicleNo }, { "refno3", timeStamp } };

                                        // The update touches only the row with this task id.
                                        var update_qry = new Update("unibasecommunications_tasks")
                                                                .Values(_values)
                                                                .Where(Exp.Eq("taskid", taskId));
                                        ActionResponse document_res = await _repository.ExecuteAsync(request, update_qry);
                                        if (document_res.Status == ResponseStatus.Error)
                                        {
                                            if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync();

                                            return ActionResponse.CreateErrorResponse("1", document_res.Message);
                                        }
                                        
                                   }

                                   

                                
                            }

                        }






                    }
                }

            #endregion
            // This is reached on success and also when the guards above skipped the save, and it
            // commits only a locally started transaction.
            if (requestTrans.StartedLocal)
            await request.CommitTransactionAsync();
            }
            // This is returned after the using block disposes the transaction, whether or not a
            // task was saved.
            return ActionResponse.CreateSuccessResponse("Surveillance Task Saved successfully.");
        }
        #endregion

    }
}
