/*
 * Reads meetings, guests, events and event-guest links, and edits meeting participant and cohost
 * lists stored as pipe-separated strings. Meetings are read through GetSingleAsync with a filter,
 * while the guest and event reads turn table rows into a JSON string that the delete methods parse
 * back into dictionaries. The participant and cohost deletes first load the meeting with
 * GetMeetingAsync, edit the lists in memory, and then write them back with a raw UPDATE through a
 * resolved IDbContext. The event-guest deletes remove rows through _repository and then query
 * again, reporting success only when no matching rows remain. SaveGuestAsync inserts or updates
 * one event-guest row inside a request transaction and commits only when StartedLocal is set.
 */
using Galmelio.Communication.Infos;
using Galmelio.Communication.Requests;
using Galmelio.CRM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Managers
{
    /// <summary>
    /// The methods here rely on GetSingleAsync, GetDataTableAsync, GetConnectionAsync and
    /// _repository. The SelectMethod and ActionMethod attributes give app, module, method and
    /// parameter names for the methods that carry them.
    /// </summary>
    class MeetingManager : BaseManager, IMeetingManager
    {
        /// <summary>
        /// ParamName1 "meetingid" names the MeetingId argument of the exposed call.
        /// </summary>
        [SelectMethod(AppName = "communications", UniqueName = "galmelio_communications_meetings_getmeeting", ApiName = "get meeting", MethodName = "getmeeting", PackageName = "galmelio", ModuleName = "meetings", ParamName1 = "meetingid", Description = "get meeting by meetingid")]
        public async Task<SelectResponse<Meeting>> GetMeetingAsync(SelectRequest request, long MeetingId)
        {
            // Starts from the filter already on the request so that the caller's conditions are
            // kept. For example, a request filtered by status becomes status AND meetingid = 42.
            var exp = request.Filter();
            // The enum member's ToString supplies the property name used for the equality test.
            exp &= Exp.Eq(Meeting.Property.MeetingId.ToString(), MeetingId);
            // The request object is changed in place, so any later use of the same request still
            // carries this meeting id condition.
            request.Filter(exp);

            return await GetSingleAsync<Meeting>(request);
        }

        /// <summary>
        /// Exposed as removeinvitepeople with meetingid, contactid and contactname as its three
        /// parameters.
        /// </summary>
        [ActionMethod(AppName = "communications", UniqueName = "galmelio_communications_meetings_deleteparticipant", ApiName = "delete meeting Participant", MethodName = "removeinvitepeople", PackageName = "galmelio", ModuleName = "meetings", ParamName1 = "meetingid", ParamName2 = "contactid", ParamName3 = "contactname", Description = "delete invite people")]
        public async Task<ActionResponse<Meeting>> DeleteInvitedPeopleAsync(ActionRequest request, long meetingId, long contactId, string contactName)
        {
            // This empty Meeting is what the success response carries; the updated row is not read
            // back.
            Meeting meeting = new Meeting();
            // Resolved here because the update below is raw SQL rather than a repository save.
            IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
            var srequest = SelectRequest.FromRequest(request);
            // Loads the current meeting so that its four participant columns can be edited and
            // written back in full.
            var meetingInfo = await this.GetMeetingAsync(srequest, meetingId);

            // Id lists and name lists sit in parallel columns: ids in MeetingFollowers and
            // AssignedColleagues, display names in the _Text columns.
            string meetingFollowers = meetingInfo.Result.MeetingFollowers;
            string assignedColleagues = meetingInfo.Result.AssignedColleagues;
            string meetingFollowersText = meetingInfo.Result.MeetingFollowers_Text;
            string assignedColleaguesText = meetingInfo.Result.AssignedColleagues_Text;

            // Split and remove the contact ID and name if they exist
            var separators = new[] { "|" };
            string contactIdStr = contactId.ToString();
            // On a string, ToString returns the same string, so a null contactName throws here
            // before anything is written.
            string contactNameStr = contactName.ToString();

            // Each list is edited on its own, ids by id and names by name. For example, followers
            // "12|34|56" with contactId 34 become "12|56", and "Ann|Bob|Cy" with name "Bob"
            // becomes "Ann|Cy".
            meetingFollowers = RemoveContactFromList(meetingFollowers, contactIdStr, separators);
            meetingFollowersText = RemoveContactFromList(meetingFollowersText, contactNameStr, separators);
            assignedColleagues = RemoveContactFromList(assignedColleagues, contactIdStr, separators);
            assignedColleaguesText = RemoveContactFromList(assignedColleaguesText, contactNameStr, separators);

            // Construct and execute the update query
            string query = $"UPDATE GalmelioCommunications_Meetings " +
                           $"SET meetingfollowers = @meetingfollowers, assignedcolleagues = @assignedcolleagues, " +
                           $"meetingfollowers_text = @meetingfollowers_text, assignedcolleagues_text = @assignedcolleagues_text,lastupdateddate='{DateTime.UtcNow}', " +
                           $"lastupdatedby={request.Identity.UserId} WHERE meetingid = {meetingId}";

            // Only the four list values go in as named parameters; the timestamp, user id and
            // meeting id are already formatted into the query text. A list that was null is
            // written as an empty string.
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("meetingfollowers", meetingFollowers ?? ""));
            parameters.Add(new Parameter("assignedcolleagues", assignedColleagues ?? ""));
            parameters.Add(new Parameter("meetingfollowers_text", meetingFollowersText ?? ""));
            parameters.Add(new Parameter("assignedcolleagues_text", assignedColleaguesText ?? ""));

            // The same connection source as the other reads is used, but the statement runs
            // directly on the IDbContext.
            await dbcon.ExecuteAsync(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Sql, parameters);

            return ActionResponse<Meeting>.CreateSuccessResponse("Participants Deleted Successfully", meeting);
        }

        /// <summary>
        /// Splits the list on the separators and drops empty entries, removes one item that equals
        /// contact exactly (ordinal, case and spaces significant), and rejoins with "|". For
        /// example, "5||7|5" with contact "5" gives [5,7,5], then [7,5], then "7|5".
        /// </summary>
        private string RemoveContactFromList(string list, string contact, string[] separators)
        {
            // A blank list comes back unchanged, including null, which callers turn into "" when
            // they build parameters. A blank contact also leaves the list as it is.
            if (string.IsNullOrWhiteSpace(list) || string.IsNullOrWhiteSpace(contact)) return list;

            var items = list.Split(separators, StringSplitOptions.RemoveEmptyEntries).ToList();

            // List.Remove deletes only the first equal item, so a duplicate entry survives.
            // Because items are compared whole, id "3" never touches "34".
            items.Remove(contact);

            // Join the remaining items and return
            return string.Join("|", items).Replace("  ", " ");
        }

        /// <summary>
        /// Has the same inputs and result as DeleteInvitedPeopleAsync, but edits the lists by
        /// substring replacement instead of splitting them. For each list pair, it picks one of
        /// four cases that depend on where the id and name appear.
        /// </summary>
        public async Task<ActionResponse<Meeting>> DeleteInvitedPeopleAsync_old(ActionRequest request, long meetingId, long ContactId, string ContactName)
        {
            Meeting meeting = new Meeting();
            IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();

            var srequest = SelectRequest.FromRequest(request);
            var meetinginfo = await this.GetMeetingAsync(srequest, meetingId);
            var meetingInfo1 = meetinginfo.Result.MeetingFollowers;
            var assignedInfo = meetinginfo.Result.AssignedColleagues;
            var meetingfollowerText = meetinginfo.Result.MeetingFollowers_Text;
            // A null AssignedColleagues_Text throws ArgumentNullException before any write. The
            // other three values are dereferenced by IndexOf below, so null there throws
            // NullReferenceException.
            var assignedColleaguesText = meetinginfo.Result.AssignedColleagues_Text ?? throw new ArgumentNullException("meetinginfo.Result.AssignedColleagues_Text");
            var meetingFollowers = "";
            var assignedColleagues = "";
            var metfollower_text = "";
            var asigncolleagues_text = "";
            
            // Case one: both "id|" and "name|" occur, which means the contact is not the last
            // entry. Replace removes every occurrence, for example "12|34|56" minus "34|" gives
            // "12|56". Matching is on substrings, not on whole items.
            if (meetingInfo1.IndexOf(ContactId.ToString() + "|", StringComparison.Ordinal) >= 0 && meetingfollowerText.IndexOf(ContactName.ToString() + "|", StringComparison.Ordinal) >= 0)
            {
                meetingFollowers = meetingInfo1.Replace(ContactId.ToString() + "|", "").Replace("  ", " ");
                metfollower_text = meetingfollowerText.Replace(ContactName.ToString() + "|", "").Replace(" ", " ");
            }
            else if (meetingInfo1.IndexOf("|" + ContactId.ToString(), StringComparison.Ordinal) >= 0 && meetingfollowerText.IndexOf("|" + ContactName.ToString(), StringComparison.Ordinal) >= 0)
            {
                // Case two: the contact is last, so the leading pipe is removed with it, for
                // example "12|34" with id 34 gives "12".
                meetingFollowers = meetingInfo1.Replace("|" + ContactId.ToString(), "").Replace("  ", " ");
                metfollower_text = meetingfollowerText.Replace("|" + ContactName.ToString(), "").Replace(" ", " ");
            }
            else if (meetingInfo1.Contains(ContactId.ToString()) && meetingfollowerText.Contains(ContactName.ToString()))
            {
                // Case three: the id and name are present without a neighbouring pipe, so the list
                // holds only this contact. Null here becomes "" when the parameters are built, for
                // example "34" becomes empty.
                meetingFollowers = null;
                metfollower_text = null;
            }
            else
            {
                // Neither form matched for both id and name, so both lists stay as loaded; an id
                // and name pair is only ever edited together.
                meetingFollowers = meetingInfo1;
                metfollower_text = meetingfollowerText;
            }


            // The same four cases for assigned colleagues. This first test uses IndexOf(string)
            // without a comparison, which compares by the current culture rather than ordinally.
            if (assignedInfo.IndexOf(ContactId.ToString() + "|") >= 0 && assignedColleaguesText.IndexOf(ContactName.ToString() + "|") >= 0)
            {
                assignedColleagues = assignedInfo.Replace(ContactId.ToString() + "|", "").Replace("  ", " ");
                asigncolleagues_text = assignedColleaguesText.Replace(ContactName.ToString() + "|", "").Replace(" ", " ");
            }
            else if (assignedInfo.IndexOf("|" + ContactId.ToString(), StringComparison.Ordinal) >= 0 && assignedColleaguesText.IndexOf("|" + ContactName.ToString(), StringComparison.Ordinal) >= 0)
            {
                assignedColleagues = assignedInfo.Replace("|" + ContactId.ToString(), "").Replace("  ", " ");
                asigncolleagues_text = assignedColleaguesText.Replace("|" + ContactName.ToString(), "").Replace(" ", " ");
            }
            else if (assignedInfo.Contains(ContactId.ToString()) && assignedColleaguesText.Contains(ContactName.ToString()))
            {
                assignedColleagues = null;
                asigncolleagues_text = null;
            }
            else
            {
                assignedColleagues = assignedInfo;
                asigncolleagues_text = assignedColleaguesText;
            }
            // Unlike the newer method, this UPDATE sets only the four list columns and leaves
            // lastupdateddate and lastupdatedby untouched.
            string query = "update GalmelioCommunications_Meetings set meetingfollowers=@meetingfollowers ,assignedcolleagues=@assignedcolleagues,meetingfollowers_text=@meetingfollowers_text,assignedcolleagues_text=@assignedcolleagues_text where meetingid=" + meetingId.ToString();
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("meetingfollowers", meetingFollowers ?? ""));
            parameters.Add(new Parameter("assignedcolleagues", assignedColleagues ?? ""));
            parameters.Add(new Parameter("meetingfollowers_text", metfollower_text ?? ""));
            parameters.Add(new Parameter("assignedcolleagues_text", asigncolleagues_text ?? ""));
            await dbcon.ExecuteAsync(this.GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Sql, parameters);

            return ActionResponse<Meeting>.CreateSuccessResponse("Participants Deleted Successfully", meeting);
        }

        /// <summary>
        /// Unlike GetMeetingAsync, this does not read the request's current filter and combine it
        /// with the guid condition.
        /// </summary>
        public async Task<SelectResponse<Meeting>> GetMeetingByGuidAsync(SelectRequest request, string VersionGuid)
        {
            var exp = Exp.Eq(Meeting.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);

            return await GetSingleAsync<Meeting>(request);
        }

        /// <summary>
        /// Reads every column of the guests rows matching GuestId. The rows are returned as JSON
        /// text in Result, not as typed objects, so callers must deserialize them.
        /// </summary>
        public async Task<SelectResponse> GetGuestAsync(SelectRequest request, long GuestId)
        {
            var select = new Select()
              .AllColumns()
              .From("galmeliocommunications_guests")
              .Where("guestid", GuestId);


            // The named parameter guestid is passed along with the value given to Where, and the
            // select's placeholder is expected to bind to it.
            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("guestid", GuestId));

            DataTable dt = await GetDataTableAsync(request, select, parameters);

            // Converts each DataRow into a column-name-to-value dictionary, which System.Text.Json
            // then serializes as a JSON array of objects.
            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
            string resultdata = System.Text.Json.JsonSerializer.Serialize(tabledata);

            SelectResponse  response = new SelectResponse();
            response.Result = resultdata;
            return (response);
        }

        /// <summary>
        /// Same pattern as GetGuestAsync, on the events table keyed by eventid.
        /// </summary>
        public async Task<SelectResponse> GetEventAsync(SelectRequest request, long EventId)
        {
            var select = new Select()
              .AllColumns()
              .From("galmeliocommunications_events")
              .Where("eventid", EventId);


            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("eventid", EventId));

            DataTable dt = await GetDataTableAsync(request, select, parameters);

            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
            string resultdata = System.Text.Json.JsonSerializer.Serialize(tabledata);

            SelectResponse response = new SelectResponse();
            response.Result = resultdata;
            return (response);
        }

        /// <summary>
        /// Returns every eventguests row for the event. DeleteEventGuestAsync uses it both to find
        /// the rows to delete and to check that none remain.
        /// </summary>
        public async Task<SelectResponse> GetGuestsByEventAsync(SelectRequest request, long EventId)
        {
            var select = new Select()
              .AllColumns()
              .From("galmeliocommunications_eventguests")
              .Where("eventid", EventId);


            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("eventid", EventId));

            DataTable dt = await GetDataTableAsync(request, select, parameters);

            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
            string resultdata = System.Text.Json.JsonSerializer.Serialize(tabledata);

            SelectResponse response = new SelectResponse();
            response.Result = resultdata;
            return (response);
        }

        /// <summary>
        /// Looks up eventguests rows by their own key. DeleteEventguestIdsAsync treats an empty
        /// result as proof that the delete took effect.
        /// </summary>
        public async Task<SelectResponse> GetGuestsByEventguestidAsync(SelectRequest request, long EventGuestId)
        {
            var select = new Select()
              .AllColumns()
              .From("galmeliocommunications_eventguests")
              .Where("eventguestid", EventGuestId);


            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("eventguestid", EventGuestId));

            DataTable dt = await GetDataTableAsync(request, select, parameters);

            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
            string resultdata = System.Text.Json.JsonSerializer.Serialize(tabledata);

            SelectResponse response = new SelectResponse();
            response.Result = resultdata;
            return (response);
        }

        /// <summary>
        /// Deletes every guest link of an event row by row through _repository, then reads again.
        /// It reports success only when no row for EventId remains, and error code "417" otherwise.
        /// </summary>
        public async Task<ActionResponse> DeleteEventGuestAsync(ActionRequest request, long EventId)
        {
            // Create select request
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            string __TableName = "galmeliocommunications_eventguests";
            string __PkColumn = "eventguestid";
            SelectResponse guests = await this.GetGuestsByEventAsync(sRequest, EventId);

            // Result holds the JSON string built by GetGuestsByEventAsync, which is parsed back
            // into one dictionary per row.
            List<System.Collections.Generic.Dictionary<string, object>> SystemTextJson = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(guests.Result.ToString());
            long eventguestid = 0;
            // With no rows, the loop is skipped, the second read is empty as well, and the method
            // returns success.
            if (SystemTextJson.Count > 0)
            {
                for (int i = 0; i < SystemTextJson.Count; i++)
                {
                    // The key column is read through ToString and Convert.ToInt64; a row whose id
                    // converts to 0 is skipped rather than deleted.
                    eventguestid = Convert.ToInt64(SystemTextJson[i]["eventguestid"].ToString());
                    if (eventguestid != 0)
                    {

                        // Create options
                        EntityOptions entityoptions = new EntityOptions
                        {
                            TableName = __TableName,
                            PkColumn = __PkColumn,
                            Id = eventguestid
                        };

                        // The per-row delete responses are not inspected; the outcome is judged
                        // only by the read that follows the loop.
                        ActionResponse deleteinfo = await _repository.DeleteAsync(request, entityoptions);
                    }
                }
            }

            // update data
            SelectResponse EventGuests = await this.GetGuestsByEventAsync(sRequest, EventId);
            // A fresh read from the database decides the result, so rows added or left behind by a
            // failed delete both lead to the error response.
            List<System.Collections.Generic.Dictionary<string, object>> SystemTextJson1 = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(EventGuests.Result.ToString());

            if (SystemTextJson1.Count == 0)
            {
                return ActionResponse.CreateSuccessResponse("Guest deleted successfully", null);
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", "Guest deleted failed");
            }


        }

        /// <summary>
        /// Deletes one eventguests row by primary key when Eventguestid is non-zero, then looks
        /// that id up. Success means the lookup found no row, so an id of 0 succeeds only if no row
        /// has key 0.
        /// </summary>
        public async Task<ActionResponse> DeleteEventguestIdsAsync(ActionRequest request, long Eventguestid,long EventId)
        {
            // Create select request
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            string __TableName = "galmeliocommunications_eventguests";
            string __PkColumn = "eventguestid";
         
            if (Eventguestid != 0)
            {

                // Create options
                EntityOptions entityoptions = new EntityOptions
                {
                    TableName = __TableName,
                    PkColumn = __PkColumn,
                    Id = Eventguestid
                };

                // Goes through _repository with table and key options, like DeleteEventGuestAsync,
                // rather than raw SQL.
                ActionResponse deleteinfo = await _repository.DeleteAsync(request, entityoptions);
            }

            // update data
            SelectResponse EventGuests = await this.GetGuestsByEventguestidAsync(sRequest, Eventguestid);
            // An empty list means the row is gone, so success is returned; any remaining row
            // yields error "417".
            List<System.Collections.Generic.Dictionary<string, object>> SystemTextJson1 = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(EventGuests.Result.ToString());

            if (SystemTextJson1.Count == 0)
            {
                return ActionResponse.CreateSuccessResponse("Guest deleted successfully", null);
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", "Guest deleted failed");
            }


        }

        /// <summary>
        /// Saves one event-guest link. EventGuestId 0 inserts a new row with default audit values;
        /// any other id must match an existing row, or the call is refused with "Guest not found".
        /// </summary>
        public async Task<ActionResponse> SaveGuestAsync(ActionRequest request, Galmelio.Communication.Requests.EventGuest obj)
        {
            // The error returns below leave this using block without calling
            // CommitTransactionAsync.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selrequest = SelectRequest.FromRequest(request);
              
                Dictionary<string, object> dict = new Dictionary<string, object>();

                Unibase.Platform.Data.EntityOptions options = new EntityOptions();
                options.PkColumn = "eventguestid";
                options.Id = obj.EventGuestId;
                // IsIdentity marks the key as generated by the database, which is why an insert
                // can pass 0 as the id.
                options.IsIdentity = true;
                options.TableName = "galmeliocommunications_eventguests";
                if (obj.EventGuestId == 0)
                {
                    options.IsNewEntity = true;
                    // The "__IsNewEntity" and "__Id" keys travel in the same dictionary as the
                    // column values handed to SaveAsync.
                    dict.Add("__IsNewEntity", true);
                    dict.Add("__Id", obj.EventGuestId);
                    int status = 1;
                    dict.Add("statusid", status);
                    // Audit and location columns are given empty strings on insert only; updates
                    // leave them out of the dictionary.
                    dict.Add("createdby",  "");

                    dict.Add("createddate", "");
                    dict.Add("latid", "");
                    dict.Add("lngid", "");
                    dict.Add("sourceid", "");
                    dict.Add("versionguid", "");
                    dict.Add("lastupdatedby", "");
                    dict.Add("lastupdateddate", "");
                    dict.Add("deviceid", "");
                    // installedappid is taken from the request object and set only when the row is
                    // new.
                    dict.Add("installedappid", obj.InstalledappId);
                }
                else
                {
                    // Fetches at most one row with this key to confirm that it exists before the
                    // update.
                    Select sql = new Select()
                    .Top(1)
                    .AllColumns()
                    .From("galmeliocommunications_eventguests")
                    .Where("eventguestid", obj.EventGuestId)
                    .OrderBy("eventguestid", false);
                    List<Parameter> parameters = new List<Parameter>();
                    parameters.Add(new Parameter("eventguestid", obj.EventGuestId));

                    DataTable dbdt = await GetDataTableAsync(selrequest, sql, parameters);

                    // When the row exists, the id read from the database is used as the key. The
                    // Remove calls do nothing here because the dictionary is still empty on this
                    // path. When no row is found, there is no guest to update and the save is refused.
                    if (dbdt.Rows.Count > 0)
                    {
                        object eventguestid = dbdt.Rows[0]["eventguestid"];
                        

                        options.IsNewEntity = false;
                        // The key is taken as the raw object from the DataRow, so its type is
                        // whatever the data provider returned for that column.
                        options.Id = eventguestid;
                        dict.Remove("__IsNewEntity");
                        dict.Remove("__Id");
                        dict.Remove("statusid");
                        dict.Remove("createdby");
                        dict.Remove("createddate");
                        dict.Remove("latid");
                        dict.Remove("lngid");
                        dict.Remove("sourceid");
                        dict.Remove("versionguid");
                        dict.Remove("lastupdatedby");
                        dict.Remove("lastupdateddate");
                        dict.Remove("deviceid");
                        dict.Remove("installedappid");
                    }
                    else
                        return ActionResponse.CreateErrorResponse("417", "Guest not found");
                }

                // These four columns are written on both insert and update. On insert eventguestid
                // is still 0 here, and the tenant comes from the caller's identity rather than
                // from obj.
                dict.Add("eventguestid", obj.EventGuestId);
                dict.Add("eventid", obj.EventId);
                dict.Add("tenantid", request.Identity.TenantId);
                dict.Add("guestid", obj.GuestId);


              

                // For an update, only the four columns above are in the dictionary, so only they
                // are changed.
                ActionResponse result = await _repository.SaveAsync(request, options, dict);
                // Any non-success status is passed back as error "417" carrying the repository's
                // message, and the commit is skipped.
                if (result.Status != ResponseStatus.Success)
                    return ActionResponse.CreateErrorResponse("417", result.Message);
                IDictionary<string, object> dictObj = result.Result as IDictionary<string, object>;

               

                // Commits only when the transaction reports StartedLocal; otherwise committing is
                // left to whoever began it.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                return ActionResponse.CreateSuccessResponse($"Guest saved successfully", null);
            }
        }

        /// <summary>
        /// Exposed as deletecohost, taking the meeting id, the cohost id and the cohost's display
        /// text.
        /// </summary>
        [ActionMethod(AppName = "communications", UniqueName = "galmelio_communications_meetings_deletecohost", ApiName = "delete meeting cohost", MethodName = "deletecohost", PackageName = "galmelio", ModuleName = "meetings", ParamName1 = "meetingid", ParamName2 = "cohostid", ParamName3 = "cohost_text", Description = "delete cohosts")]
        public async Task<ActionResponse> DeleteCohost(ActionRequest request , long MeetingId , string CohostId,string Cohost_text)
        {
            SelectRequest Srequest = SelectRequest.FromRequest(request);
            IDbContext dbcon = DependencyConfig.Resolve<IDbContext>();
            // Loads the meeting for its Cohosts and Cohosts_Text columns, which are parallel
            // pipe-separated lists.
            var Meetinginfo = await GetMeetingAsync(Srequest, MeetingId);
            var Cohostinfo = Meetinginfo.Result.Cohosts;
            var cohost_text = Meetinginfo.Result.Cohosts_Text;
            // Split keeps empty entries, so an empty column yields one empty item, which is kept
            // and later trimmed back to "".
            var stringcohost_text = cohost_text.Split('|');
            var stringcohost = Cohostinfo.Split('|');
            // Null means that no item has been kept yet; the branches below depend on whether each
            // list kept anything.
            string Cohostdata = null;
            string Cohostdata_text = null;
            List<string> list = new List<string>(stringcohost);
            List<string> text_list = new List<string>(stringcohost_text);
            // Keeps every id that is not equal to CohostId, removing all occurrences, each
            // followed by "|". For example, "7|8|9" minus "8" gives "7|9|" before trimming.
            foreach (string item in list)
            {
                var cohost = item;
                if(cohost!= CohostId)
                {
                    Cohostdata = Cohostdata + cohost + "|";
                }
            }
            foreach (string item in text_list)
            {
                // Names are trimmed of trailing spaces before the comparison, so "Ann " matches
                // "Ann", and kept names are rewritten in trimmed form; ids are compared untrimmed.
                var cohost = item.TrimEnd(' ');
                if(cohost != Cohost_text)
                {
                    Cohostdata_text = Cohostdata_text + cohost + "|";
                }
            }
            string query = "";
            List<Parameter> parameters = new List<Parameter>();
            
            // Both lists kept items, so the trailing pipe is stripped and the new lists are
            // written as parameters.
            if(Cohostdata != null && Cohostdata_text != null)
            {
                query = "update GalmelioCommunications_Meetings set cohosts=@cohosts ,cohosts_text=@cohosts_text where meetingid=" + MeetingId.ToString();
                parameters.Add(new Parameter("cohosts", Cohostdata.TrimEnd('|')));
                parameters.Add(new Parameter("cohosts_text", Cohostdata_text.TrimEnd('|')));
            }
            else if(Cohostdata == null && Cohostdata_text == null)
            {
                // Both lists are now empty, for example a single cohost "8" with text "Bob", so
                // both columns are set to empty strings.
                query = "update GalmelioCommunications_Meetings set cohosts='' ,cohosts_text='' where meetingid=" + MeetingId.ToString();
            }

            await dbcon.ExecuteAsync(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Sql, parameters);
            // Success is returned with true as the result after the statement runs.
            return ActionResponse.CreateSuccessResponse("Cohost Deleted successfully", true);
        }
    }
}
