/*
 * Runs as a form action for event preferences: it takes the submitted record, looks up a stored
 * preference with the same name under the same event, and if one exists writes that row's
 * preferenceid into the record. The record is then returned inside a success response, whatever
 * the lookup found.
 */
using Galmelio.Communications.Resources;
using System.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Communication.Providers.ActionProviders
{
    class EventPreferencesPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "Event Preferences Pre";

        public string Description => "Event Preferences Pre ActionProvider";
        public int ActionType => 1;
        public UniqueKey UniqueId => Actions.EventPreferencesPre;
        /// <summary>
        /// Only this provider's own action key appears in the list.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {Actions.EventPreferencesPre};
            }
        }
        

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var userId = providerObject.IdValue;
            var docObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultKey = providerObject.DefaultPKValue;
            IDictionary<string, dynamic> record = docObject;
            var prefName = record["preferencename"].ToString();
            var selectRequest = SelectRequest.FromRequest(request);
            var eventId = 0L;
            // A record without an eventid keeps eventId at 0, and that skips the lookup below.
            if (record.ContainsKey("eventid"))
            {
                eventId = Convert.ToInt64(record["eventid"].ToString());
            }

            var preferenceId = 0L;
            // The lookup needs both a non-empty name and a nonzero event id; otherwise the record
            // goes back unchanged.
            if (!string.IsNullOrEmpty(prefName) && eventId != 0)
            {
                // Only the first row after ordering on preferenceid is kept, so several rows with
                // one name under one event resolve to a single id.
                var pref = new Select("galmeliocommunications_eventpreferences").Columns("preferenceid",
                            "preferencename").Where(Exp.And(Exp.Eq("preferencename", prefName),
                                                               Exp.Eq("eventid", eventId))).OrderBy("preferenceid", false).Top(1).ToString();
                List<Parameter> param = new List<Parameter>();
                param.Add(new Parameter("preferencename", prefName));
                param.Add(new Parameter("eventid", eventId));
                var prefsData = await GetDataTableAsync(selectRequest, pref, param);
                // If nothing matches, the record is left without a new preferenceid.
                if (prefsData.Rows.Count > 0)
                {
                    preferenceId = prefsData.Rows[0][0];
                    prefName = prefsData.Rows[0][1];
                    record["preferenceid"] = preferenceId;
                }
            }

            // The same success message is returned whether or not a match was found.
            return ActionResponse<FormActionResponse>
                                                     .CreateSuccessResponse("Preference Saved Successfully.", record as FormActionResponse);
        }
    }
}
