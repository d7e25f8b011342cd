/*
 * Copies city reference data from a parent tenant into the current tenant before a contact form
 * action completes. Execute reads the chosen city and district ids from the submitted record and
 * finds the current tenant's connected parent tenant. From that tenant's organization row it takes
 * a further tenant id, and under that tenant's admin identity it reads the city, district, state
 * and country rows. Each geographic row is then matched by name in the current tenant and saved
 * there when missing, so a new state points at the local country and a new district at the local
 * state. Finally the record's city fields are rewritten and the record is returned as the success
 * payload.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using Unibase.Security.Principal;
using Unibase.Dependency;
using Unibase.Core.Roles;
using Unibase.Platform.Objects;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Managers;
using System.Net.Http;
using Newtonsoft.Json;

using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Core;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Execute returns an error response only when an admin identity cannot be generated; every
    /// other path it takes ends in the success response with the submitted record.
    /// </summary>
    public class CityPreActionprovider : BaseFormActionProvider, IFormActionProvider
    {

        /// <summary>
        /// Reads only request and obj from its arguments. Queries run in three contexts:
        /// selectRequest for the current tenant, parentSelectRequest for the connected parent, and
        /// selectCityRequest for the tenant named by the organization's cityparentid.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object idValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            var tenantId = request.Identity.TenantId;
            // Viewing the ExpandoObject as a dictionary lets fields be read and written by name;
            // writes through _obj change obj itself, which is what gets returned.
            var _obj = (IDictionary<string, object>)obj;
            var selectRequest = SelectRequest.FromRequest(request);
            IUserManager userManager = DependencyConfig.Resolve<Unibase.Platform.Common.Managers.IUserManager>();
                    ICommonManager commonManager = DependencyConfig.Resolve<Unibase.Platform.Common.Managers.ICommonManager>();
                    // Supplies ParentTenantId; when Result is null every lookup is skipped and obj
                    // is returned unchanged.
                    var _connectedTenant = commonManager.GetConnectedTenant(selectRequest, Convert.ToInt64(request.Identity.TenantId));
        // Both ids are parsed from their ToString text, so the record must carry cityautoid and
        // districtautoid with numeric values; districtautoid is parsed even when cityid is 0.
        var cityid = Convert.ToInt64(_obj["cityautoid"].ToString());
                var districtId = Convert.ToInt64(_obj["districtautoid"].ToString());
                string cityName = "";
                // These start as boxed int 0 and keep that value when the matching parent row is
                // not found, so a saved state can get countryid 0 and the record can get
                // districtid 0.
                object districtparentid = 0;
                object stateparentid = 0;
                object countryparentid = 0;
                // A cityid of 0 means no city was chosen, so nothing is looked up or changed.
                if (_connectedTenant.Result != null && Convert.ToInt64(cityid) != 0) {
            // An admin identity for the parent tenant is needed to read that tenant's
            // organizations table.
            AppIdentity parentIdentity = userManager.GenerateAdminAuthentication(_connectedTenant.Result.ParentTenantId);
                    if (parentIdentity == null)
                    {
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("1", string.Format("Generate Identity failed for Tenant - {0}", _connectedTenant.Result.ParentTenantId));
                    }
                    var parentActionRequest = new ActionRequest
                    {
                        Identity = parentIdentity
                    };
                var parentSelectRequest = SelectRequest.FromRequest(parentActionRequest);
                // Finds the parent's organization row assigned to this tenant; its cityparentid is
                // then used as a tenant id for the geographic lookups.
                var parentOrganizationWhereCondition = Exp.Eq("assaignedtenantid", tenantId);
                var parentOrganizationSelect = new Select().AllColumns().From(new[] { "galmeliocrm_organizations" }).Where(parentOrganizationWhereCondition);
                var parentOrganizationQuery = parentOrganizationSelect.ToString();
                var context = DependencyConfig.Resolve<IDbContext>();
                var dtOrganization = context.GetTable(GetConnection(parentSelectRequest), parentOrganizationQuery, InstructionType.Sql, parentOrganizationSelect.GetParameters(SqlDialect.Default()));
                // With no organization row the method falls through to success with obj unchanged.
                if (dtOrganization != null && dtOrganization.Rows.Count > 0)
            {
                // Only the first matching organization row is used.
                var parentTenant = Convert.ToInt64(dtOrganization.Rows[0]["cityparentid"]);
                    AppIdentity parentCityIdentity = userManager.GenerateAdminAuthentication(parentTenant);
                    if (parentCityIdentity == null)
                    {
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("1", string.Format("Generate Identity failed for Tenant - {0}", parentTenant));
                    }
                    // The lookups below run under parentCityIdentity.
                    var countryActionRequest = new ActionRequest
                    {
                        Identity = parentCityIdentity
                    };
                    var selectCityRequest = SelectRequest.FromRequest(countryActionRequest);
                    var cityWhereCondition = Exp.Eq("cityid", cityid);
                    var citySelect = new Select().AllColumns().From(new[] { "galmeliocrm_cities" }).Where(cityWhereCondition);
                    var cityQuery = citySelect.ToString();
                    // The city row is fetched here but only used after the district chain, in the
                    // dtCities block.
                    var dtCities = context.GetTable(GetConnection(selectCityRequest), cityQuery, InstructionType.Sql, citySelect.GetParameters(SqlDialect.Default()));

                    var cityDistrictWhereCondition = Exp.Eq("districtid", districtId);
                var cityDistrictSelect = new Select().AllColumns().From(new[] { "galmeliocrm_districts" }).Where(cityDistrictWhereCondition);
                var cityDistrictQuery = cityDistrictSelect.ToString();
                var dtDistricts = context.GetTable(GetConnection(selectCityRequest), cityDistrictQuery, InstructionType.Sql, cityDistrictSelect.GetParameters(SqlDialect.Default()));
                // When the district is missing in the parent-city tenant, the state, country and
                // district steps are all skipped and districtparentid stays 0.
                if (dtDistricts != null && dtDistricts.Rows.Count > 0)
                {
                    string _districtName = dtDistricts.Rows[0]["districtname"].ToString();
                    string _districtCode = dtDistricts.Rows[0]["districtcode"].ToString();
                    //districts table
                    var distStateId = Convert.ToInt64(dtDistricts.Rows[0]["stateid"]);
                    var districtWhereCondition = Exp.Eq("stateid", distStateId);
                    var distSelect = new Select().AllColumns().From(new[] { "galmeliocrm_states" }).Where(districtWhereCondition);
                    var distQuery = distSelect.ToString();
                    // The state is found by the stateid stored on the parent district row.
                    var dtDistState = context.GetTable(GetConnection(selectCityRequest), distQuery, InstructionType.Sql, distSelect.GetParameters(SqlDialect.Default()));


                    if (dtDistState != null && dtDistState.Rows.Count > 0)
                    {
                        string _distState = dtDistState.Rows[0]["statename"].ToString();
                    string _distStateCode = dtDistState.Rows[0]["statecode"].ToString();
                    var distStateCountryId = Convert.ToInt64(dtDistState.Rows[0]["countryid"]);
                    var districtCountryWheresDstate = Exp.Eq("countryid", distStateCountryId);
                    var dstateSelect = new Select().AllColumns().From(new[] { "galmeliocrm_countries" }).Where(districtCountryWheresDstate); ;
                    var dstatequery = dstateSelect.ToString();
                    // The country is found by the countryid stored on the parent state row.
                    var dtDcountries = context.GetTable(GetConnection(selectCityRequest), dstatequery, InstructionType.Sql, dstateSelect.GetParameters(SqlDialect.Default()));

                    if (dtDcountries != null && dtDcountries.Rows.Count > 0)
                    {
                        string _countryName = dtDcountries.Rows[0]["countryname"].ToString();
                    string _countryCode = dtDcountries.Rows[0]["countrycode"].ToString();
                    string _countryCodeOld = _countryCode;

                    var DcountryWhereCondition = Exp.Eq("countryname", _countryName);
                    var DcountrySelect = new Select().AllColumns().From(new[] { "galmeliocrm_countries" }).Where(DcountryWhereCondition); ;
                    var DcountryQuery = DcountrySelect.ToString();
                    // This lookup switches to selectRequest, the current tenant, and matches the
                    // country by name only.
                    var dtDcountry = context.GetTable(GetConnection(selectRequest), DcountryQuery, InstructionType.Sql, DcountrySelect.GetParameters(SqlDialect.Default()));

                    // No local country with that name: a new row copying the parent's name and
                    // code with statusid 0 is saved under the caller's own request, and its
                    // generated key is read back from the result's _Id entry.
                    if (dtDcountry.Rows.Count == 0)
                    {

                        dynamic country = new Dictionary<string, object>();
                        var recordCountryOptions = new EntityOptions { Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_countries", PkColumn = "countryid", IsExcludeFromAudit = false };
                            country.Add("__IsNewEntity", true);
                            country.Add("__Id", 0);
                            country.Add("statusid", 0);
                            country.Add("countryname", _countryName);
                            country.Add("countrycode", _countryCodeOld);
                            var responseCarrier = BaseManager._repository.Save(request, recordCountryOptions, country);
                            var id = Convert.ToInt64(responseCarrier.Result["_Id"].ToString());
                            countryparentid = id;
                        }
                        else {
                            // A local match reuses the first row's countryid.
                            countryparentid = Convert.ToInt64(dtDcountry.Rows[0]["countryid"]);
                        }
                }

                // State matching runs even when no parent country was found, in which case a new
                // state is saved with countryid 0.
                var stateWhereCondition = Exp.Eq("statename", _distState);
                var stateSelect = new Select().AllColumns().From(new[] { "galmeliocrm_states" }).Where(stateWhereCondition); ;
                var squery = stateSelect.ToString();
                var dtState = context.GetTable(GetConnection(selectRequest), squery, InstructionType.Sql, stateSelect.GetParameters(SqlDialect.Default()));

                // Same find-or-create pattern as the country: match by name in the current tenant,
                // otherwise insert with the parent's name and code and take the new key.
                if (dtState.Rows.Count == 0)
                {

                    dynamic state = new Dictionary<string, object>();
                    var recordStateOptions = new EntityOptions { Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_states", PkColumn = "stateid", IsExcludeFromAudit = false };
                        state.Add("__IsNewEntity", true);
                        state.Add("__Id", 0);
                        state.Add("statusid", 0);
                        state.Add("statename", _distState);
                        state.Add("statecode", _distStateCode);
                        state.Add("countryid", countryparentid);

                        var responseCarrier = BaseManager._repository.Save(request, recordStateOptions, state);
                        var id = Convert.ToInt64(responseCarrier.Result["_Id"].ToString());
                        stateparentid = id;
                    }
                    else
                    {
                        stateparentid = Convert.ToInt64(dtState.Rows[0]["stateid"]);
                    }
                }

                    #region Districts
                    // This region runs once the parent district exists, whether or not its state
                    // was found, so stateparentid may still be 0 here.
                    dynamic districtRecord = new Dictionary<string, object>();
                    var recorddistrictOptions = new EntityOptions { Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_districts", PkColumn = "districtid", IsExcludeFromAudit = false };

                    // Matched by district name alone; when several local districts share the name,
                    // the first row's districtid is used.
                    var districtWhereParCondition = Exp.Eq("districtname", _districtName);
                    var districtParSelect = new Select().AllColumns().From(new[] { "galmeliocrm_districts" }).Where(districtWhereParCondition);
                    var districtParQuery = districtParSelect.ToString();
                    var dtParDistrict = context.GetTable(GetConnection(selectRequest), districtParQuery, InstructionType.Sql, districtParSelect.GetParameters(SqlDialect.Default()));

                    if (dtParDistrict.Rows.Count == 0)
                    {
                        districtRecord.Add("__IsNewEntity", true);
                        districtRecord.Add("__Id", 0);
                        districtRecord.Add("statusid", 0);
                        districtRecord.Add("districtname", _districtName);
                        districtRecord.Add("districtcode", _districtCode);
                        districtRecord.Add("stateid", stateparentid);

                        // The new district is linked to the local state id found or created above,
                        // not to the parent tenant's stateid.
                        var responseCarrier = BaseManager._repository.Save(request, recorddistrictOptions, districtRecord);
                        var id = Convert.ToInt64(responseCarrier.Result["_Id"].ToString());
                        districtparentid = id;
                    }
                    else
                    {
                        districtparentid = Convert.ToInt64(dtParDistrict.Rows[0]["districtid"]);
                    }
                    #endregion Districts

            } //dtDistricts

                // The city step runs whenever the parent city row exists, even if the district
                // chain was skipped.
                if (dtCities != null && dtCities.Rows.Count > 0)
            {

                // The parent city's versionguid is kept so an unmatched local record can be linked
                // to it through remoteid.
                string cityGuid = dtCities.Rows[0]["versionguid"].ToString();
                    cityName = dtCities.Rows[0]["cityname"].ToString();
                    // The local city is matched by the parent city's name.
                    var cityWhereParCondition = Exp.Eq("cityname", cityName);
                var citySelectRecordSelect = new Select().AllColumns().From(new[] { "galmeliocrm_cities" }).Where(cityWhereParCondition);
                var districtParQuery1 = citySelectRecordSelect.ToString();
                var dtParCity = context.GetTable(GetConnection(selectRequest), districtParQuery1, InstructionType.Sql, citySelectRecordSelect.GetParameters(SqlDialect.Default()));

                // No local city with that name: the record is linked to the parent city and
                // pointed at the local district, and each field is written only if the record
                // already has that key. For example, a parent district missing locally is saved
                // and gets, say, id 40, so the record's districtid becomes 40; if the parent
                // district row was absent, districtid becomes 0.
                if (dtParCity.Rows.Count == 0)
                {
                    if (_obj.ContainsKey("remoteid"))
                    {
                        _obj["remoteid"] = cityGuid;
                    }
                    if (_obj.ContainsKey("districtid"))
                    {
                        _obj["districtid"] = districtparentid;
                    }
                }
                else
                {
                    // When a local match exists, the id is set from the matched row's cityid.
                    _obj["cityid"] = Convert.ToInt64(dtParCity.Rows[0]["cityid"]);
                }

            }
        }
    }
// Every path that does not end in an identity error reaches this line, returning the same obj,
// changed or not.
return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", _obj as ExpandoObject);
        }
    }
}
