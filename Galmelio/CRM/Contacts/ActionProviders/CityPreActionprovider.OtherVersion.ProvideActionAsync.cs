/*
 * Checks a city form's submitted location ids against master geography data and, when the caller's
 * tenant has no row with the same name, copies the country, state and district into that tenant.
 * It first decides whose data counts as master. That is the connected tenant's parent, or the
 * tenant named in cityparentid when an organisation row is assigned to this tenant. Rows are read
 * from the master by id, matched in the caller's tenant by name and inserted through the
 * repository when no name matches. The resulting local ids are written back into the form object.
 * An error response comes back when an admin identity cannot be generated or when a changed city
 * points at a different master row than the local city's remoteid.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Dependency;
using Unibase.Platform.Common.Managers;
using System.Linq.Expressions;
using Unibase.Data.Expressions;
using Newtonsoft.Json.Linq;
using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using BCrmO = Galmelio.CRM.Objects;
using UpObj = Unibase.Platform.Objects;
using Unibase.Platform.Objects.Events;
using NetIP = System.Net;
using Jlog = Unibase.Core.JLogger;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// The class keeps no state of its own; each call resolves its managers and database context
    /// afresh, so calls share nothing between them.
    /// </summary>
    public class CityPreActionprovider: BaseFormActionProvider,IFormActionProvider 
    {
    /// <summary>
    /// Edits obj in place and returns it in the response, with defaultPKValue passed through
    /// untouched. Database writes made here happen before the response is built, so an error
    /// returned at the city check leaves nothing inserted, but a later failure can leave earlier
    /// inserts behind.
    /// </summary>
    public async override Task<ActionResponse<FormActionResponse>> ProvideActionAsync(IDictionary<string, object> obj, ActionRequest request, string defaultPKValue)
        {
            // Used below to find the organisation row whose assaignedtenantid equals the caller's
            // tenant.
            Int64 tenantId = request.Identity.TenantId;
            // expObj is the same dictionary as obj, not a copy, so every write below also changes
            // the caller's object.
            IDictionary<string, object> expObj = obj;
            // rSelect carries the caller's own identity; queries run through it read the caller's
            // tenant.
            SelectRequest rSelect = SelectRequest.FromRequest(request);
            IUserManager _userManager = DependencyConfig.Resolve<IUserManager>();
            ICommonManager _commonManager = DependencyConfig.Resolve<ICommonManager>();
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            // When Result is null the whole master-identity block is skipped and localReq stays a
            // default SelectRequest.
            var tenantResponse = await _commonManager.GetConnectedTenantAsync(rSelect, request.Identity.TenantId);

            // All four keys must be present and hold text that parses as Int64; a missing key or
            // non-numeric value throws here. By how they are queried below, the autoid values are
            // ids in the master tables and cityid/districtid are ids in the caller's tenant.
            Int64 cityAutoId = Convert.ToInt64(expObj["cityautoid"].ToString());
            Int64 dtrAutoId = Convert.ToInt64(expObj["districtautoid"].ToString());
            Int64 cityId = Convert.ToInt64(expObj["cityid"].ToString());
            Int64 dtrId = Convert.ToInt64(expObj["districtid"].ToString());

            // These dynamic ids start at 0 and keep that value whenever a lookup finds no row, and
            // that 0 is what gets written into foreign keys and back into the form.
            dynamic stateId = 0;
            dynamic countryId = 0;
            dynamic distrId = 0;
            // Default request, used for master lookups whenever the block below does not replace
            // it.
            SelectRequest localReq = new SelectRequest();
            // Runs only with a connected tenant and a nonzero cityAutoId; with cityAutoId 0 the
            // master lookups below go through the default request.
            if (tenantResponse.Result != null && Convert.ToInt64(cityAutoId)!= 0)
            {
                // Identity for the parent tenant, whose data holds the organisation row for this
                // tenant.
                var adminIdentity = (await _userManager.GenerateAdminAuthenticationAsync(tenantResponse.Result.ParentTenantId));
                // Error code "1" is returned before any query runs.
                if (adminIdentity == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        "Generate Identity failed for Tenant - " + tenantResponse.Result.ParentTenantId);
                }
                // Built only to carry the admin identity into SelectRequest.FromRequest.
                var adminRequest = new ActionRequest()
                {
                    Identity = adminIdentity
                };

                var adminSelect = SelectRequest.FromRequest(adminRequest);
                // Parent admin identity is the fallback master when no organisation row is found.
                var masterIdentity = adminIdentity;

                // Selects the organisation assigned to the caller's tenant, read from the parent
                // tenant's connection.
                var condition = Exp.Eq("assaignedtenantid", tenantId);
                Select select = new Select()
                    .AllColumns()
                    .From("galmeliocrm_organizations")
                    .Where(condition);

                string sqlClause = select.ToString();

                // Only the first returned row is used; further matches are ignored.
                var orgDataTable = await _dbContext.GetTableAsync(this.GetConnectionAsync(adminSelect), sqlClause, InstructionType.Text, select.GetParameters(SqlDialect.Default()));
                if (orgDataTable.Rows.Count > 0 && orgDataTable.Rows[0] != null)
                {
                    // cityparentid is read as a tenant id and passed on to generate a second admin
                    // identity.
                    var childTenantId = Convert.ToInt64(orgDataTable.Rows[0]["cityparentid"]);
                    var childAdminIdentity = (await _userManager.GenerateAdminAuthenticationAsync(childTenantId));
                    if (childAdminIdentity == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                            "Generate Identity failed for Tenant - " + childTenantId);
                    }
                    // The organisation's tenant replaces the parent as master.
                    masterIdentity = childAdminIdentity;
                }

                var localRequest = new ActionRequest()
                {
                    Identity = masterIdentity
                };

                // From here on, localReq reads the master data of the tenant named in cityparentid,
                // or of the parent tenant when there is no organisation row. Lookups by an
                // autoid, or by a master row's foreign key, go through localReq. Lookups by name
                // go through rSelect.
                localReq = SelectRequest.FromRequest(localRequest);
            }

            // The city is read by its master id whatever the branches below decide; its row feeds
            // both the guid check and the city write-back.
            var reqCityCondition = Exp.Eq("cityid", cityAutoId);
            Select selectCity = new Select()
                .AllColumns()
                .From("galmeliocrm_cities")
                .Where(reqCityCondition);

            string sqlClauseCity = selectCity.ToString();

            var dataTableCity = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseCity, InstructionType.Text, selectCity.GetParameters(SqlDialect.Default()));

            // Runs when the form's local city id is set and differs from the master id, e.g.
            // cityAutoId 12 with cityId 7; cityId 0 or 12 skips the check.
            if (cityAutoId != cityId && cityId != 0)
            {
                var checkIfCityExistCondition = Exp.Eq("cityid", cityId);
                Select checkIfCityExistSelect = new Select()
                    .AllColumns()
                    .From("galmeliocrm_cities")
                    .Where(checkIfCityExistCondition);

                string sqlClauseIfCityExistCity = checkIfCityExistSelect.ToString();

                // This lookup uses rSelect, so it reads the local city row in the caller's tenant.
                var dataCheckIfCityExistTableCity = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseIfCityExistCity, InstructionType.Text, checkIfCityExistSelect.GetParameters(SqlDialect.Default()));

                // If either row is missing the check is skipped and processing continues without
                // error.
                if (dataTableCity.Rows.Count > 0 && dataCheckIfCityExistTableCity.Rows.Count > 0)
                {
                    var cityGuid1 = dataTableCity.Rows[0]["versionguid"].ToString();
                    var cityGuid2 = dataCheckIfCityExistTableCity.Rows[0]["remoteid"].ToString();

                    // Plain string comparison: the master city's versionguid must equal the local
                    // row's remoteid, otherwise the city change is refused.
                    if (cityGuid1 != cityGuid2)
                    {
                        // Returns code "417" before any insert, leaving expObj unchanged.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "you can't change cityname.");
                    }

                }

            }

            //Step 1 - If district name doesn't exist then add district
            if ((cityId == 0 && dtrId == 0) ||  (cityAutoId != cityId && cityId!= 0))
            {
                // Entered when both local ids are 0 (a new entry) or when the local city differs
                // from a nonzero master city as above. The district is read from the master by
                // districtautoid.
                var reqDtrCondition = Exp.Eq("districtid", dtrAutoId);
                Select selectDtr = new Select()
                    .AllColumns()
                    .From("galmeliocrm_districts")
                    .Where(reqDtrCondition);

                string sqlClauseDtr = selectDtr.ToString();

                var dataTableDtr = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseDtr, InstructionType.Text, selectDtr.GetParameters(SqlDialect.Default()));
                // With no master district nothing is inserted and distrId stays 0, which the city
                // block below may still write into the form.
                if (dataTableDtr.Rows.Count > 0 && dataTableDtr.Rows[0] != null)
                {
                    var distrName = dataTableDtr.Rows[0]["districtname"].ToString();
                    var districtCode = dataTableDtr.Rows[0]["districtcode"].ToString();
                    // The master row's versionguid becomes the remoteid of a newly inserted local
                    // district.
                    var dataTableDtrGuid = dataTableDtr.Rows[0]["versionguid"].ToString();

                    //Step 2 - Get state name from district table
                    var dtrStateId = Convert.ToInt64(dataTableDtr.Rows[0]["stateid"]);
                    // The master state is found through the district's stateid, still on the
                    // master connection.
                    var reqStateCondition = Exp.Eq("stateid", dtrStateId);
                    Select selectState = new Select()
                        .AllColumns()
                        .From("galmeliocrm_states")
                        .Where(reqStateCondition);

                    string sqlClauseState = selectState.ToString();

                    var dataTableState = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseState, InstructionType.Text, selectState.GetParameters(SqlDialect.Default()));
                    // With no master state, stateId stays 0 and a new local district is saved with
                    // stateid 0.
                    if (dataTableState.Rows.Count > 0 && dataTableState.Rows[0] != null)
                    {
                        var stateName = dataTableState.Rows[0]["statename"].ToString();
                        var stateCode = dataTableState.Rows[0]["statecode"].ToString();
                        var dataTableStateGuid = dataTableState.Rows[0]["versionguid"].ToString();

                        //Step 3 - Get country name from state table
                        var stateCountryId = Convert.ToInt64(dataTableState.Rows[0]["countryid"]);
                        // The master country is found through the state's countryid.
                        var reqCountryCondition = Exp.Eq("countryid", stateCountryId);
                        Select selectCountry = new Select()
                            .AllColumns()
                            .From("galmeliocrm_countries")
                            .Where(reqCountryCondition);

                        string sqlClauseCountry = selectCountry.ToString();

                        var dataTableCountry = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseCountry, InstructionType.Text, selectCountry.GetParameters(SqlDialect.Default()));
                        // With no master country, countryId stays 0 and a new local state is saved
                        // with countryid 0.
                        if (dataTableCountry.Rows.Count > 0 && dataTableCountry.Rows[0] != null)
                        {
                            var countryName = dataTableCountry.Rows[0]["countryname"].ToString();
                            var countryCode = dataTableCountry.Rows[0]["countrycode"].ToString();

                            var cntryCode = countryCode;

                            //verify if country is present on prod table DB already or not, if so use that country Id
                            var reqCountryCondition1 = Exp.Eq("countryname", countryName);
                            Select selectCountry1 = new Select()
                                .AllColumns()
                                .From("galmeliocrm_countries")
                                .Where(reqCountryCondition1);

                            string sqlClauseCountry1 = selectCountry1.ToString();

                            // Matched by name in the caller's tenant; when several rows share the
                            // name the first one's id is used.
                            var dataTableCountry1 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseCountry1, InstructionType.Text, selectCountry1.GetParameters(SqlDialect.Default()));
                            if (dataTableCountry1.Rows.Count == 0)
                            {
                                // New country row with statusid 0; unlike states and districts it
                                // gets no remoteid.
                                dynamic relBody1 = new Dictionary<string, object>();
                                relBody1["__IsNewEntity"] = true;
                                relBody1["__Id"] = 0;
                                relBody1["statusid"] = 0;
                                relBody1["countryname"] = countryName;
                                relBody1["countrycode"] = cntryCode;

                                // Describes a new row with an identity key countryid, so the
                                // database assigns the id.
                                EntityOptions reopt1 = new EntityOptions()
                                {
                                    Id = 0,
                                    IsIdentity = true,
                                    IsNewEntity = true,
                                    TableName = "galmeliocrm_countries",
                                    PkColumn = "countryid",
                                    IsExcludeFromAudit = false
                                };

                                // Saved with the caller's request, so the row lands in the
                                // caller's tenant; the new id is read from the "_Id" entry of the
                                // result.
                                var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                                countryId =
                                    Convert.ToInt64(ress1.Result["_Id"].ToString());
                            }
                            else
                            {
                                // An existing local country with the same name is reused instead
                                // of inserting.
                                countryId = Convert.ToInt64(dataTableCountry1.Rows[0]["countryid"]);
                            }

                        }

                        //verify state and get state guid for localhost DB. If state exist on prod table then only get state Id of prod table
                        var stCode = stateCode;
                        // The state lookup by name runs even when the master country was missing.
                        var reqStateCondition1 = Exp.Eq("statename", stateName);
                        Select selectState1 = new Select()
                            .AllColumns()
                            .From("galmeliocrm_states")
                            .Where(reqStateCondition1);

                        string sqlClauseState1 = selectState1.ToString();

                        var dataTableState1 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseState1, InstructionType.Text, selectState1.GetParameters(SqlDialect.Default()));
                        if (dataTableState1.Rows.Count == 0)
                        {
                            // New local state links to the local countryId and stores the master
                            // state's versionguid as remoteid.
                            dynamic relBody1 = new Dictionary<string, object>();
                            relBody1["__IsNewEntity"] = true;
                            relBody1["__Id"] = 0;
                            relBody1["statusid"] = 0;
                            relBody1["statename"] = stateName;
                            relBody1["statecode"] = stCode;
                            relBody1["countryid"] = countryId;
                            relBody1["remoteid"] = dataTableStateGuid;

                            EntityOptions reopt1 = new EntityOptions()
                            {
                                Id = 0,
                                IsIdentity = true,
                                IsNewEntity = true,
                                TableName = "galmeliocrm_states",
                                PkColumn = "stateid",
                                IsExcludeFromAudit = false
                            };

                            var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                            // The new local state id becomes the foreign key for a district
                            // inserted below.
                            stateId = Convert.ToInt64(ress1.Result["_Id"].ToString());

                        }
                        else
                        {
                            // Reuses the first local state with the same name.
                            stateId = Convert.ToInt64(dataTableState1.Rows[0]["stateid"]);
                        }


                    }

                    //verify district and get district guid for localhost DB. If district exist on prod table then only get district Id of prod table
                    var distId = districtCode;
                    // The district is matched by name in the caller's tenant, whether or not the
                    // state steps ran.
                    var reqDistrictCondition1 = Exp.Eq("districtname", distrName);
                    Select selectDist1 = new Select()
                        .AllColumns()
                        .From("galmeliocrm_districts")
                        .Where(reqDistrictCondition1);

                    string sqlClauseDistrict1 = selectDist1.ToString();

                    var dataTableDistrict1 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseDistrict1, InstructionType.Text, selectDist1.GetParameters(SqlDialect.Default()));
                    if (dataTableDistrict1.Rows.Count == 0)
                    {
                        // New local district links to the local stateId and keeps the master
                        // district's versionguid as remoteid.
                        dynamic relBody1 = new Dictionary<string, object>();
                        relBody1["__IsNewEntity"] = true;
                        relBody1["__Id"] = 0;
                        relBody1["statusid"] = 0;
                        relBody1["districtname"] = distrName;
                        relBody1["districtcode"] = distId;
                        relBody1["stateid"] = stateId;
                        relBody1["remoteid"] = dataTableDtrGuid;


                        EntityOptions reopt1 = new EntityOptions()
                        {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = true,
                            TableName = "galmeliocrm_districts",
                            PkColumn = "districtid",
                            IsExcludeFromAudit = false
                        };

                        var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                        // This id is written into the form's districtid in the city block below.
                        distrId = Convert.ToInt64(ress1.Result["_Id"].ToString());

                    }
                    else
                    {
                        // Reuses the first local district with the same name.
                        distrId = Convert.ToInt64(dataTableDistrict1.Rows[0]["districtid"]);
                    }

                }

                // The city fields are rewritten only when the master city row exists.
                if (dataTableCity.Rows.Count > 0 && dataTableCity.Rows[0] != null)
                {
                    var cityGuid = dataTableCity.Rows[0]["versionguid"].ToString();
                    var cityName = dataTableCity.Rows[0]["cityname"].ToString();

                    // Looks for a local city with the master city's name.
                    var reqCityCondition1 = Exp.Eq("cityname", cityName);
                    Select selectCity1 = new Select()
                        .AllColumns()
                        .From("galmeliocrm_cities")
                        .Where(reqCityCondition1);

                    string sqlClauseCity1 = selectCity1.ToString();
                    // A separately resolved context runs this one query; the rest use _dbContext.
                    IDbContext _dbContext1 = DependencyConfig.Resolve<IDbContext>();
                    var dataTableCity1 = await _dbContext1.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseCity1, InstructionType.Text, selectCity1.GetParameters(SqlDialect.Default()));

                    // Full rewrite when no local city has that name, or when the form switched
                    // cities; e.g. cityAutoId 12, cityId 7 rewrites even when the name already
                    // exists locally.
                    if (dataTableCity1.Rows.Count == 0 || (cityAutoId != cityId && cityId != 0))
                    {
                        // Each field is overwritten only if the form already has that key; no new
                        // keys are added here.
                        if (expObj.ContainsKey("remoteid"))
                        {
                            expObj["remoteid"] = cityGuid;
                        }

                        if (expObj.ContainsKey("districtid"))
                        {
                            // distrId may be 0 here when the master district was not found.
                            expObj["districtid"] = distrId;
                        }

                        if (expObj.ContainsKey("cityname"))
                        {
                            expObj["cityname"] = cityName;
                        }

                    }
                    else
                    {
                        // Indexer assignment adds cityname even if the form lacked it; remoteid
                        // and districtid stay as submitted.
                        expObj["cityname"] = cityName;
                    }
                }

               
            }

            //Step 3 - If district name doesn't exist then add district
            if (dtrId != dtrAutoId && dtrId != 0)
            {
                // Entered when the local district id is nonzero and differs from the master one,
                // e.g. dtrAutoId 5 with dtrId 9. It runs the same country, state and district
                // chain keyed on the master district. When both branches run, this one's
                // districtid overwrites the first.
                var reqDtrCondition2 = Exp.Eq("districtid", dtrAutoId);
                Select selectDtr2 = new Select()
                    .AllColumns()
                    .From("galmeliocrm_districts")
                    .Where(reqDtrCondition2);

                string sqlClauseDtr2 = selectDtr2.ToString();

                // The master district comes through localReq again, so it depends on the master
                // identity chosen above.
                var dataTableDtr2 = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseDtr2, InstructionType.Text, selectDtr2.GetParameters(SqlDialect.Default()));
                // With no master district, distrId keeps its earlier value, 0 unless the first
                // branch set it.
                if (dataTableDtr2.Rows.Count > 0 && dataTableDtr2.Rows[0] != null)
                {
                    var distrName2 = dataTableDtr2.Rows[0]["districtname"].ToString();
                    var districtCode2 = dataTableDtr2.Rows[0]["districtcode"].ToString();
                    var dataTableDtrGuid2 = dataTableDtr2.Rows[0]["versionguid"].ToString();

                    //Step 2 - Get state name from district table
                    var dtrStateId2 = Convert.ToInt64(dataTableDtr2.Rows[0]["stateid"]);
                    var reqStateCondition2 = Exp.Eq("stateid", dtrStateId2);
                    Select selectState2 = new Select()
                        .AllColumns()
                        .From("galmeliocrm_states")
                        .Where(reqStateCondition2);

                    string sqlClauseState2 = selectState2.ToString();

                    var dataTableState2 = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseState2, InstructionType.Text, selectState2.GetParameters(SqlDialect.Default()));
                    // With no master state, stateId keeps its earlier value and the district is
                    // saved with that.
                    if (dataTableState2.Rows.Count > 0 && dataTableState2.Rows[0] != null)
                    {
                        var stateName2 = dataTableState2.Rows[0]["statename"].ToString();
                        var stateCode2 = dataTableState2.Rows[0]["statecode"].ToString();
                        var dataTableStateGuid2 = dataTableState2.Rows[0]["versionguid"].ToString();

                        //Step 3 - Get country name from state table
                        var stateCountryId2 = Convert.ToInt64(dataTableState2.Rows[0]["countryid"]);
                        var reqCountryCondition2 = Exp.Eq("countryid", stateCountryId2);
                        Select selectCountry2 = new Select()
                            .AllColumns()
                            .From("galmeliocrm_countries")
                            .Where(reqCountryCondition2);

                        string sqlClauseCountry2 = selectCountry2.ToString();

                        var dataTableCountry2 = await _dbContext.GetTableAsync(this.GetConnectionAsync(localReq), sqlClauseCountry2, InstructionType.Text, selectCountry2.GetParameters(SqlDialect.Default()));
                        // With no master country, countryId keeps its earlier value, which may
                        // come from the first branch.
                        if (dataTableCountry2.Rows.Count > 0 && dataTableCountry2.Rows[0] != null)
                        {
                            var countryName2 = dataTableCountry2.Rows[0]["countryname"].ToString();
                            var countryCode2 = dataTableCountry2.Rows[0]["countrycode"].ToString();

                            //verify if country is present on prod table DB already or not, if so use that country Id
                            var reqCountryCondition3 = Exp.Eq("countryname", countryName2);
                            Select selectCountry3 = new Select()
                                .AllColumns()
                                .From("galmeliocrm_countries")
                                .Where(reqCountryCondition3);

                            string sqlClauseCountry3 = selectCountry3.ToString();

                            // The country is matched by name in the caller's tenant; the first
                            // match's id is used.
                            var dataTableCountry3 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseCountry3, InstructionType.Text, selectCountry3.GetParameters(SqlDialect.Default()));
                            if (dataTableCountry3.Rows.Count == 0)
                            {
                                var cntryCode = countryCode2;

                                dynamic relBody1 = new Dictionary<string, object>();
                                relBody1["__IsNewEntity"] = true;
                                relBody1["__Id"] = 0;
                                relBody1["statusid"] = 0;
                                relBody1["countryname"] = countryName2;
                                relBody1["countrycode"] = cntryCode;

                                EntityOptions reopt1 = new EntityOptions()
                                {
                                    Id = 0,
                                    IsIdentity = true,
                                    IsNewEntity = true,
                                    TableName = "galmeliocrm_countries",
                                    PkColumn = "countryid",
                                    IsExcludeFromAudit = false
                                };

                                // Saved into the caller's tenant with the caller's request; the id
                                // comes back under "_Id".
                                var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                                countryId =
                                    Convert.ToInt64(ress1.Result["_Id"].ToString());
                            }
                            else
                            {
                                countryId = Convert.ToInt64(dataTableCountry3.Rows[0]["countryid"]);
                            }

                        }

                        //verify state and get state guid for localhost DB. If state exist on prod table then only get state Id of prod table
                        var stCode2 = stateCode2;
                        var reqStateCondition3 = Exp.Eq("statename", stateName2);
                        Select selectState3 = new Select()
                            .AllColumns()
                            .From("galmeliocrm_states")
                            .Where(reqStateCondition3);

                        string sqlClauseState3 = selectState3.ToString();

                        // The state is matched by name in the caller's tenant regardless of
                        // whether the country was found.
                        var dataTableState3 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseState3, InstructionType.Text, selectState3.GetParameters(SqlDialect.Default()));
                        if (dataTableState3.Rows.Count == 0)
                        {
                            dynamic relBody1 = new Dictionary<string, object>();
                            relBody1["__IsNewEntity"] = true;
                            relBody1["__Id"] = 0;
                            relBody1["statusid"] = 0;
                            relBody1["statename"] = stateName2;
                            relBody1["statecode"] = stCode2;
                            relBody1["countryid"] = countryId;
                            // New local state keeps the master state's versionguid as remoteid.
                            relBody1["remoteid"] = dataTableStateGuid2;

                            EntityOptions reopt1 = new EntityOptions()
                            {
                                Id = 0,
                                IsIdentity = true,
                                IsNewEntity = true,
                                TableName = "galmeliocrm_states",
                                PkColumn = "stateid",
                                IsExcludeFromAudit = false
                            };

                            // The new local state id is the foreign key for the district inserted
                            // next.
                            var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                            stateId = Convert.ToInt64(ress1.Result["_Id"].ToString());
                        }
                        else
                        {
                            stateId = Convert.ToInt64(dataTableState3.Rows[0]["stateid"]);
                        }


                    }

                    //verify district and get district guid for localhost DB. If district exist on prod table then only get district Id of prod table
                    var distId2 = districtCode2;
                    var reqDistrictCondition2 = Exp.Eq("districtname", distrName2);
                    Select selectDist2 = new Select()
                        .AllColumns()
                        .From("galmeliocrm_districts")
                        .Where(reqDistrictCondition2);

                    string sqlClauseDistrict2 = selectDist2.ToString();

                    // The district is matched by name in the caller's tenant.
                    var dataTableDistrict2 = await _dbContext.GetTableAsync(this.GetConnectionAsync(rSelect), sqlClauseDistrict2, InstructionType.Text, selectDist2.GetParameters(SqlDialect.Default()));
                    if (dataTableDistrict2.Rows.Count == 0)
                    {
                        dynamic relBody1 = new Dictionary<string, object>();
                        relBody1["__IsNewEntity"] = true;
                        relBody1["__Id"] = 0;
                        relBody1["statusid"] = 0;
                        relBody1["districtname"] = distrName2;
                        relBody1["districtcode"] = distId2;
                        relBody1["stateid"] = stateId;
                        // New local district keeps the master district's versionguid as remoteid.
                        relBody1["remoteid"] = dataTableDtrGuid2;


                        EntityOptions reopt1 = new EntityOptions()
                        {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = true,
                            TableName = "galmeliocrm_districts",
                            PkColumn = "districtid",
                            IsExcludeFromAudit = false
                        };

                        // The new local district id is what gets written into the form below.
                        var ress1 = await _repository.SaveAsync(request, reopt1, relBody1);
                        distrId = Convert.ToInt64(ress1.Result["_Id"].ToString());

                    }
                    else
                    {
                        distrId = Convert.ToInt64(dataTableDistrict2.Rows[0]["districtid"]);
                    }

                }

                // Only districtid is rewritten in this branch, and only when the key exists; city
                // fields are left as they are.
                if (expObj.ContainsKey("districtid"))
                {
                    expObj["districtid"] = distrId;
                }
            }

            var respToReturn = new FormActionResponse();
            // The as cast yields null when obj is some other IDictionary type, so Obj is set only
            // for an ExpandoObject input.
            respToReturn.Obj = expObj as ExpandoObject;
            // The primary key is returned exactly as it was passed in.
            respToReturn.PkValue = defaultPKValue;

            // Reached whenever no earlier error returned, including when lookups found nothing and
            // the form was left unchanged.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success",
                respToReturn);
        }
    }
}
