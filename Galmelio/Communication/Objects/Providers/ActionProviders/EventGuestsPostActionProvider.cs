/*
 * Handles the posting of an event form. It reads the events and meetings document parameters,
 * works out whether the event is new, and finds its id and version guid. It then adds guests from
 * any attached tags and from a pipe-separated guest list. Depending on the scan setting, it stores
 * either a QR code path or a generated code on the event row. Finally it derives a status from the
 * meeting's start and end dates and moves the meeting to the first stage configured for that
 * status.
 */
using Galmelio.Communication.Enums;
using Galmelio.Communication.Infos;
using Galmelio.Communication.Managers;
using Galmelio.Communication.Requests;
using System;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Unibase.Platform.Keys;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Apps.Infos;
using System.Data;
using Unibase.Platform.Apps.Requests;
using Unibase.Core.Helpers;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider; the properties identify it to the forms platform, and ExecuteAsync
    /// does all the work once the form has been saved.
    /// </summary>
    internal class EventGuestsPostActionProvider : BaseManager, IFormActionProvider
    {
        /// <summary>
        /// Reports the assembly-qualified name of the runtime type, so a subclass would report its
        /// own type, not this one.
        /// </summary>
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "Event Guests Post"; } }
        public string Description { get { return "Event Guests PostActionProvider"; } }
        public int ActionType { get { return 2; } }
        public UniqueKey UniqueId { get { return Galmelio.Communications.Resources.Actions.EventGuests; } }
        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list does not
        /// affect later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Galmelio.Communications.Resources.Actions.EventGuests }; } }

        /// <summary>
        /// Each early return sends back an error built from the failing call's code and message,
        /// and later steps do not run. Success returns the request object and the provider's
        /// default primary key value.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkvalue = providerObject.IdValue;
            var request_obj = providerObject.RequestObject;
            var DocParameterList = providerObject.DocParametersList;
            var primarykeyValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            var dynamicobj = request_obj as IDictionary<string, object>;
            // The request object must hold a "DocParameters" entry that is a List<DocParameter>.
            // If the entry is missing or has another type, the key lookup or the cast throws.
            var param = ((List<DocParameter>)dynamicobj["DocParameters"]);

            // The match ignores case through ToLower. Find returns null when nothing matches, and
            // both results are used later without a null check, so both document types must be
            // posted.
            DocParameter dynformevents = param.Find(x => x.DocType.ToLower() == "galmeliocommunications_events");
            DocParameter dynformmeetings = param.Find(x => x.DocType.ToLower() == "galmeliocommunications_meetings");

            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IMeetingManager _meetingManager = DependencyConfig.Resolve<IMeetingManager>();
            IEventManager _eventManager = DependencyConfig.Resolve<IEventManager>();

            IDictionary<string, object> formObject = dynformevents.Parameters;
            string pkcolumnname = "";
            dynamic eventId = 0;
            bool isEventNew;
            object versionguid = "";


            // __Id is converted to the type named by Pk_DatatypeUniqueKey. A value of zero marks a
            // new event: for example, __Id "0" sets isEventNew to true and takes the event id from
            // the form's eventid field.
            object idvalue = Convert.ChangeType(formObject["__Id"], Type.GetType(dynformevents.Pk_DatatypeUniqueKey));
            pkcolumnname = dynformevents.PrimaryKeyColumn;
            if (Convert.ToInt64(idvalue) == 0)
            {
                isEventNew = true;
                eventId = Convert.ChangeType(((IDictionary<string, object>)dynformevents.Parameters)["eventid"].ToString(), Type.GetType(dynformevents.Pk_DatatypeUniqueKey));
                versionguid = Convert.ChangeType(formObject["versionguid"].ToString(), Type.GetType("System.String"));
            }
            else
            {
                isEventNew = false;
                eventId = Convert.ToInt64(idvalue);



                // An existing event's version guid comes from the stored event. The loop keeps the
                // last row's value, and if no rows come back, versionguid stays empty.
                var eventresponse = await _meetingManager.GetEventAsync(selectRequest, Convert.ToInt64(idvalue));
                var queryRes = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(eventresponse.Result.ToString());
                if (queryRes.Count > 0)
                {
                    for (int i = 0; i < queryRes.Count; i++)
                    {
                        versionguid = queryRes[i]["versionguid"].ToString();
                    }
                }
            }

            long guestId = 0;
            dynamic tagId = 0;
            string tagCode = "";
            IFollowerManager _guestManager = DependencyConfig.Resolve<IFollowerManager>();

            // Event Guests
            var groupApp = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Platform_Communication_Events_App_Events");
            // TagControl holds JSON text for a list, and only its first element is read for tag
            // items.
            var dynamicObj = dynamicobj["RequestObj"] as IDictionary<string, object>;
            var tagControl = JsonHelper.DeserializeJson(dynamicObj["TagControl"].ToString(), typeof(List<object>), null) as List<object>;
            if (tagControl.Count != 0)
            {
                // Tag guests attached
                ExpandoObject tagObj = (ExpandoObject)JsonHelper.DeserializeJson(tagControl[0].ToString(), typeof(ExpandoObject), null);
                IDictionary<string, dynamic> tagNewObj = tagObj;
                List<Dictionary<string, object>> tagList = new List<Dictionary<string, object>>();
                if (tagNewObj.ContainsKey("TagItems"))
                {
                    dynamic tagItemsJson = tagNewObj["TagItems"].ToString();
                    dynamic tagItemsObj = JsonHelper.DeserializeJson<List<TagItem>>(tagItemsJson);
                    List<TagItem> tagItems = tagItemsObj as List<TagItem>;
                    for (int j = 0; j < tagItems.Count; j++)
                    {
                        // Guests from every tag are collected before saving, so a guest shared by
                        // two tags appears twice in the list; the save loop skips the repeat.
                        var guestResponse = await _eventManager.GetGuestByTagIdAsync(selectRequest, tagItems[j].TagId);
                        var queryRes = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(guestResponse.Result.ToString());
                        tagList.AddRange(queryRes);
                    }
                }
                // Existing guest rows of an existing event are deleted only when the tags produce
                // at least one guest. If no tag guests are found, the current guests are kept.
                if(tagList.Count > 0)
                {
                    if (!Convert.ToBoolean(isEventNew))
                    {
                        await _meetingManager.DeleteEventGuestAsync(request, eventId);
                    }
                    // Deduplication is keyed on guestid. For example, rows with guest ids 5, 7 and
                    // 5 save guests 5 and 7 once each.
                    var savedTagGuests = new HashSet<long>();
                    for (int i = 0; i < tagList.Count; i++)
                    {
                        tagId = Convert.ToInt64(tagList[i]["guestid"].ToString());
                        if (!savedTagGuests.Add((long)tagId))
                        {
                            continue;
                        }
                        // guestId is never changed from 0 in this method, so every new row is sent
                        // with EventGuestId 0.
                        EventGuest eventGuestObj = new EventGuest()
                        {
                            EventId = eventId,
                            EventGuestId = guestId,
                            GuestId = tagId,
                            InstalledappId = groupApp.Result.InstalledAppId

                        };
                        var tagGuestSaved = await _meetingManager.SaveGuestAsync(request, eventGuestObj);
                        if (tagGuestSaved.Status == ResponseStatus.Error)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse(tagGuestSaved.Code, tagGuestSaved.Message);
                    }

                }

            }

            // Guest ids in the guests field are separated by "|". For "12|abc|0|34", TryParse
            // leaves 0 for "abc", and zero entries are skipped, so only 12 and 34 are processed.
            string contacts = formObject["guests"].ToString();
            List<string> guestList = contacts.Split("|").ToList();
            foreach (string ids in guestList)
            {
                long followerId = 0;
                long.TryParse(ids, out followerId);
                if (followerId != 0)
                {
                    EventGuest eventGuestObj = new EventGuest()
                    {
                        EventId = eventId,
                        EventGuestId = guestId,
                        GuestId = followerId,
                        InstalledappId = groupApp.Result.InstalledAppId

                    };
                    // The filter is set on the shared selectRequest, and that same request object
                    // is passed to the later code generation and stage lookups.
                    var guestFilter = Exp.Eq(Eventguests.Property.Guestid.ToString(), followerId);
                    selectRequest.Filter(guestFilter);
                    var checkIsexists = await _eventManager.GetEventGuestAsync(selectRequest, eventId, followerId);
                    // A guest is saved only if no event guest row already exists for this event,
                    // so a guest already added from a tag is not added twice.
                    if (checkIsexists.Result == null)
                    {
                        var guestSaved = await _meetingManager.SaveGuestAsync(request, eventGuestObj);
                        if (guestSaved.Status == ResponseStatus.Error)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse(guestSaved.Code, guestSaved.Message);
                    }
                }

            }
           
            // Converting these strings to System.String leaves their text unchanged. The values
            // are only used to build the QR code text.
            var eventname = Convert.ChangeType(formObject["eventname"].ToString(), Type.GetType("System.String"));
            var fromDate = Convert.ChangeType(((IDictionary<string, object>)dynformmeetings.Parameters)["startdate"].ToString(), Type.GetType("System.String"));
            var toDate = Convert.ChangeType(((IDictionary<string, object>)dynformmeetings.Parameters)["enddate"].ToString(), Type.GetType("System.String"));
            var eventdesc = ((IDictionary<string, object>)dynformevents.Parameters)["eventdescription"].ToString();
            var scanningsetting = Convert.ToInt64(((IDictionary<string, object>)dynformevents.Parameters)["scansetting"]);
            IEventManager eventManager = DependencyConfig.Resolve<IEventManager>();
            // With scansetting 1, the QR code encodes four labelled lines (name, start date, end
            // date, description), and the returned path is written to qrcodepath on the row whose
            // eventid matches.
            if (scanningsetting == 1)
            {
                var text = "Event Name : " + eventname + "\nStart Date : " + fromDate + "\nEnd Date : " + toDate + "\nDescription: " + eventdesc;
                var qrcodepath = await eventManager.GenerateQrCodeAsync(request, eventId, text, "Events");
                var qrcodeUpdate = new Update("galmeliocommunications_events").Value("qrcodepath", qrcodepath).Where(Exp.Eq("eventid", eventId));
                var res = await _repository.ExecuteAsync(request, qrcodeUpdate);
                
                if (res.Status == ResponseStatus.Error)
                {
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)HttpStatusCode.ExpectationFailed).ToString(), "QRcodepath Saving Failed");
                    }

                }

            }
            else if (scanningsetting == 2)
            {
                // Scansetting 2 stores the generated code in the same qrcodepath column. Any other
                // scansetting value leaves that column unchanged.
                var code = eventManager.GenerateRandomCodeAsync(selectRequest, 6);
                var codeUpdate = new Update("galmeliocommunications_events").Value("qrcodepath", code).Where(Exp.Eq("eventid", eventId));
                var codeupdated = await _repository.ExecuteAsync(request, codeUpdate);
                if (codeupdated.Status == ResponseStatus.Error)
                {
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(((int)HttpStatusCode.ExpectationFailed).ToString(), "Code Saving Failed");
                    }

                }
            }


            // The dates are parsed from the meeting parameters with Convert.ToDateTime and
            // compared directly against DateTime.UtcNow, without any time zone conversion.
            DateTime fromDateObj = Convert.ToDateTime(((IDictionary<string, object>)dynformmeetings.Parameters)["startdate"].ToString());
            DateTime toDateObj = Convert.ToDateTime(((IDictionary<string, object>)dynformmeetings.Parameters)["enddate"].ToString());
            DateTime currentDate = DateTime.UtcNow;



            EventStatus eventStatus = EventStatus.Created;

            // The start and end bounds are inclusive. If now falls between them, the status is
            // Active; a start still in the future gives Created; an end already past gives
            // Completed.
            if (fromDateObj <= currentDate && currentDate <= toDateObj)
                eventStatus = EventStatus.Active;
            else if (fromDateObj > currentDate)
                eventStatus = EventStatus.Created;
            else if (toDateObj < currentDate)
                eventStatus = EventStatus.Completed;
            else
                eventStatus = EventStatus.Created;

          
          //Get Stage of the event
            var selectProcessStageMeta = new Select()
            .From("galmeliocommunications_meetings")
            .Columns("installedappid,versionguid,stageid")
            .Where("meetingid", Convert.ToInt64(((IDictionary<string, object>)dynformevents.Parameters)["eventid"].ToString()));
            // The meeting row is looked up by the form's eventid field. A null table returns an
            // error, but an empty table is not checked, so a meeting row must exist before Rows[0]
            // is read.
            var result = await GetDataTableAsync(selectRequest, selectProcessStageMeta.ToString(), selectProcessStageMeta.GetParameters(SqlDialect.Default()));
            if (result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(ResponseStatus.Error.ToString(), "Error while getting event");
            }
            long installedappId = Convert.ToInt64(result.Rows[0]["installedappid"].ToString());
            string eventVersionGuid = result.Rows[0]["versionguid"].ToString();
            long stageId = Convert.ToInt64(result.Rows[0]["stageid"].ToString());
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest selectRequestfs = SelectRequest.FromRequest(request);
            // The target is the first stage for this installed app and this status, passed as its
            // integer value. The stage change moves the meeting from the stage it currently holds
            // (stageId) to that first stage.
            var firstStage = await _stageManager.GetFirstStageAsync(selectRequestfs , installedappId, (int)eventStatus);
            ChangeStage changeStageReq = new ChangeStage() { VersionGuid = eventVersionGuid, StageId = firstStage.Result.StageId, InstalledAppId = installedappId, OldStageId = stageId };
            ActionResponse response = await _stageManager.ChangeStageAsync(request, changeStageReq);
            if (response.Status == ResponseStatus.Error)

            {

                // The error code sent back is the response status name, not an HTTP code.
                return ActionResponse<FormActionResponse>.CreateErrorResponse(response.Status.ToString(), response.Message.ToString());
            }



            // The success payload returns the whole request object, cast to ExpandoObject, along
            // with the default primary key value from the provider object.
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = dynamicobj as ExpandoObject;
            formActionResponse.PkValue = primarykeyValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("sucess", formActionResponse);
        }


    }

}
