/*
 * Before a form is saved, makes sure the city named in the submitted "City" field exists as a
 * local record, along with its country, state and district. It asks the "city_get" integration
 * service for the city's full hierarchy and looks each level up locally by name. Any missing level
 * is created through its create form, parent first, so each child can carry its parent's new id.
 * The city itself is then saved through the city create form. Any failure returns an error
 * response and stops the chain; on success the submitted values, now holding "cityname", are
 * returned with the default key.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using Unibase.Core.Helpers;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Registered as a pre-action under the Actions.CityAutoPortabilityPreActionProvider key, which
    /// is also the only entry in AppliedApps.
    /// </summary>
    public class CityAutoPortabilityPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            // Uses the runtime type, so a subclass reports its own assembly-qualified name.
            get { return GetType().AssemblyQualifiedName; }
        }

        public string FormActionName => "CityAutoPortabilityPreAction";

        public string Description => "City Auto Portability Pre Action";

        public UniqueKey UniqueId => Actions.CityAutoPortabilityPreActionProvider;

        public int ActionType => (int)ActionTypes.PreAction;

        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CityAutoPortabilityPreActionProvider };

        /// <summary>
        /// The "City" value is read before the try block, so a missing key or null value surfaces
        /// as an exception to the caller rather than as an error response.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic recordValue = providerObject.IdValue;
            var requestValue = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // formValues is the same object as RequestObject, so writing "cityname" below also
            // changes the Obj returned at the end.
            IDictionary<string, object> formValues = requestValue;
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            var cityManager = DependencyConfig.Resolve<ICityManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();


            // optionRequest is used for the manager lookups and form fetches, while the saves
            // receive the original request.
            var optionRequest = SelectRequest.FromRequest(request);

            // The same connection value is reused by the state and district scalar queries further
            // down.
            var connection = GetConnectionAsync(request);
            string Citycode = formValues["City"].ToString();
            IDictionary<string, object> getCityRequest = new ExpandoObject();
            // The integration payload carries the submitted value under "cityname", so the service
            // is queried by name.
            getCityRequest["cityname"] = Citycode;

            var integratorManager = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();
            executeService.PayLoad = getCityRequest as ExpandoObject;
            var cityResponse = integratorManager.ExecuteRequestByServiceCodeAsync(request, "city_get", executeService).GetAwaiter().GetResult();
            // A service-level error returns the service's message with the code
            // "ExpectationFailed", which is the enum's name rather than its number.
            if (cityResponse.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), cityResponse.Message);
            }
            try
            {
                // The response is parsed twice: first the outer JSON object, then its "result"
                // member is turned back into text and parsed as a list of rows. A missing "result"
                // key throws and is caught below with code "417".
                var jsonConverter = JsonHelper.DeserializeJson(cityResponse.Result.ToString(), typeof(Dictionary<string, object>)) as Dictionary<string, object>;
                var jsonConverte1 = JsonHelper.DeserializeJson(jsonConverter["result"].ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;

                // Only the first row is used; an empty list means the service knows no city of
                // that name.
                if (jsonConverte1.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Name Not Found");
                }


                // Each of these keys must be present in the first row; a missing key throws into
                // the catch block.
                var cityCode = jsonConverte1[0]["citycode"].ToString();
                var cityName = jsonConverte1[0]["cityname"].ToString();
                var distictcode = jsonConverte1[0]["districtcode"].ToString();
                var districtName = jsonConverte1[0]["districtname"].ToString();
                var stateCode = jsonConverte1[0]["statecode"].ToString();
                var stateName = jsonConverte1[0]["statename"].ToString();
                var countryCode = jsonConverte1[0]["countrycode"].ToString();
                var countryName = jsonConverte1[0]["countryname"].ToString();
                // Nationality is optional: it stays an empty string when the key is absent or its
                // value is null, and it is used only if a country has to be created.
                var nationality = string.Empty;
                if (jsonConverte1[0].ContainsKey("nationality"))
                {
                    if (jsonConverte1[0]["nationality"] != null)
                    {
                        nationality = jsonConverte1[0]["nationality"].ToString();

                    }
                }
                var description = jsonConverte1[0]["description"].ToString();
                // A zero id means that level was not found locally and triggers its creation
                // further down.
                long cityId = 0;
                long districtId = 0;
                long stateId = 0;
                long countryId = 0;
                if (cityName == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Name - '" + cityName + "' not found");
                }
                // Written back into the form values, so the returned object carries the service's
                // spelling of the name.
                formValues["cityname"] = cityName;
                // A city found by name keeps its local id, which is later sent as cityid on the
                // city save; otherwise cityid stays 0.
                var getCityExistAsync = await cityManager.GetCityByNameAsync(optionRequest, cityName);
                if (getCityExistAsync.Result != null)
                {
                    cityId = getCityExistAsync.Result.CityId;
                }
                // Country, state and district names are each required; an empty one returns an
                // error before anything is created. For example, an empty state name yields "State
                // Name - '' not found".
                if (!string.IsNullOrEmpty(countryName))
                {
                    var getCountryExistAsync = await cityManager.GetCountryByNameAsync(optionRequest, countryName);
                    if (getCountryExistAsync.Result != null)
                    {
                        countryId = getCountryExistAsync.Result.CountryId;
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Country Name - '" + countryName + "' not found");
                }
                if (!string.IsNullOrEmpty(stateName))
                {

                    // States are matched by name alone, not by parent. A same-named record under
                    // another country is reused.
                    var getStateQuery = new Select()
                                          .From("GALMELIOCRM_STATES")
                                          .Where("statename", stateName)
                                          .Columns("stateid");
                    // stateId takes whatever the scalar query returns; only a value of 0 leads to
                    // state creation below.
                    var getStateExist = await dbContext.ExecuteScalarAsync<long>(connection, getStateQuery.ToString(), Unibase.Data.Enums.InstructionType.Sql, getStateQuery.GetParameters(SqlDialect.Default()));
                    stateId = getStateExist;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "State Name - '" + stateName + "' not found");
                }
                if (!string.IsNullOrEmpty(districtName))
                {

                    // Districts, unlike states, are matched within the state id found above, so a
                    // district with the same name under another state is not reused. If no state
                    // was found, stateId is 0 at this point.
                    var getDistrictQuery = new Select()
                                          .From("GALMELIOCRM_DISTRICTS")
                                          .Where("districtname", districtName)
                                          .Where("stateid", stateId)
                                          .Columns("Districtid");
                    var getDistrictExist = await dbContext.ExecuteScalarAsync<long>(connection, getDistrictQuery.ToString(), Unibase.Data.Enums.InstructionType.Sql, getDistrictQuery.GetParameters(SqlDialect.Default()));
                    districtId = getDistrictExist;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "District Name - '" + districtName + "' not found");
                }
                // Levels are created top down because each child form posts its parent's id: a
                // country created here supplies the countryid for a new state, whose id in turn
                // goes into a new district.
                if (countryId == 0)
                {
                    var CountryObject = "Galmelio_Platform_Crm_Countries_App_Countries_CreateForm";
                    long CountryFormId = 0;
                    // Each create form is located by its object name; if the platform has no such
                    // form, the chain stops with a "Form Not Found" error for that level.
                    var formjson = await formManager.GetFormAsync(optionRequest, CountryObject);
                    if (formjson.Result != null)
                    {
                        CountryFormId = formjson.Result.FormId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Country Form Not Found");
                    }
                    dynamic postCountry = new ExpandoObject();
                    // Series and code are posted as "0" and the id as the current 0 value,
                    // together with the code and name from the service.
                    postCountry.seriesid_Name = "0";
                    postCountry.nationality = nationality;
                    postCountry.code = "0";
                    postCountry.countryid = countryId;
                    postCountry.CountryCode = countryCode;
                    postCountry.CountryName = countryName;
                    var submitData = await formManager.SaveDynFormAsync(request, CountryFormId, postCountry);
                    // The returned key becomes the country id used by the state step; a failed
                    // save returns the platform's message instead.
                    countryId = submitData.Result;
                    if (submitData.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", submitData.Message);
                    }

                }
                if (stateId == 0)
                {
                    // Same pattern as the country step. The new state is posted under countryId,
                    // with countryid_countryname carrying the country name alongside it.
                    var giftCardObject = "Galmelio_Platform_Crm_States_App_States_CreateForm";
                    long giftFormId = 0;
                    var formjson = await formManager.GetFormAsync(optionRequest, giftCardObject);
                    if (formjson.Result != null)
                    {
                        giftFormId = formjson.Result.FormId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "State Form Not Found");
                    }
                    dynamic postState = new ExpandoObject();
                    postState.seriesid_Name = "0";
                    postState.countryid_countryname = countryName;
                    postState.countryid = countryId;
                    postState.code = "0";
                    postState.stateid = stateId;
                    postState.StateCode = stateCode;
                    postState.StateName = stateName;
                    var submitData = await formManager.SaveDynFormAsync(request, giftFormId, postState);
                    // The new state's key feeds the district step as its parent id.
                    stateId = submitData.Result;
                    if (submitData.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", submitData.Message);
                    }

                }
                // Same pattern again: the new district is posted under stateId, with
                // stateid_statename carrying the state name.
                if (districtId == 0)
                {
                    var DistrictObject = "Galmelio_Platform_Crm_Districts_App_Districts_CreateForm";
                    long DistrictFormId = 0;
                    var formjson = await formManager.GetFormAsync(optionRequest, DistrictObject);
                    if (formjson.Result != null)
                    {
                        DistrictFormId = formjson.Result.FormId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "District Form Not Found");
                    }
                    dynamic postDistrict = new ExpandoObject();
                    postDistrict.seriesid_Name = "0";
                    postDistrict.stateid_statename = stateName;
                    postDistrict.stateid = stateId;
                    postDistrict.code = "0";
                    postDistrict.districtid = districtId;
                    postDistrict.DistrictCode = distictcode;
                    postDistrict.DistrictName = districtName;
                    var submitData = await formManager.SaveDynFormAsync(request, DistrictFormId, postDistrict);
                    // The new district's key becomes the parent id sent with the city save.
                    districtId = submitData.Result;
                    if (submitData.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", submitData.Message);
                    }

                }

                // The city form is saved on every run that gets this far, whether or not the city
                // already existed locally.
                var cityObject = "Galmelio_Platform_Crm_Cities_App_Cities_CreateForm";
                long cityFormId = 0;
                var citysformjson = await formManager.GetFormAsync(optionRequest, cityObject);
                if (citysformjson.Result != null)
                {
                    cityFormId = citysformjson.Result.FormId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Form Not Found");
                }
                dynamic postCity = new ExpandoObject();
                postCity.districtid_districtname = districtName;
                postCity.seriesid_Name = "0";
                postCity.districtid = districtId;
                postCity.code = "0";
                // cityId is the local id found by name, or 0 if none was found.
                postCity.cityid = cityId;
                postCity.CityCode = cityCode;
                postCity.CityName = cityName;
                postCity.description = description;

                // Only the status is checked; the key returned by the city save is not used
                // further.
                var submitData1 = await formManager.SaveDynFormAsync(request, cityFormId, postCity);
                if (submitData1.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", submitData1.Message);
                }
            }
            catch (Exception exc)
            {
                // Any exception inside the block, such as a missing key or failed parsing, becomes
                // an error with code "417" and the exception message.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", exc.Message);
            }

            //response object
            FormActionResponse formActionResponse = new FormActionResponse();
            // Obj is the submitted values cast to ExpandoObject, now holding "cityname"; PkValue
            // passes the default primary key through unchanged.
            formActionResponse.Obj = formValues as System.Dynamic.ExpandoObject;
            formActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

    }
}
