/*
 * Handles a form action on an event record. It picks a set of the event's guest rows and sets
 * RecordStatusId 3 on each of them, on every event sharing that guest's meeting, and on the
 * event's own meeting. Every read and write goes through providerObject.ExecuteActionAsync as
 * select or update requests. The request's RecordId identifies the event, and its DeleteIds
 * chooses which guests are left out. The guest rows read from eventguests drive a loop that sends
 * several requests per guest. The final response comes from the base class ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Communication.Infos;
using Galmelio.Communication.Managers;
using Galmelio.Communications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Core.Tools;
using Unibase.Platform.Objects.Stateless;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    public partial class EventPreActionProvider : BaseManager, IFormActionProvider
    {
        /// <summary>
        /// Values the forms platform reads to identify this provider. UniqueId and AppliedApps both
        /// come from Resources.Actions.EventPre, and AppliedApps builds a new list on each read.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "EventPreActionProvider";
        public string Description => "EventPreActionProvider";
        public int ActionType => 1;
        public UniqueKey UniqueId => Resources.Actions.EventPre;
        public List<UniqueKey> AppliedApps => new() { Resources.Actions.EventPre };
        public bool IsNewEntity { get; private set; }

        /// <summary>
        /// Runs every database step in sequence with await, so each guest's updates finish before
        /// the next guest starts.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {


            // May be null when the request carries no parameters; the block below and the loop
            // further down both allow for that.
            List<DocParameter> formDataRequest = request.DocParameter;
            long mid = 0;

            
            SelectRequest eReq = new SelectRequest
                {
                    Query = "select meetingId,eventId from events where recordId = @id",
                    Parameter = new Dictionary<string, object>
                    {
                        {
                            "@id", Convert.ToInt64(providerObject.DataRecordId)
                        }
                    }
                };
                
                // Reads the form field definition for the guest name field of this data view; only
                // the Property value of the first row is examined.
                var uRes = await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, new SelectRequest
                    {
                        TableName = "DDFormFields",
                        Parameter = new Dictionary<string, object>
                        {
                            {"@DataViewId", request.DataViewId},
                            {"@FormFieldId", Resources.FormFieldId.Guests.Guestname}
                        }
                    }
                );
                
                
                if (uRes.Data().Children is List<object> { Count: > 0 } forms) 
                {
                    if (forms[0] is ExpandoObject form)
                    {
                        string mapFields = form.Value<string>("Property");
                            
                        if (!string.IsNullOrEmpty(mapFields))
                        {
                            // A null parameter list becomes an empty one only when that field has
                            // a Property value; otherwise the null stays and the loop below
                            // substitutes an empty list.
                            if (request.DocParameter == null)
                            {
                                formDataRequest ??= new List<DocParameter>();
                            }
                        }
                    }
                }
               
           


            List<Parameter> parameters = new();

            // The ?? fallback keeps the loop from throwing when no parameters were sent.
            foreach (var item in formDataRequest ?? new List<DocParameter>())
            {
                parameters.AddIfNotNull(item.FieldId, item.Value);
            }

            // The request's organisation is set on the provider object before any later request
            // runs through it.
            providerObject.OrgId = request.OrgId;

            IMeetingManager meetingManager = GetInstance<IMeetingManager>();
            IFileHelper uFile = GetHelper<IFileHelper>();
            IEventManager eventManager = GetInstance<IEventManager>();

            dynamic item1 = null;

            Dictionary<string, object> parametersExpand = new() { { "@id", mid.ToString() }, { "@OrgId", providerObject.OrgId } };

            // Reads the Users column of the event whose EventId matches the request's RecordId.
            var eventinfo =
                await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, new SelectRequest
                    {
                        TableName = "Events",
                        Query = "select Users from Events where EventId =:eventId",
                        Parameter = new Dictionary<string, object> { { "@eventId", request.RecordId } }
                    }
                );
            string AttendeesUserIds = "";
            string DelAttendeesUserId = "";

            // AttendeesUserIds stays an empty string when the event row is not found.
            if (eventinfo.Data().Children is List<dynamic> chil && chil.Count > 0)
            {
                AttendeesUserIds = chil[0].Users;
            }

            // Loads the guest rows stored under the event's RecordId; their RecordId and Userid
            // columns drive the selection below.
            string queryc = @"select * from eventguests where RecordId=:id";
            var instance =
                await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, new SelectRequest(queryc,
                    new Dictionary<string, object>
                    {
                        { "@id", request.RecordId }
                    }));
            // RecordIds of the guests to update. It stays empty when there are no guest rows, and
            // then only the base call follows.
            List<long> missedGuest = new();
            if (instance.Data().Children is List<dynamic> { Count: > 0 } ch)
            {

                // DeleteIds is parsed as a JSON object whose userids property holds
                // comma-separated user ids; text that is not a JSON object makes JObject.Parse
                // throw.
                if (!string.IsNullOrWhiteSpace(request.DeleteIds))
                {
                    
                    var jobj = JObject.Parse(request.DeleteIds);
                    DelAttendeesUserId = jobj["userids"]?.ToString();
                    // A missing or empty userids value selects every guest row.
                    if (string.IsNullOrEmpty(DelAttendeesUserId))
                        missedGuest = ch.Select(m => (long)m.RecordId).ToList();
                    else
                    {
                        string[] ids = DelAttendeesUserId.Split(',');
                        // Keeps guests whose Userid text equals one of the ids exactly, so " 5"
                        // does not match 5. Example: guests 10 (Userid 5) and 11 (Userid 6) with
                        // userids "5" give dr = [10], and Except leaves missedGuest = [11]. Except
                        // also drops duplicate RecordIds.
                        var res = ch.Join(ids, x => x.Userid.ToString(), y => y, (x, y) => x);
                        var dr = res.Select(m => (long)m.RecordId).ToList();
                        missedGuest = ch.Select(m => (long)m.RecordId).Except(dr).ToList();
                    }
                }
                else
                {
                    // Without DeleteIds, every guest row is selected.
                    missedGuest = ch.Select(m => (long)m.RecordId).ToList();
                }
            }

            // Each selected guest is processed independently, with a guest update, an event update
            // and a meeting update.
            foreach (var event1 in missedGuest)
            {
                SelectRequest selr = new SelectRequest
                {
                    Query = "select * from events where eventId = @id",
                    Parameter = new Dictionary<string, object>
                    {
                        {
                            "@id", Convert.ToInt64(request.RecordId)
                        }
                    }
                };
                // The guest row is updated only when an event row with eventId equal to the
                // request's RecordId exists.
                var uReq = await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, selr);
                    var uJToken1 = uReq.Data().Children;

                    if (uJToken1 is List<object> { Count: > 0 } chd)
                {
                    if (uJToken1 is List<object> { Count: >= 0 } m)
                    {
                        // Sets RecordStatusId 3 on the single guest row named by RecordId.
                        var req = new UpdateRequest
                        {
                            ObjectName = "EventGuests",
                            Object = new
                            {
                                RecordId = event1,
                                RecordStatusId = 3
                            }
                        };

                        var isSuccess = await providerObject.ExecuteActionAsync(ActionIds.Update, req);
                    }
                }
                
                SelectRequest eventReq = new SelectRequest
                {
                    Query = @"select * from eventguests where RecordId =@id"
                    , Parameter = new Dictionary<string, object>
                    {
                        {
                            "@id", event1
                        }

                    }
                };
                // Rereads the guest row just processed, to get its MeetingId.
                var eModRes = await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, eventReq);
                // Takes the first row without checking the count, so an empty result throws here.
                var jEventModel = eModRes.Data().Children[0];
                    // The row's string form is deserialized as JSON into Eventguests.
                    var eventGuests = JsonConvert.DeserializeObject<Eventguests>(jEventModel.ToString());

                    
                    if (eReq != null)
                    {
                        // Sets RecordStatusId 3 on every event row whose meetingId equals the
                        // guest's MeetingId. The response is serialized and parsed back into a
                        // dynamic object.
                        var res = JsonHelper.Json<dynamic>(JsonConvert.SerializeObject(
                            await providerObject.ExecuteActionAsync(ActionIds.Update, new UpdateRequest
                            {
                                ObjectName = "Events",
                                ObjectFilter = new SelectRequest
                                {
                                    Query = "select * from events where meetingId = @id",
                                    Parameter = new Dictionary<string, object>
                                    {
                                        {
                                            "@id", Convert.ToInt64(eventGuests.MeetingId)
                                        }
                                    }
                                },
                                Object = new
                                {
                                    RecordStatusId = 3
                                }
                            }
                            )));

                        // Finds the meeting of the event being saved by its recordId.
                        SelectRequest sreq = new SelectRequest
                        {
                            Query = "select meetingId from events where recordId = @id",
                            Parameter = new Dictionary<string, object>
                            {
                                {
                                    "@id", Convert.ToInt64(request.RecordId)
                                }
                            }
                        };
                        var uReq1 = await providerObject.ExecuteActionAsync(Resources.ActionIds.Select, sreq);
                        var uJToken = uReq1.Data().Children;

                        if (uJToken is List<object> { Count: > 0 } chE)
                        {
                            // The first row supplies MeetingId for the meeting update.
                            ExpandoObject obj = (ExpandoObject)chE[0];
                            if (uJToken is List<object> { Count: >= 0 } m)
                            {
                                // The same meeting row is updated once for each selected guest,
                                // each time with the same values.
                                var req = new UpdateRequest
                                {
                                    ObjectName = "Meetings",
                                    Object = new
                                    {
                                        RecordId = obj.Get<long>("MeetingId"),
                                        RecordStatusId = 3
                                    }
                                };

                                var isSuccess = await providerObject.ExecuteActionAsync(ActionIds.Update, req);
                            }
                        }
                    }
                
            }

            // The base class produces the response after all the updates above have been sent.
            return await base.ExecuteAsync(request, providerObject);
        }
    }
}
