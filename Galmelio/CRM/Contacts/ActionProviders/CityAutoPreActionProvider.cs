/*
 * Turns a city chosen on a contact form into stored place records before the form data goes back
 * to the caller. The request object carries JSON text for a list of cities under the "City" key.
 * The first entry's country, state and district names are resolved to ids through the city manager
 * and direct SQL queries. Any of country, state or district that resolves to 0 is created through
 * its own create form, in that order, so each new parent id is ready before its child is saved.
 * The city is then saved through the cities create form, and its id is written back into the
 * request object, which is returned as the action's result.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Forms.Providers;
using Unibase.Data;
using System.Linq;
using Unibase.Data.Enums;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Galmelio.CRM.Places.Infos;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Managers;
using Galmelio.CRM.Places.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Holds no fields; every service it uses is resolved inside ExecuteAsync on each call.
    /// </summary>
    public class CityAutoPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Implementation of IBaseProvider

        /// <summary>
        /// Reports the runtime type's assembly-qualified name, so a subclass reports its own type
        /// rather than this one.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "CityAutoPreAction";

        public string Description => "City Auto Pre Action";

        public UniqueKey UniqueId => Actions.CityAutoPreActionProvider;

        #endregion

        #region Implementation of IActionProvider

        public int ActionType => 1;

        /// <summary>
        /// The applied-apps list holds only this provider's own key, the same key UniqueId returns;
        /// a new list is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CityAutoPreActionProvider };

        /// <summary>
        /// Stops at the first empty name, missing create form or failed save and returns an error
        /// response without running the later steps. A request with no "City" key goes straight to
        /// the success response with its data unchanged.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            dynamic requestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defPkValue = providerObject.DefaultPKValue;

            // The dynamic request object is viewed as a dictionary so fields can be checked and
            // written by key; this same object is returned at the end, so writes to item become
            // the form's resulting data.
            IDictionary<string, object> item = requestObject;

            var dbContext = DependencyConfig.Resolve<IDbContext>();
            var cityManager = DependencyConfig.Resolve<ICityManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();

            // searchRequest is shared by every manager lookup and form fetch below, while the
            // saves are given the original request.
            var searchRequest = SelectRequest.FromRequest(request);
            var connectionInfo = GetConnectionAsync(request);

            if (item.ContainsKey("City"))
            {
                // The "City" value is read as JSON text for a list of cities; only the first entry
                // is used, and a null or empty list leaves the request data untouched.
                string jsonString = item["City"].ToString();
                List<City> customerModel = JsonHelper.DeserializeJson<List<City>>(jsonString);

                if (customerModel != null && customerModel.Count > 0)
                {
                    var CityCode = customerModel[0].CityCode;
                    var CityName = customerModel[0].CityName;
                    var DistrictCode = customerModel[0].DistrictCode;
                    var DistrictName = customerModel[0].DistrictName;
                    var StateCode = customerModel[0].StateCode;
                    var StateName = customerModel[0].StateName;
                    var CountryCode = customerModel[0].CountryCode;
                    var CountryName = customerModel[0].CountryName;
                    var Nationality = customerModel[0].Nationality;
                    var Description = customerModel[0].Description;

                    long CityId = 0;
                    long CountryId = 0;
                    long StateId = 0;
                    long DistrictId = 0;

                    // The chosen city name is copied into the form data before any lookup or
                    // validation runs.
                    item["cityname"] = CityName;

                    #region City Validation

                    // The lookup by name runs before the empty-name check below. A found city's id
                    // is kept, so the city save later receives that id instead of 0.
                    var citymodel = await cityManager.GetCityByNameAsync(searchRequest, CityName);

                    if (CityName == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City  is Required");
                    }
                    else
                    {
                        if (citymodel.Result != null)
                            CityId = citymodel.Result.CityId;
                    }

                    #endregion City validation

                    #region Country Id Validation and Finding

                    // An empty country name stops the action. A name with no match leaves
                    // CountryId at 0, which triggers creation of the country further down.
                    if (!string.IsNullOrEmpty(CountryName))
                    {
                        var Countrymodel = await cityManager.GetCountryByNameAsync(searchRequest, CountryName);

                        if (Countrymodel.Result != null)
                            CountryId = Countrymodel.Result.CountryId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Country Name - '" + CountryName + "' not found");
                    }
                    #endregion CountryId Validation and Finding

                    #region State Validation and Finding

                    // The state is matched by name alone, not within the resolved country; the
                    // stateid of the first matching row becomes StateId.
                    if (!string.IsNullOrEmpty(StateName))
                    {
                        var StateQuery = new Select()
                                     .From("GALMELIOCRM_STATES")
                                     .Where("statename", StateName)
                                     .Columns("stateid");
                        StateId = await dbContext.ExecuteScalarAsync<long>(connectionInfo, StateQuery.ToString(), InstructionType.Sql, StateQuery.GetParameters(SqlDialect.Default()));
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "State Name - '" + StateName + "' not found");
                    }
                    #endregion State Validation and Finding

                    #region District Validation and Finding

                    if (!string.IsNullOrEmpty(DistrictName))
                    {
                        // Unlike the state query, districts are matched within StateId. When the
                        // state is not yet stored, StateId is still 0 here, because the state is
                        // only created further down.
                        var DistrictQuery = new Select()
                                        .From("GALMELIOCRM_DISTRICTS")
                                        .Where("districtname", DistrictName)
                                        .Where("stateid", StateId)
                                        .Columns("Districtid");
                        // As with the state lookup, 0 means no district of this name exists in the
                        // state, so the district is created further down.
                        DistrictId = await dbContext.ExecuteScalarAsync<long>(connectionInfo, DistrictQuery.ToString(), InstructionType.Sql, DistrictQuery.GetParameters(SqlDialect.Default()));
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "District Name - '" + DistrictName + "' not found");
                    }
                    #endregion District Validation and Finding

                    #region Country Dynamic Form Start

                    // Creation runs country, then state, then district, so each new record's id
                    // feeds its child's request. For example, a new country saved with result 12
                    // sets CountryId to 12, and the state request then carries countryid 12.
                    if (CountryId == 0)
                    {
                        var formCategory = "Galmelio_Platform_Crm_Countries_App_Countries_CreateForm";
                        long defaultPKValue = 0;
                        // The create form is looked up by its category name. Its FormId is the
                        // value passed to SaveDynFormAsync to select the form that stores the
                        // record.
                        var model = await formManager.GetFormAsync(searchRequest, formCategory);

                        if (model.Result != null)
                            defaultPKValue = model.Result.FormId;
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Country Form Not Found");
                        }
                        dynamic countryrequestObject = new ExpandoObject();

                        ((IDictionary<String, Object>)countryrequestObject)["seriesid_Name"] = "0";                        
                        ((IDictionary<String, Object>)countryrequestObject)["nationality"] = Nationality;
                        ((IDictionary<String, Object>)countryrequestObject)["code"] = "0";
                        ((IDictionary<String, Object>)countryrequestObject)["countryid"] = CountryId;
                        ((IDictionary<String, Object>)countryrequestObject)["CountryCode"] = CountryCode;
                        ((IDictionary<String, Object>)countryrequestObject)["CountryName"] = CountryName;

                        var t = await formManager.SaveDynFormAsync(request, defaultPKValue, countryrequestObject);

                        if (t.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", t.Message);
                        }
                        // The save's result is taken as the country's id for the state step.
                        CountryId = t.Result;
                    }

                    #endregion Country Dynamic Form Start

                    #region State Dynamic Form Start

                    if (StateId == 0)
                    {
                        var formCategory = "Galmelio_Platform_Crm_States_App_States_CreateForm";
                        long defaultPKValue = 0;
                        var model = await formManager.GetFormAsync(searchRequest, formCategory);
                        if (model.Result != null)
                            defaultPKValue = model.Result.FormId;
                        else 
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "State Form Not Found");
                        }
                        dynamic stateRequestObject = new ExpandoObject();

                        ((IDictionary<String, Object>)stateRequestObject)["seriesid_Name"] = "0";
                        ((IDictionary<String, Object>)stateRequestObject)["countryid_countryname"] = CountryName;
                        ((IDictionary<String, Object>)stateRequestObject)["countryid"] = CountryId;
                        ((IDictionary<String, Object>)stateRequestObject)["code"] = "0";
                        ((IDictionary<String, Object>)stateRequestObject)["stateid"] = StateId;
                        ((IDictionary<String, Object>)stateRequestObject)["StateCode"] = StateCode;
                        ((IDictionary<String, Object>)stateRequestObject)["StateName"] = StateName;

                        var t = await formManager.SaveDynFormAsync(request, defaultPKValue, stateRequestObject);
                        if (t.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", t.Message);
                        }
                        // The state's id replaces 0 so the district request below carries a real
                        // parent id.
                        StateId = t.Result;
                    }

                    #endregion State Dynamic Form Start

                    #region District Static Form Start

                    if (DistrictId == 0)
                    {
                        var formCategory = "Galmelio_Platform_Crm_Districts_App_Districts_CreateForm";
                        long defaultPKValue = 0;
                        var model = await formManager.GetFormAsync(searchRequest, formCategory);
                        if (model.Result != null)
                            defaultPKValue = model.Result.FormId;
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "District Form Not Found");
                        }
                        dynamic districtrequestObject = new ExpandoObject();

                        ((IDictionary<String, Object>)districtrequestObject)["seriesid_Name"] = "0";
                        ((IDictionary<String, Object>)districtrequestObject)["stateid_statename"] = StateName;
                        ((IDictionary<String, Object>)districtrequestObject)["stateid"] = StateId;
                        ((IDictionary<String, Object>)districtrequestObject)["code"] = "0";
                        ((IDictionary<String, Object>)districtrequestObject)["districtid"] = DistrictId;
                        ((IDictionary<String, Object>)districtrequestObject)["DistrictCode"] = DistrictCode;
                        ((IDictionary<String, Object>)districtrequestObject)["DistrictName"] = DistrictName;
                        var t = await formManager.SaveDynFormAsync(request, defaultPKValue, districtrequestObject);

                        if (t.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", t.Message);
                        }
                        // The district's id replaces 0 so the city request can reference it.
                        DistrictId = t.Result;
                    }

                    #endregion District Static Form Start

                    #region City Static Form Start

                    // The city is always saved once this point is reached, whether or not it was
                    // found: cityid carries the found id, or 0 when the name had no match.
                    var formCategory1 = "Galmelio_Platform_Crm_Cities_App_Cities_CreateForm";
                    long defaultPKValue1 = 0;
                    var model1 = await formManager.GetFormAsync(searchRequest, formCategory1);
                    if (model1.Result != null)
                        defaultPKValue1 = model1.Result.FormId;
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Form Not Found");
                    }
                    dynamic cityrequestObject = new ExpandoObject();

                    ((IDictionary<String, Object>)cityrequestObject)["districtid_districtname"] = DistrictName;
                    ((IDictionary<String, Object>)cityrequestObject)["seriesid_Name"] = "0";
                    ((IDictionary<String, Object>)cityrequestObject)["districtid"] = DistrictId;
                    ((IDictionary<String, Object>)cityrequestObject)["cityid"] = CityId;
                    ((IDictionary<String, Object>)cityrequestObject)["code"] = "0";
                    ((IDictionary<String, Object>)cityrequestObject)["CityCode"] = CityCode;
                    ((IDictionary<String, Object>)cityrequestObject)["CityName"] = CityName;
                    ((IDictionary<String, Object>)cityrequestObject)["description"] = Description;
                    // This call uses its own result variable, so a failure message here comes from
                    // the city save and not from an earlier step.
                    var result = await formManager.SaveDynFormAsync(request, defaultPKValue1, cityrequestObject);

                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                    }
                    // The save result is parsed from its text form. If that text is not a valid
                    // long, TryParse sets CityId to 0, and that 0 is what goes into the form data.
                    long.TryParse(result.Result.ToString(), out CityId);
                    // Writing cityid back gives the returned form data the id of the stored city
                    // alongside the cityname set earlier.
                    item["cityid"] = CityId;
                    #endregion City Static Form Start
                }
            }

            var obj = new FormActionResponse();
            // The as cast yields null when the request object is not an ExpandoObject, so Obj
            // would carry no data in that case.
            obj.Obj = item as ExpandoObject;
            // PkValue passes the incoming DefaultPKValue through unchanged; none of the records
            // saved here alter it.
            obj.PkValue = defPkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", obj);
        }

        #endregion
    }
}
