/*
 * Runs after a meeting form is saved: it rewrites the meeting's followers, records its tag items
 * and can book a conference for it. The public ExecuteAsync unpacks the provider object and passes
 * it to the private overload. That overload reads the meetings doc parameters and the raw request
 * dictionary, then works out the version guid and reference id that link followers, tags and
 * conference to the meeting. A new meeting takes these from the submitted parameters; an existing
 * one takes them from the stored meeting. Conference creation is started without being awaited, so
 * its outcome never changes the success response returned to the form.
 */
using Galmelio.Communication.Managers;
using Galmelio.Communications.Resources;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Entities;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Helpers;
using Dapper;

using System.Security.Cryptography.X509Certificates;




using Newtonsoft.Json;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Conference.Enums;
using Json = Unibase.Core.Helpers.JsonHelper;
using Unibase.Core.Helpers.Conference.Requests;
using Unibase.Core.Helpers.Conference.Enums;
using Unibase.Core.Helpers;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider bound to Actions.Meetings; it uses _repository and GetConnectionAsync
    /// from BaseManager for the follower delete and the tag cleanup query.
    /// </summary>
    class MeetingPostActionProvider :BaseManager, IFormActionProvider
    {

        /// <summary>
        /// Returns the full type name of this class as a fixed string, so it must be updated if the
        /// class is moved or renamed.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Communication.Objects.Providers.ActionProviders.MeetingPostActionProvider";
            }
        }


        public string FormActionName
        {
            get
            {
                return "Meetings";
            }
        }

        public string Description
        {
            get
            {
                return "Meetings ActionProvider";
            }
        }

        /// <summary>
        /// The same Actions.Meetings key is returned by AppliedApps, so this provider identifies
        /// itself by the app it applies to.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.Meetings;
            }

        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        

        //Conference Integration

        private async void _CreateConferenceAsync(SelectRequest srequest, IDictionary<string, object> requestObj, IDictionary<string, object> parameters,long meetingid)
        {
            // The try covers the whole body, so a missing dictionary key, an unparsable date or
            // flag, or a failed user lookup ends the booking attempt silently.
            try
            {
            List<Unibase.Core.Helpers.Conference.Requests.Participant> meetingparticipants = new List<Unibase.Core.Helpers.Conference.Requests.Participant>();
            Unibase.Core.Helpers.Conference.Requests.Participant participant = new Unibase.Core.Helpers.Conference.Requests.Participant();
            // Once "assignedcolleagues" is present, "assignedcontacts" is read as well and must
            // exist, or the indexer throws into the catch.
            if (requestObj.ContainsKey("assignedcolleagues"))
            {
                
                IIdentityManager identityManager = Unibase.Dependency.DependencyConfig.Resolve<IIdentityManager>();
                // Colleagues and contacts are joined into one pipe list, e.g. "12|15" and "40"
                // give "12|15|40".
                string meetingusers = requestObj["assignedcolleagues"].ToString();
                meetingusers = meetingusers + "|" + requestObj["assignedcontacts"].ToString();
               
                if (!String.IsNullOrEmpty(meetingusers))
                {
                    List<string> users = meetingusers.Split("|").ToList();
                
                    foreach (var user in users)
                    {
                        // Tokens that are empty or not numeric leave _userid at 0 and are skipped,
                        // e.g. "12||40" yields only 12 and 40.
                        long _userid = 0;
                        long.TryParse(user, out _userid);
                        
                        if (_userid != 0)
                        {
                            // One identity lookup per id, used only to fill ParticipantName.
                            SelectResponse < User > userinfo = await identityManager.GetUserAsync(srequest, _userid);
                           
                            // The logged-in user is marked Host; every other id is a plain
                            // Participant.
                            ParticipantType participantType = Unibase.Core.Helpers.Conference.Enums.ParticipantType.Participant;
                            if (_userid == srequest.Identity.UserId)
                            {
                                participantType = Unibase.Core.Helpers.Conference.Enums.ParticipantType.Host;
                            }
                            participant = new Unibase.Core.Helpers.Conference.Requests.Participant
                            {
                                ParticipantId = (System.Convert.ToInt64(_userid)),
                                ParticipantName = userinfo.Result.UserName,
                                Code = "",
                                ParticipantType = participantType

                            };
                            meetingparticipants.Add(participant);
                        }
                    }
                }
            }
                //validate logged user in participant list
                Unibase.Core.Helpers.Conference.Requests.Participant currentUser = meetingparticipants.Where(user => user.ParticipantId == srequest.Identity.UserId).FirstOrDefault();
                // When the requester was not in the list, for example because "assignedcolleagues"
                // was absent, they are added as host using the identity's Name, so the conference
                // always has the requester as a participant.
                if(currentUser == null)
                {
                    meetingparticipants.Add(new Unibase.Core.Helpers.Conference.Requests.Participant
                    {
                        ParticipantId = (srequest.Identity.UserId),
                        ParticipantName = srequest.Identity.Name,
                        Code = "",
                        ParticipantType = Unibase.Core.Helpers.Conference.Enums.ParticipantType.Host

                    });
                }   




            // Subject, description, dates and version guid come from the doc parameters, while the
            // feature flags come from the raw request dictionary.
            var MeetingSubject = parameters["meetingsubject"].ToString();    

            var Description = parameters["description"].ToString();
            var startdate = parameters["startdate"].ToString();
            var enddate = parameters["enddate"].ToString();
            var versionguid = parameters["versionguid"].ToString();
            var IsControlAllowed = requestObj["iscontrolallowed"].ToString();
            var IsMultipleSharingAllowed = requestObj["ismultiplesharingallowed"].ToString();
            var IsRecordingRequired = requestObj["isrecordingrequired"].ToString();
            var IsScreenShareRequired = requestObj["isscreensharerequired"].ToString();
            var IsOpened = requestObj["isopened"].ToString();
            
            // Dates go through Convert.ToDateTime with the current culture, and the flags go
            // through Convert.ToBoolean, which accepts only "true" or "false" in any case; "1"
            // would throw into the catch.
            Unibase.Core.Helpers.Conference.Requests.Conference conObj = new Unibase.Core.Helpers.Conference.Requests.Conference
            {
                ConferenceId = meetingid,
                ConferenceName = System.Convert.ChangeType(MeetingSubject,typeof(string)).ToString(),
                Description = System.Convert.ChangeType(Description, typeof(string)).ToString(),
                StartDateTime = System.Convert.ToDateTime(startdate),
                EndDateTime = System.Convert.ToDateTime(enddate),
                Duration = DateTime.Now,
                ConferenceType = ConferenceType.PublicConference,
                ChannelType = ChannelType.AudioVideo,
                CallbackUrl = "",
                RefGuid = System.Convert.ChangeType(versionguid, typeof(string)).ToString(),
                Participants = meetingparticipants,
                IsControlAllowed = System.Convert.ToBoolean(IsControlAllowed),
                IsMultipleSharingAllowed = System.Convert.ToBoolean(IsMultipleSharingAllowed),
                IsRecordingRequired = System.Convert.ToBoolean(IsRecordingRequired),
                IsScreenShareRequired = System.Convert.ToBoolean(IsScreenShareRequired),
                IsOpened = System.Convert.ToBoolean(IsOpened)

            };
            // TryParse leaves false when "isopened" is not a boolean, and the branch then replaces
            // the ConferenceType set above: open gives PublicConference, anything else gives
            // Conference.
            var isOpenMeeting = false;
            bool.TryParse(requestObj["isopened"].ToString(), out isOpenMeeting);
            if(isOpenMeeting)
            {
                conObj.ConferenceType = Unibase.Core.Helpers.Conference.Enums.ConferenceType.PublicConference;
            }
            else
            {
                conObj.ConferenceType = Unibase.Core.Helpers.Conference.Enums.ConferenceType.Conference;
            }

            // The meeting id is sent as ConferenceId, so the conference is keyed to the meeting's
            // reference id.
            var ClientResponse = await Unibase.Core.Helpers.ConferenceHelper.CreateAsync(conObj);
            }
            catch (Exception)
            {
                // The meeting is already saved; a conference that cannot be booked leaves it as it is.
            }

        }

        /// <summary>
        /// Does the real work; its first argument is used for writes, while srequest is derived
        /// from it for reads.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,object IdValue, ExpandoObject obj,List<DocParameter> docParametersList, long defaultPKValue)
        {
            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> RequestObj = obj;
            // Doc parameters are read from the "DocParameters" entry of the expando, not from the
            // docParametersList argument; the cast throws if that entry is another type.
            List<DocParameter> DocParameters = (List<DocParameter>)RequestObj["DocParameters"];
            // The match ignores case; if no entry matches, docParameter is null and the next line
            // throws.
            var docParameter = DocParameters.Find(x => x.DocType.ToLower() == "galmeliocommunications_meetings");
            var Parameters = docParameter.Parameters;
            // The as-cast gives null when "RequestObj" is not a dictionary, and later ContainsKey
            // calls would then throw.
            var requestObj = RequestObj["RequestObj"] as IDictionary<string, object>;


            var _appManager = DependencyConfig.Resolve<IAppManager>();
            // The installed meetings app is looked up by its key, and its InstalledAppId is stored
            // on the follower record.
            var _app = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Platform_Communication_Meetings_App_Meetings");
            var installedAppResponse = _app;
            var installedappid = installedAppResponse.Result.InstalledAppId;

            var _followerManager = DependencyConfig.Resolve<IFollowerManager>();

            var _identityManager = DependencyConfig.Resolve<IIdentityManager>();
            var tagManager = DependencyConfig.Resolve<ITagManager>();

            var _db = DependencyConfig.Resolve<IDbContext>();

            dynamic tagitemid = 0;
            bool isNewMeeting;


            dynamic guid = "";
            dynamic refid = 0;
            // The primary key is converted to the type named by Pk_DatatypeUniqueKey; a value of
            // 0, e.g. "__Id" = "0", marks a new meeting.
            var pkValue = System.Convert.ChangeType(Parameters["__Id"], System.Type.GetType(docParameter.Pk_DatatypeUniqueKey));
            var _meetingManager = DependencyConfig.Resolve<Galmelio.Communication.Managers.IMeetingManager>();
            var PrimaryKeyColumn = docParameter.PrimaryKeyColumn;
            //get GUID
            
            if(System.Convert.ToInt64(pkValue) == 0)
            {
                // For a new meeting, guid and refid come from the submitted versionguid and
                // meetingid.
                isNewMeeting = true;
                guid = System.Convert.ChangeType(Parameters["versionguid"].ToString(), System.Type.GetType("System.String"));
                refid= System.Convert.ChangeType(Parameters["meetingid"].ToString(), System.Type.GetType("System.Int64"));
            }
            else
            {
                // For an existing meeting, the guid comes from the stored meeting and refid is the
                // primary key itself.
                isNewMeeting = false;
                SelectResponse<Galmelio.Communication.Infos.Meeting> MeetingResponse = await _meetingManager.GetMeetingAsync(srequest, System.Convert.ToInt64(pkValue));
                guid = MeetingResponse.Result.VersionGuid;
                refid = System.Convert.ToInt64(pkValue);
            }
            
            // The check looks at Parameters, but the values are read from requestObj, where both
            // "assignedcolleagues" and "meetingfollowers" must then exist.
            if (Parameters.ContainsKey("meetingfollowers")|| Parameters.ContainsKey("assignedcolleagues"))
            {
                string users = requestObj["assignedcolleagues"].ToString();
                string meetingFollowers = requestObj["meetingfollowers"].ToString();
                // Merge rules: users "5|6" with followers "9" give "5|6|9"; users "0" with
                // followers "9" give "9"; followers "0" or empty leave users unchanged.
                if (users != "0" && users != "" && meetingFollowers != "0" && meetingFollowers != "")
                    users = users + "|" + meetingFollowers;
                else if (meetingFollowers != "0" && meetingFollowers != "")
                    users = meetingFollowers;
                // "0" or empty means nobody is selected, so existing followers are left untouched.
                if (!String.IsNullOrEmpty(users) && users != "0")
                {
                    // The follower manager takes comma-separated ids, so "5|6|9" becomes "5,6,9".
                    var contactUIDs = users.Replace('|', ',');
                    var UIDs = contactUIDs;
                    
                    // For an existing meeting, every current follower row for the guid is deleted
                    // before the new list is saved, so the list is replaced rather than extended;
                    // rows with FollowerId 0 are skipped.
                    if (!System.Convert.ToBoolean(isNewMeeting))
                    {
                        var contactIds = await _followerManager.GetFollowersAsync(srequest, guid);
                        if (contactIds.Result.Count >0)
                        {
                            foreach (var contactId in contactIds.Result)
                            {
                                long followerId = contactId.FollowerId;
                                if (followerId != 0)
                                {
                                    await _repository.DeleteAsync<FollowerEntity>(request, followerId);
                                }
                            }
                        }
                    }

                    // The follower request ties the contact ids to the meeting's guid, refid and
                    // installed app, and marks them as neither managers nor system-generated.
                    Unibase.Platform.Forms.Requests.Follower follower = new Unibase.Platform.Forms.Requests.Follower
                    {
                        ContactIds = UIDs,
                        FollowGuid = guid,
                        FollowId = System.Convert.ToInt64(refid),
                        InstalledAppId = System.Convert.ToInt64(installedappid),
                        IsManager = false,
                        IsSystemGenerated = false

                    };
                    await _followerManager.SaveFollowerAsync(request, follower);
                }
            }

            //Saving TagItems to Tagitems Table

            if (requestObj.ContainsKey("TagControl"))
            {
                // Converting to object and back to string yields the same text; the literal "[]"
                // is treated as an empty tag control.
                string tagitems = System.Convert.ChangeType(requestObj["TagControl"].ToString(), typeof(System.Object)).ToString();

                if (!(tagitems == "[]"))
                {

                    //Tag item control
                    List<Dictionary<string, object>> responselist = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(tagitems);

                    if (responselist.Count > 0)
                    {
                        for (var i = 0; i < responselist.Count; i++)
                        {


                            // Each entry's "TagItems" value is itself JSON text, so it is
                            // deserialized a second time below.
                            string retrievedTagItem = responselist[i]["TagItems"].ToString();

                            string tagitem = retrievedTagItem.ToString();

                            List<ExpandoObject> responsetaglist = JsonHelper.DeserializeJson<List<ExpandoObject>>(tagitem);

                            // After this loop, tagitemid holds the TagId of the last item in the
                            // group; an empty group keeps the value left by the previous group, or
                            // the initial 0.
                            for (int j = 0; j < responsetaglist.Count; j++)
                            {
                                IDictionary<string, object> item = responsetaglist[j] as IDictionary<string, object>;
                                tagitemid = System.Convert.ChangeType(item["TagId"], typeof(object)).ToString();

                            }
                                                
                            // A non-zero TagId saves one tag item linked to the meeting's guid and
                            // refid.
                            if (System.Convert.ToInt64(tagitemid) != 0)
                            {
                                var tagItemResponse = await tagManager.SaveTagItemAsync(request, new Unibase.Platform.Forms.Requests.TagItem
                                {
                                    TagId = System.Convert.ToInt64(tagitemid),
                                    RefGuid = guid,
                                    RefId = System.Convert.ToInt64(refid)

                                });
                            }

                            // A zero TagId with a known refid removes every tag item stored under
                            // that RefId.
                            if (System.Convert.ToInt64(tagitemid) == 0 && refid != 0)
                            {
                                dynamic deleteitemid = "delete  from UnibaseCmn_TagItems where RefId =" + refid + "";

                                // The delete runs on the connection from GetConnectionAsync
                                // through the resolved IDbContext, as plain text SQL.
                                ConnectionInfo dbCon = GetConnectionAsync(request);
                                var tagdeleteResponse = await _db.ExecuteScalarAsync<string>(dbCon, deleteitemid, InstructionType.Text, null);
                            }

                        }
                    } // responselist count
                }
            }


            //Conference Save

            if (requestObj.ContainsKey("isconference"))
            {
                // A conference is booked only when "isconference" parses as true; the call is not
                // awaited, so saving continues and failures stay inside _CreateConferenceAsync.
                bool isConferenceRequired = false;
                bool.TryParse(requestObj["isconference"].ToString(), out isConferenceRequired);
                if (isConferenceRequired)
                {
                    _CreateConferenceAsync(srequest, requestObj, Parameters, System.Convert.ToInt64(refid));
                }

            }

            // The response returns the same expando and defaultPKValue, not the refid worked out
            // above.
            var response_ = new FormActionResponse();
            response_.Obj = obj as ExpandoObject;
            response_.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response_);

        }

        /// <summary>
        /// Interface entry point; it only forwards the provider object's fields to the private
        /// overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new single-item list is built on each read, so callers may change it without affecting
        /// this provider.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>
            { 
                Actions.Meetings
            };
            }
        }
        
    }
}
