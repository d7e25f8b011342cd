/*
 * Prepares a submitted meeting form before it is saved. It fills latitude and longitude from a
 * "meetinglocation" JSON list, or by geocoding the city name when that list gives no city. It
 * rejects dates that cannot be parsed or where the end comes before the start, and turns blank
 * expenses into 0. The changes are written into the same dynamic object, which is returned with
 * the default primary key. The two-argument ExecuteAsync unpacks a FormActionProviderObject and
 * hands off to the five-argument overload.
 */
using System;
using System.Collections.Generic;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Galmelio.Communications.Resources;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.GPS.Managers;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    public class MeetingPreActionProvider : BaseManager, IFormActionProvider
    {

        public string ControllerClass => "Galmelio.Communication.Objects.Providers.ActionProviders.MeetingPreActionProvider";
        public string FormActionName => "Meetings Pre";
        public string Description => "Meetings Pre ActionProvider";
        public UniqueKey UniqueId => Actions.MeetingsPre;
        /// <summary>
        /// The number comes from the PreActionProvider member of FormActionType.
        /// </summary>
        public int ActionType => (int)Unibase.Platform.Forms.Providers.FormActionType.PreActionProvider;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var req = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> reqObject = obj;

            // The geocoding manager is taken from the dependency container on every call, even
            // when no lookup follows.
            var GPSLocationManager = DependencyConfig.Resolve<IGPSLocationManager>();
            // Each of these keys must be present with a non-null value, because the indexer and
            // ToString are called directly.
            var meetingStatus = reqObject["meetingid"].ToString();
            var startDate = reqObject["startdate"].ToString();
            var endDate = reqObject["enddate"].ToString();
            var Plannedexpense = reqObject["plannedexpense"].ToString();
            var ActualExpense = reqObject["actualexpense"].ToString();
            // These stay empty strings when no location is found, and are still written to
            // meetinglatid and meetinglngid below.
            dynamic latId = "";
            dynamic lngId = "";
            dynamic cityName = "";
            if (reqObject.ContainsKey("meetinglocation"))
            {
                var meetingLatLng = reqObject["meetinglocation"].ToString();
                var meetingLatLngList = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(meetingLatLng);
                if (meetingLatLngList.Count > 0)
                {
                        // Each pass overwrites the three values, so only the last entry counts.
                        // With two entries, the second entry's coordinates and city are kept.
                        // Every entry must contain all three keys.
                        for (int i = 0;  i < meetingLatLngList.Count; i++)
                    {
                        latId = meetingLatLngList[i]["MeetingLatId"].ToString();
                        lngId = meetingLatLngList[i]["MeetingLngId"].ToString();
                        cityName = meetingLatLngList[i]["CityName"].ToString();
                    }

                    // The city is copied only if the form already has a cityname field. New keys
                    // are never added.
                    if(cityName !="")
                        if (reqObject.ContainsKey("cityname")) reqObject["cityname"] = cityName;
                    
                }
                meetingLatLng = null;
                meetingLatLngList = null;
            }

            // Geocoding runs only when the location list supplied no city name.
            if (reqObject.ContainsKey("cityname") && cityName == "")
            {

                var CityName = reqObject["cityname"].ToString();

                // A city of "0" is treated the same as no city.
                if (CityName != "" && CityName != "0")
                {
                    var latLongResponse = await GPSLocationManager.GetLatLongByAddressAsync(CityName);

                    // A null result leaves latitude and longitude empty.
                    if (latLongResponse != null)
                    {
                        latId = latLongResponse.Latitude;
                        lngId= latLongResponse.Longitude;
                        if (reqObject.ContainsKey("cityname")) reqObject["cityname"] = CityName;
                    }

                }
            }
            // Both dates are parsed with the current culture; a text that cannot be read as a
            // date returns an error response.
            DateTime convertEndDateN, convertEndStartDate;
            if (!DateTime.TryParse((string)endDate, out convertEndDateN) || !DateTime.TryParse((string)startDate, out convertEndStartDate))
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Start Date and End Date must be valid dates");
            // Equal start and end dates are accepted.
            if (convertEndDateN < convertEndStartDate)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "End Date  cannot be less than Start  Date");

            // The value comes from a dynamic member, so this variable is dynamic. It can change
            // from the empty string to the integer 0, and that 0 is what gets stored.
            if (Plannedexpense == "")
            {
                Plannedexpense = 0;
                if (reqObject.ContainsKey("plannedexpense")) reqObject["plannedexpense"] = Plannedexpense;
            }
            if (ActualExpense == "")
            {
                ActualExpense = 0;
                if (reqObject.ContainsKey("actualexpense")) reqObject["actualexpense"] = ActualExpense;
            }
            if (reqObject.ContainsKey("meetinglatid")) reqObject["meetinglatid"] = latId;
            if (reqObject.ContainsKey("meetinglngid")) reqObject["meetinglngid"] = lngId;
          

            var response = new FormActionResponse();
            // reqObject points to the object passed in, so every change above is already on the
            // caller's object.
            response.Obj = reqObject as ExpandoObject;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// A new list is built on each read. It holds the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.MeetingsPre };
    }
}
