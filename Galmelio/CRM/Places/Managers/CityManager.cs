/*
 * Serves city and district autocomplete lookups, single-record lookups by name for cities,
 * districts, states and countries, and a save routine that builds a city together with its
 * district, state and country. The two autocomplete methods follow the same chain: they read the
 * caller's connected tenant, sign in as admin of its parent tenant, find the organization row
 * assigned to the caller's tenant, and sign in again as admin of that row's cityparentid tenant
 * before running the actual search there. SaveGlobalCity runs the by-name lookups in country,
 * state, district, city order so that each level's id is known before the child record is saved
 * through its dynamic form.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Enums;
using Unibase.Core;
using InstructionType = Unibase.Data.Enums.InstructionType;
using City = Galmelio.CRM.Places.Infos.City;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Requests;
using Galmelio.CRM;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Newtonsoft.Json.Linq;


namespace Galmelio.CRM.Places.Managers
{
    /// <summary>
    /// Manager over place data whose data access goes through BaseManager helpers such as
    /// GetSingleAsync, GetDataTableAsync and GetConnection, with other managers resolved from the
    /// dependency container inside each method.
    /// </summary>
    public class CityManager : BaseManager, ICityManager
    {

        #region autotext

        /// <summary>
        /// Returns at most 20 city options, taken from the tenant named by cityparentid rather than
        /// the caller's own tenant. When any step of the tenant chain finds nothing, the method
        /// returns a response whose Result stays unset. A step that finds a tenant but cannot sign
        /// in as its admin returns an error response with code "1" instead.
        /// </summary>
        [SelectMethod(ApiName = "get cities ", AppName = "crm", Description = "get cities from parent tenant", UniqueName = "galmelio_crm_cities_getcityautocomplete", MethodName = "citiesautotext", ModuleName = "cities", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> CityAutoTextAsync(SelectRequest sreq, string term, string authToken)
        {
            try
            {
                var responseResult = new SelectResponse<List<Option>>();
                // Kept before any identity is switched, because the organization lookup below
                // matches assaignedtenantid against the caller's original tenant.
                var oldtenantId = sreq.Identity.TenantId;
                var _userManager = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
                var _commonManager = Unibase.Dependency.DependencyConfig.Resolve<ICommonManager>();

                // A null Result means the caller's tenant has no connected parent, so the whole
                // lookup is skipped.
                var connectedtenantInfo = await _commonManager.GetConnectedTenantAsync(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null)
                {
                    // Admin identity on the parent tenant, used only to read that tenant's
                    // organizations table.
                    var identity = await _userManager.GenerateAdminAuthenticationAsync(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null)
                    {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId.ToString());
                    }
                    var arequest = new ActionRequest { Identity = identity };
                    var parentsrequest = SelectRequest.FromRequest(arequest);
                    // Looks for the organization row in the parent tenant whose assaignedtenantid
                    // equals the caller's tenant id.
                    var assaignedtenantexp1 = Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Select().AllColumns()
                                          .From("galmeliocrm_organizations")
                                          .Where(assaignedtenantexp1);
                    var assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext1 = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
                    // The query text and its parameters are taken from the same Select object, so
                    // the SQL placeholders and the values passed here stay matched.
                    var cityparentdata = await dbcontext1.GetTableAsync(GetConnectionAsync(parentsrequest), assaignedtenantquery, InstructionType.Sql, assaignedtenantselect.GetParameters(SqlDialect.Default()));

                    if (cityparentdata != null && cityparentdata.Rows.Count > 0)
                    {
                        // Only the first matching organization row is used; its cityparentid names
                        // the tenant that holds the city data.
                        var cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        var cityparenttenantidentity = await _userManager.GenerateAdminAuthenticationAsync(cityparentid);
                        if (cityparenttenantidentity == null)
                        {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid.ToString());
                        }
                        var cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        var cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);
                        // Starts from the filter already carried by the request built for the
                        // city-parent tenant, so the name condition is added on top of it.
                        var filter = cityparenttenantsrequest.Filter();
                        // The literal "undefined" is treated the same as an empty term, and in
                        // both cases no name condition is added.
                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Exp.Like("CityName", term);

                        // The search runs under the city-parent admin identity and is checked
                        // against the ViewCities role setting.
                        var sRequest = new SelectRequest { Identity = cityparenttenantsrequest.Identity, RoleSetting = RoleSettings.ViewCities.ToString() };

                        // Top(20) caps the list; for example, a term matching 35 cities still
                        // yields only 20 options.
                        var sql = new Select().Top(20).From("galmeliocrm_cities").AllColumns();

                        // With no usable term there is no Where clause, so the first 20 cities are
                        // returned unfiltered.
                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);

                        var parameters = sql.GetParameters(SqlDialect.Default());
                        var orgDt = await GetDataTableAsync(sRequest, sql, parameters);

                        // These locals are declared outside the loop, so each row overwrites the
                        // values left by the previous row.
                        long cityId = 0;
                        string cityName = "";
                        string citycode = "";
                        long districtid = 0;
                        string districtname = "";
                        // AddlData is reassigned only when a district row is found, so a city
                        // without a matching district carries the value left by the previous row,
                        // or an empty string on the first row.
                        var AddlData = "";

                        var options = new List<Option>();
                        if (orgDt != null)
                        {
                            if (orgDt.Rows.Count > 0)
                            {
                                for (var i = 0; i < orgDt.Rows.Count; i++)
                                {
                                    var dr = orgDt.Rows[i];
                                    // cityid and districtid go through ToString before
                                    // Convert.ToInt64, so a DBNull value becomes an empty string
                                    // and makes the conversion throw.
                                    cityId = Convert.ToInt64(dr["cityid"].ToString());
                                    cityName = dr["cityname"].ToString();
                                    citycode = dr["citycode"].ToString();
                                    districtid = Convert.ToInt64(dr["districtid"].ToString());
                                    
                                    // Runs one extra district query per city row, so up to 20
                                    // extra queries per call, against the city-parent tenant's
                                    // connection.
                                    var pdexp = Exp.Eq("districtid", districtid);
                                    var pdselect = new Select().AllColumns()
                                                          .From("galmeliocrm_districts")
                                                          .Where(pdexp);
                                    var pdquery = pdselect.ToString();
                                    var primarydistrictdata = await dbcontext1.GetTableAsync(GetConnection(cityparenttenantsrequest), pdquery, InstructionType.Sql, pdselect.GetParameters(SqlDialect.Default()));
                                    if (primarydistrictdata.Rows.Count > 0)
                                    {
                                        districtname = primarydistrictdata.Rows[0]["districtname"].ToString();
                                        // Packs code, district name and district id separated by
                                        // pipes; for example, code "PN", district "Pune" and id 7
                                        // give "PN|Pune|7".
                                        AddlData = citycode + "|" + districtname+"|"+ districtid.ToString();

                                    }
                                    // The city name fills both of the first two Option arguments,
                                    // and the city id is passed as a string.
                                    options.Add(new Option(cityName, cityName, cityId.ToString(), AddlData));
                                }
                            }
                            else
                            {
                                // An empty result still yields a single placeholder option with an
                                // empty value, so TotalRecords is 1 in that case.
                                options.Add(new Option("city not found", ""));
                            }
                        }

                        // If orgDt is null, options stays empty and TotalRecords becomes 0.
                        responseResult.Result = options;
                        responseResult.TotalRecords = options.Count;
                    }

                }

                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same parent-tenant chain as CityAutoTextAsync, but queries
        /// galmeliocrm_districts and returns (name, id) options.
        /// </summary>
        [SelectMethod(ApiName = "get districts", AppName = "crm", Description = "get districts from parent tenant", UniqueName = "galmelio_crm_districts_getdistrictsautocomplete", MethodName = "districtsautotext", ModuleName = "cities", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> DistrictAutoTextAsync(SelectRequest sreq, string term, string authToken)
        {
            try
            {
                var responseResult = new SelectResponse<List<Option>>();
                // Same tenant chain as the city lookup, with the original tenant id kept for the
                // organization match.
                var oldtenantId = sreq.Identity.TenantId;
                var _userManager = Unibase.Dependency.DependencyConfig.Resolve<IUserManager>();
                var _commonManager = Unibase.Dependency.DependencyConfig.Resolve<ICommonManager>();
                
                var connectedtenantInfo = await _commonManager.GetConnectedTenantAsync(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null)
                {
                    var identity = await _userManager.GenerateAdminAuthenticationAsync(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null)
                    {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId.ToString());
                    }
                    // Replaces the identity on the caller's own request object, so the caller sees
                    // the parent-tenant admin identity after this call returns.
                    sreq.Identity=identity;
                    var arequest = new ActionRequest { Identity = identity };
                    var parentsrequest = SelectRequest.FromRequest(arequest);
                    var assaignedtenantexp1 = Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Select().AllColumns()
                                          .From("galmeliocrm_organizations")
                                          .Where(assaignedtenantexp1);
                    var assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext1 = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
                    var cityparentdata = await dbcontext1.GetTableAsync(GetConnectionAsync(parentsrequest), assaignedtenantquery, InstructionType.Sql, assaignedtenantselect.GetParameters(SqlDialect.Default()));

                    if (cityparentdata != null && cityparentdata.Rows.Count > 0)
                    {
                        var cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        var cityparenttenantidentity = await _userManager.GenerateAdminAuthenticationAsync(cityparentid);
                        if (cityparenttenantidentity == null)
                        {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid.ToString());
                        }
                        var cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        var cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);
                        // The name condition uses the districtname column here, in place of
                        // CityName.
                        var filter = cityparenttenantsrequest.Filter();
                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Exp.Like("districtname", term);

                        // Checked against the ViewDistricts role setting rather than ViewCities.
                        var sRequest = new SelectRequest { Identity = cityparenttenantsrequest.Identity, RoleSetting = RoleSettings.ViewDistricts.ToString() };

                        // Like the city search, this is capped at 20 rows and has no Where clause
                        // when the term is empty or "undefined".
                        var sql = new Select().Top(20).From("galmeliocrm_districts").AllColumns();

                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);
                        // Unlike the city search, the parameter list is built by hand instead of
                        // being taken from sql.GetParameters.
                        var parameters = new List<Unibase.Data.Parameter>();

                        // Wraps the term in % wildcards; for example, "pun" becomes "%pun%". When
                        // term is null or empty the value becomes "%%".
                        term = "%" + term + "%";
                        parameters.Add(new Unibase.Data.Parameter("@districtname", term));
                        var orgDt = await GetDataTableAsync(sRequest, sql, parameters);

                        long districtId = 0;
                        string districtName = "";

                        var options = new List<Option>();
                        if (orgDt != null)
                        {
                            if (orgDt.Rows.Count > 0)
                            {
                                for (var i = 0; i < orgDt.Rows.Count; i++)
                                {
                                    var dr = orgDt.Rows[i];
                                    districtId = Convert.ToInt64(dr["districtid"].ToString());
                                    districtName = dr["districtname"].ToString();
                                    // Each option is built from the district name and the district
                                    // id as a string, with no extra data attached.
                                    options.Add(new Option(districtName, districtId.ToString()));
                                }
                            }
                            else
                            {
                                // The same placeholder pattern as cities: a single option with an
                                // empty value when no district matches.
                                options.Add(new Option("district not found", ""));
                            }
                        }

                        responseResult.Result = options;
                        responseResult.TotalRecords = options.Count;
                    }
                }

                return responseResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
        #region GetGlobalData

        /// <summary>
        /// Adds a CityId equality to the request's existing filter, writes that filter back onto
        /// the request and fetches one City, so the passed request keeps the added condition.
        /// </summary>
        public async Task<SelectResponse<City>> GetCityByIdAsync(SelectRequest request, long CityId)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(City.Property.CityId.ToString(), CityId);
            request.Filter(filter);
            var info = await GetSingleAsync<City>(request);
            return info;
        }

        /// <summary>
        /// Same pattern as the id lookup but matches CityName exactly. Because the filter is
        /// written back onto the request, any later lookup that reuses the same request also
        /// carries this condition.
        /// </summary>
        [SelectMethod(ApiName = "get city ", AppName = "crm", Description = "get city", UniqueName = "galmelio_crm_cities_getcity", MethodName = "getcitybycityname", ModuleName = "cities", PackageName = "galmelio", ParamName1 = "cityname")]
        public async Task<SelectResponse<City>> GetCityByNameAsync(SelectRequest request, string CityName)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(City.Property.CityName.ToString(), CityName);
            request.Filter(filter);
            var info = await GetSingleAsync<City>(request);
            return info;
        }

        /// <summary>
        /// Exact-name District lookup that ANDs onto whatever filter the request already holds;
        /// SaveGlobalCity relies on this to limit the match to one state.
        /// </summary>
        [SelectMethod(ApiName = "get District", AppName = "crm", Description = "get District", UniqueName = "galmelio_crm_districts_getdistrict", MethodName = "getdistrictbydistrictname", ModuleName = "districts", PackageName = "galmelio", ParamName1 = "districtname")]
        public async Task<SelectResponse<District>> GetDistrictByNameAsync(SelectRequest request, string DistrictName)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(District.Property.districtname.ToString(), DistrictName);
            request.Filter(filter);
            var info = await GetSingleAsync<District>(request);
            return info;
        }


        /// <summary>
        /// Exact-name State lookup with the same read, AND and write-back pattern on the request
        /// filter.
        /// </summary>
        [SelectMethod(ApiName = "get State", AppName = "crm", Description = "get State", UniqueName = "galmelio_crm_states_getstate", MethodName = "getstatebystatename", ModuleName = "states", PackageName = "galmelio", ParamName1 = "statename")]
        public async Task<SelectResponse<State>> GetStateByNameAsync(SelectRequest request, string StateName)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(State.Property.StateName.ToString(), StateName);
            request.Filter(filter);
            var info = await GetSingleAsync<State>(request);
            return info;
        }

        /// <summary>
        /// Exact-name Country lookup with the same read, AND and write-back pattern on the request
        /// filter.
        /// </summary>
        [SelectMethod(ApiName = "get Country", AppName = "crm", Description = "get Country", UniqueName = "galmelio_crm_country_getcountry", MethodName = "getcountrybycountryname", ModuleName = "countries", PackageName = "galmelio", ParamName1 = "countryname")]
        public async Task<SelectResponse<Country>> GetCountryByNameAsync(SelectRequest request, string CountryName)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(Country.Property.CountryName.ToString(), CountryName);
            request.Filter(filter);
            var info = await GetSingleAsync<Country>(request);
            return info;
        }

        #endregion
        #region save Global City

        /// <summary>
        /// Resolves or creates the country, state and district named in obj, then saves the city
        /// through its create form and returns the saved city id in a success response with code
        /// "0". An empty CountryName, StateName or DistrictName, or a form that cannot be found,
        /// returns error code "1" ("500" for the city form), and a failed form save returns error
        /// code "500".
        /// </summary>
        public async Task<ActionResponse> SaveGlobalCity(ActionRequest request, Requests.City obj)
        {
            try
            {
                var formsManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();

                // This one select request is reused by every lookup and form fetch below, so
                // filters added by earlier lookups stay on it.
                var sreq = SelectRequest.FromRequest(request);
                #region save city

                var connection1 = GetConnectionAsync(request);
                // An existing city with the same name supplies its id. Otherwise CityId is reset
                // to 0, so a value passed in by the caller is never used.
                var cityRes = await GetCityByNameAsync(sreq, obj.CityName);
                obj.CityId = 0;
                long districtparentid = 0;
                long stateparentid = 0;
                long countryparentid = 0;
                if (cityRes.Result != null)
                {
                    obj.CityId = cityRes.Result.CityId;
                }

                // Country comes first because the state form needs countryid. A missing country
                // name ends the method before any record is saved.
                if (!string.IsNullOrEmpty(obj.CountryName))
                {
                    var countryRes = await GetCountryByNameAsync(sreq, obj.CountryName);
                    if (countryRes.Result != null)
                    {
                        countryparentid = countryRes.Result.CountryId;
                    }
                    else
                    {
                        // When no country of that name exists, it is created through its create
                        // form and the id returned by the save becomes the parent id for the
                        // state.
                        var formName1 = "Galmelio_Platform_Crm_Countries_App_Countries_CreateForm";
                   
                        var formRes1 = await formsManager.GetFormAsync(sreq, formName1);
                        if (formRes1.Result == null)
                            return ActionResponse.CreateErrorResponse("1", "Country Form Not Found");
  
                        // The property names on this expando are the field names the form save
                        // receives; the code and seriesid_Name fields are set to "0" and countryid
                        // is still 0 at this point.
                        dynamic fromobj1 = new ExpandoObject();
                        fromobj1.seriesid_Name = "0";
                        fromobj1.nationality = obj.Nationality;
                        fromobj1.code = "0";
                        fromobj1.countryid = countryparentid;
                        fromobj1.CountryCode = obj.CountryCode;
                        fromobj1.CountryName = obj.CountryName;
                        var cRes1 = await formsManager.SaveDynFormAsync(request, formRes1.Result.FormId, fromobj1);
                        if (cRes1.Status == ResponseStatus.Failure)
                            return ActionResponse.CreateErrorResponse("500", "Error while saving country" + cRes1.Message);
                        // The save result is taken as the new country id.
                        countryparentid = cRes1.Result;
                    }

                }
                else
                {
                    return ActionResponse.CreateErrorResponse("1", "Country Name should not be null or empty.");
                }
                
                // A missing state name returns an error after a country may already have been
                // created.
                if (!string.IsNullOrEmpty(obj.StateName))
                {

                    var stateRes = await GetStateByNameAsync(sreq, obj.StateName);
                    if (stateRes.Result != null)
                    {
                        stateparentid = stateRes.Result.StateId;
                    }
                    else
                    {
                        var formName2 = "Galmelio_Platform_Crm_States_App_States_CreateForm";
                        var formRes2 = await formsManager.GetFormAsync(sreq, formName2);
                        if (formRes2.Result == null)
                            return ActionResponse.CreateErrorResponse("1", "State Form Not Found");

                        dynamic fromobj2 = new ExpandoObject();
                        fromobj2.seriesid_Name = "0";
                        // The state is linked to its country both by name (countryid_countryname)
                        // and by the id resolved above.
                        fromobj2.countryid_countryname = obj.CountryName;
                        fromobj2.countryid = countryparentid;
                        fromobj2.code = "0";
                        fromobj2.stateid = stateparentid;
                        fromobj2.StateCode = obj.StateCode;
                        fromobj2.StateName = obj.StateName;
                        var cRes2 = await formsManager.SaveDynFormAsync(request, formRes2.Result.FormId, fromobj2);
                        if (cRes2.Status == ResponseStatus.Failure)
                            return ActionResponse.CreateErrorResponse("500", "Error while saving state" + cRes2.Message);
                        // The new state id becomes the parent for the district lookup and save.
                        stateparentid = cRes2.Result;
                    }
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("1", "State Name should not be null or empty.");
                }
                
                if (!string.IsNullOrEmpty(obj.DistrictName))
                {
                    // Sets the request filter to the resolved state id, so GetDistrictByNameAsync
                    // then matches the name only among that state's districts.
                    sreq.Filter(Exp.Eq(District.Property.stateid.ToString(), stateparentid));
                    var districtRes = await GetDistrictByNameAsync(sreq, obj.DistrictName);
                    if (districtRes.Result != null)
                    {
                        districtparentid = districtRes.Result.districtid;
                    }
                    else
                    {
                        // The district form id is copied out first, and a missing form returns an
                        // error before any district data is built.
                        var formName3 = "Galmelio_Platform_Crm_Districts_App_Districts_CreateForm";
                        var districtFOrmId = 0L;
                        var formRes3 = await formsManager.GetFormAsync(sreq, formName3);
                        if (formRes3.Result != null)
                        {
                            districtFOrmId = formRes3.Result.FormId;
                        }
                        else
                        {
                            return ActionResponse.CreateErrorResponse("1", "District Form Not Found");
                        }
                    

                        // Mirrors the state payload one level down: linked to the state by name
                        // and id, with districtid still 0 here.
                        dynamic fromobj3 = new ExpandoObject();
                        fromobj3.seriesid_Name = "0";
                        fromobj3.stateid_statename = obj.StateName;
                        fromobj3.stateid = stateparentid;
                        fromobj3.code = "0";
                        fromobj3.districtid = districtparentid;
                        fromobj3.DistrictCode = obj.DistrictCode;
                        fromobj3.DistrictName = obj.DistrictName;
                        var cRes3 = await formsManager.SaveDynFormAsync(request, districtFOrmId, fromobj3);
                        if (cRes3.Status == ResponseStatus.Failure)
                            return ActionResponse.CreateErrorResponse("500", "Error while saving district - " + cRes3.Message);
                        districtparentid = cRes3.Result;
                    }
                }
                else
                {
                    return ActionResponse.CreateErrorResponse("1", "District Name should not be null or empty.");
                }
                // The city form is fetched only after all three parent levels are resolved, so a
                // missing city form can leave newly created parent records behind.
                var formName4 = "Galmelio_Platform_Crm_Cities_App_Cities_CreateForm";
                var formRes4 = await formsManager.GetFormAsync(sreq, formName4);
                if (formRes4.Result == null)
                    return ActionResponse.CreateErrorResponse("500", "City Form Not Found");

                // The city payload is linked to its district by name and by the id resolved above.
                dynamic fromobj = new ExpandoObject();
                fromobj.districtid_districtname = obj.DistrictName;
                fromobj.seriesid_Name = "0";
                fromobj.districtid = districtparentid;
                fromobj.code = "0";
                // Holds the id of a city with the same name found at the start, or 0 when there
                // was none.
                fromobj.cityid = obj.CityId;
                fromobj.CityCode = obj.CityCode;
                fromobj.CityName = obj.CityName;
                fromobj.description = obj.Description;

                // The id returned by the city save replaces obj.CityId and is returned to the
                // caller.
                var cRes = await formsManager.SaveDynFormAsync(request, formRes4.Result.FormId, fromobj);
                if (cRes.Status == ResponseStatus.Failure)
                    return ActionResponse.CreateErrorResponse("500", "Error while saving City - " + cRes.Message);
                obj.CityId = cRes.Result;
                #endregion

                return ActionResponse.CreateSuccessResponse("0", obj.CityId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
