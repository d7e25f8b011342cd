/*
 * Prepares a task form's submitted values before they are saved, working directly on the dynamic
 * field bag passed in. For a duplicate request it clears the identity fields and records the
 * source task as parent. For an existing task it looks up the follower entry tied to the current
 * assignee and can delete it through the repository. When an alert time is present, it normalises
 * the start date to UTC, derives a due date and a duration in minutes from the alert text, and
 * checks the subject length. It then returns the edited bag with the default key value.
 */
using Galmelio.PM.Managers;
using Galmelio.PM.Objects;
using Unibase.Dependency;
using Unibase.Platform.Communications.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.PM.Providers.ActionProviders
{
    /// <summary>
    /// Provider class for TaskAction.
    /// </summary>
    internal class TaskActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// This property is an unique URI represents the actual provider class.
        /// </summary>
        public string ControllerClass => "Galmelio.PM.Objects.Providers.ActionProviders.TaskActionProvider";

        /// <summary>
        /// This property is name of the provider type.
        /// </summary>
        public string FormActionName { get { return "Task"; } }

        /// <summary>
        /// This property is to describe the usecase for which this provider class is used.
        /// </summary>
        public string Description => "Task ActionProvider";

        /// <summary>
        /// This property hold an unique key to identiy this action provider.
        /// </summary>
        public UniqueKey UniqueId => Resources.Actions.Tasks;

        /// <summary>
        /// This property is to represent the action type. Creat/Update/Delete/AddtoFav etc...
        /// </summary>
        public int ActionType => 1;

        /// <summary>
        /// This ExecuteAsync is a main method of the provider, responsible for preparing the form object items.
        /// </summary>
        /// <param name="request">Passes the request object to the method</param>
        /// <param name="IdValue">Passes the Id Value to the method</param>
        /// <param name="obj">Pases the object list to the method.</param>
        /// <param name="docParametersList">Pases the list of docs to the method.</param>
        /// <param name="defaultPKValue"></param>
        /// <returns>Returns the respone of type ActionResponse<FormActionResponse>.</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // One filter is built from the request and reused for both the task lookup and the
            // follower lookup below.
            SelectRequest filter = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> _objs = obj;
            // A "taskid" key is required, because a missing key throws KeyNotFoundException and a
            // non-numeric value throws FormatException. The boxed Int64 is captured here, before
            // the duplicate branch resets the field.
            var id = Convert.ChangeType(_objs["taskid"].ToString(), System.Type.GetType("System.Int64"));
            ITaskManager taskManager = DependencyConfig.Resolve<ITaskManager>();
            IFollowerManager followerManager = DependencyConfig.Resolve<IFollowerManager>();
            bool isduplicate = false;
            if (_objs.ContainsKey("isduplicatetask"))
            {
                isduplicate = Convert.ToBoolean(_objs["isduplicatetask"].ToString());
                // The original task id is read as text before "taskid" is set to 0, so the parent
                // link still points at the source task. For example, duplicating task 17 gives
                // taskid 0 and parenttaskid 17.
                var taskid = Convert.ChangeType(_objs["taskid"].ToString(), typeof(Object)).ToString();
                if (isduplicate == true)
                {
                    _objs["taskid"] = 0;
                    _objs["pmtaskid"] = 0;
                    _objs["code"] = "";
                    _objs["parenttaskid"] = Convert.ToInt64(taskid);
                    _objs["stageid"] = 0;
                }
            }

            // Uses the id captured before any duplicate reset, and skips follower maintenance for
            // duplicates.
            if (id != 0 && !isduplicate)
            {
                // The stored task is loaded to get its current assignee. A null Result would fail
                // on the next line.
                var _taskRecord = await taskManager.GetTaskAsync(filter, Convert.ToInt64(id));
                var AssignedTo = _taskRecord.Result.AssignedTo;
                var newAssignedTo = Convert.ChangeType(_objs["assignedto"].ToString(), System.Type.GetType("System.Int64"));
                SelectResponse<Unibase.Platform.Forms.Infos.Follower> _getfollowrecord = new SelectResponse<Unibase.Platform.Forms.Infos.Follower>();
                // Finds the follower row for the current assignee on this task. A null Result
                // means there is no such row, and nothing is removed.
                _getfollowrecord = await followerManager.GetFollowerbyfollowidAsync(filter, AssignedTo, id);
                if (_getfollowrecord.Result != null)
                {
                    long FollowerUserId = _getfollowrecord.Result.UserId;
                    long FollowerId = 0;
                    if (newAssignedTo != FollowerUserId)
                    {
                        FollowerId = _getfollowrecord.Result.FollowerId;
                        // A FollowerId of 0 means there is no stored row to delete.
                        if (FollowerId != 0)
                            _ = await _repository.DeleteAsync<Unibase.Platform.Forms.Entities.FollowerEntity>(request, FollowerId);
                    }
                }
            }

            // The whole scheduling block runs only when "alerttime" is present, and it then also
            // requires "startdate" and "subject" keys.
            if (_objs.ContainsKey("alerttime"))
            {
                var task_alert_time = _objs["alerttime"].ToString();
                var startdate = _objs["startdate"].ToString();

                var task_subject = _objs["subject"].ToString();
                DateTime? alertdate = null;
                decimal Duration = 0;
                int percentage = 0;

                // The local startdate keeps the original text, so the alert calculations below use
                // the submitted value, not the revised one written back here.
                if (!string.IsNullOrEmpty(startdate.ToString()))
                {
                    DateTime startdateTime = Convert.ToDateTime(startdate);
                    // Converting to UTC and formatting without fractions drops the sub-second
                    // part. The reparsed value has unspecified kind, and ToString then formats it
                    // in the current culture.
                    var startdateTimeUtc = startdateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    DateTime startdateTimeRevised = Convert.ToDateTime(startdateTimeUtc);
                    _objs["startdate"] = startdateTimeRevised.ToString();

                    startdateTimeUtc = null;
                }
                else
                {
                    // With no start date, the field receives a DateTime object for the current UTC
                    // time instead of a string.
                    _objs["startdate"] = DateTime.UtcNow;
                }

                if (_objs.ContainsKey("tasktypeid") && _objs.ContainsKey("tasktype"))
                {
                    var spt = Convert.ChangeType(_objs["tasktypeid"].ToString(), typeof(Object)).ToString();
                    if (Convert.ToInt64(spt) == 0)// milestone
                    {
                        _objs["tasktypeid"] = 4;
                        _objs["tasktype"] = TaskType.Milestone;
                    }
                }

                // The alert text is expected as "<number> <unit>". Text with no space throws when
                // index 1 is read. An unknown unit leaves Duration at 0 and alertdate null.
                if (!string.IsNullOrEmpty(task_alert_time))
                {
                    var alerttime = task_alert_time.Split(' ');
                    if (alerttime[1] == "days" || alerttime[1] == "day")
                    {
                        int Noofdays = Convert.ToInt32(alerttime[0]);
                        // Duration is kept in minutes. For example, "3 days" gives 3 * 24 * 60 =
                        // 4320.
                        Duration = Convert.ToDecimal(Noofdays * 24 * 60);
                        if (!string.IsNullOrEmpty(startdate.ToString()))
                        {
                            DateTime dateTime = Convert.ToDateTime(startdate).ToUniversalTime();
                            // Formatting and exact reparsing with four fractional digits trims the
                            // value to ten-thousandths of a second and yields an unspecified-kind
                            // DateTime.
                            var dateTimeUtc = dateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            dateTime = DateTime.ParseExact(dateTimeUtc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            // For example, a start of 10:00 UTC with "3 days" gives a due date
                            // three days later at 10:00.
                            DateTime alertdateTime = dateTime.AddDays(Noofdays);
                            string alertdateutc = alertdateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            alertdateTime = DateTime.ParseExact(alertdateutc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            alertdate = alertdateTime;

                            dateTimeUtc = null;
                            alertdateutc = null;
                        }
                        else
                        {
                            // With no start date, the due date falls back to the current UTC time.
                            alertdate = DateTime.UtcNow;
                        }
                    }
                    else if (alerttime[1] == "hrs")
                    {
                        int noofhours = Convert.ToInt32(alerttime[0]);
                        // For example, "5 hrs" gives 300 minutes, and the due date is the start
                        // plus five hours.
                        Duration = Convert.ToDecimal(noofhours * 60);
                        if (!string.IsNullOrEmpty(startdate.ToString()))
                        {
                            DateTime dateTime = Convert.ToDateTime(startdate).ToUniversalTime();
                            var dateTimeUtc = dateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            dateTime = DateTime.ParseExact(dateTimeUtc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime alertdateTime = dateTime.AddHours(noofhours);
                            string alertdateutc = alertdateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            alertdateTime = DateTime.ParseExact(alertdateutc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            alertdate = alertdateTime;

                            dateTimeUtc = null;
                            alertdateutc = null;
                        }
                        else
                        {
                            alertdate = DateTime.UtcNow;
                        }
                    }
                    else if (alerttime[1] == "mins")
                    {
                        // For minutes the number is used as is. For example, "45 mins" gives
                        // Duration 45.
                        Duration = Convert.ToDecimal(Convert.ToInt32(alerttime[0]));
                        if (!string.IsNullOrEmpty(startdate.ToString()))
                        {
                            DateTime dateTime = Convert.ToDateTime(startdate).ToUniversalTime();
                            var dateTimeUtc = dateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            dateTime = DateTime.ParseExact(dateTimeUtc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime alertdateTime = dateTime.AddMinutes(Convert.ToInt32(alerttime[0]));
                            string alertdateutc = alertdateTime.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            alertdateTime = DateTime.ParseExact(alertdateutc, "yyyy-MM-dd HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
                            alertdate = alertdateTime;

                            dateTimeUtc = null;
                            alertdateutc = null;
                        }
                        else
                        {
                            alertdate = DateTime.UtcNow;
                        }
                    }
                }

                // Subjects longer than 50 characters end the call with an error response. Field
                // changes already made above stay on the bag.
                int lentghofsubject = task_subject.Length;
                int maxlength = 50;

                if (lentghofsubject > maxlength)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Subject  Maximum 30 characters are allowed");
                }

                // Fields are written only when the form already carries them. The due date may be
                // null, and percentage is always written as 0.
                if (_objs.ContainsKey("duedate")) _objs["duedate"] = alertdate;
                if (_objs.ContainsKey("duration")) _objs["duration"] = Duration;
                if (_objs.ContainsKey("percentage")) _objs["percentage"] = percentage;
                task_alert_time = null;
                startdate = null;
                task_subject = null;
                alertdate = null;
            }

            // The bag edited in place is returned as the response object. PkValue comes from
            // defaultPKValue, not from the task id.
            FormActionResponse response = new FormActionResponse();
            response.Obj = _objs as ExpandoObject;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);

        }

        /// <summary>
        /// Overload that unpacks the provider object and delegates to the full ExecuteAsync.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new list holding only the Tasks action key is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Resources.Actions.Tasks };
    }
}
