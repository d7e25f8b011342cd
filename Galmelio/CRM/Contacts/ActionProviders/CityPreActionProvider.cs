/*
 * Before a city form is saved, this looks up the chosen city's district, state and country in a
 * parent tenant, makes sure matching rows exist in the caller's tenant, and rewrites the form's
 * fields to point at those local rows. When the tenant has a connected parent, Execute reads the
 * parent rows through a generated admin identity, either the parent's own or that of the
 * organization's cityparentid tenant. Each level is matched locally by name and inserted through
 * BaseManager._repository.SaveAsync only when no match exists, and new states and districts store
 * the parent's versionguid as remoteid. Each level's local id feeds the next: country into state,
 * state into district, and district into the form's districtid. A changed city whose parent
 * versionguid differs from the local city's remoteid is rejected with error 417.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Security.Principal;
using Unibase.Platform.Keys;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    public partial class CityPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as CityPreActionProvider.OtherVersion.cs gives them (that file stays out:
        // it is another version, over a platform model nothing here has).
        public string ControllerClass { get { return "Galmelio.CRM.Providers.ActionProviders.CityPreActionProvider,Galmelio.CRM.Contacts"; } }
        public string FormActionName { get { return "CityActionprovider"; } }
        public string Description { get { return "City ActionProvider"; } }
        /// <summary>
        /// UniqueId and the single entry of AppliedApps are the same key,
        /// Actions.CityActionprovider.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.CityActionprovider; } }
        public int ActionType { get { return 1; } }
        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list does not
        /// affect later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.CityActionprovider }; } }

        public async override Task<ActionResponse<FormActionResponse>> Execute(ActionRequest request, ExpandoObject obj,
            string defaultPKValue)
        {
            // The caller's tenant id is the key used to find this tenant's row in
            // galmeliocrm_organizations, through the column assaignedtenantid.
            long tenantId = request.Identity.TenantId;
            // data and obj are the same ExpandoObject, so every write through data below changes
            // the object that is handed back in the response.
            IDictionary<string, object> data = obj;

            // selectRequest keeps the caller's identity. Every "valid" lookup below runs through
            // it against the caller's own tenant, and every insert uses the original request.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            var userManager = DependencyConfig.Resolve<IUserManager>();
            var commonManager = DependencyConfig.Resolve<ICommonManager>();
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            // A null Result means there is no parent tenant, and the identity switch at the if
            // below is skipped.
            SelectResponse<ConnectedTenant> connectedTenant =
                await commonManager.GetConnectedTenantAsync(selectRequest, request.Identity.TenantId);

            // All four keys must be present and numeric. A missing key throws
            // KeyNotFoundException, a null value throws NullReferenceException, and text that is
            // not a number throws FormatException. By the queries below, the "auto" ids address
            // rows read through the parent identity, and the plain ids address rows in the
            // caller's tenant.
            long cityAutoID = Convert.ToInt64(data["cityautoid"].ToString());
            long districtuAutoID = Convert.ToInt64(data["districtautoid"].ToString());

            long cityId = Convert.ToInt64(data["cityid"].ToString());
            long districtId = Convert.ToInt64(data["districtid"].ToString());
            
            // Result, stateResult and countryResult are shared by both copy blocks below. Result
            // starts as a boxed int 0 and becomes a boxed long only when a district is found or
            // created, so districtid can receive an int 0.
            object Result = 0;
            object stateResult = 0;
            object countryResult = 0;
            // Each installed-app id stays 0 when its app is not installed, and that 0 is then
            // written into the installedappid of any row created for that level.
            long installedAppId = 0;
            long stateInstalled = 0;
            long districtInstalled = 0;
            
            var appManager = DependencyConfig.Resolve<IAppManager>();
            SelectResponse<InstalledApp> getInstalledApp = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Platform_Crm_States_App_States");
            if (getInstalledApp.Result != null)
            {
                installedAppId = getInstalledApp.Result.InstalledAppId;
            }
            // The countries app's id is stored in stateInstalled, and that is the value new
            // country rows receive. New state rows receive installedAppId, and new district rows
            // receive districtInstalled.
            SelectResponse<InstalledApp> getCountryApp = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Platform_Crm_Countries_App_Countries");
            if (getCountryApp.Result != null)
            {
                stateInstalled = getCountryApp.Result.InstalledAppId;
            }
            SelectResponse<InstalledApp> getDistrictApp = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Platform_Crm_Districts_App_Districts");
            if (getDistrictApp.Result != null)
            {
                districtInstalled = getDistrictApp.Result.InstalledAppId;
            }

            SelectRequest actionRequest = new SelectRequest();
            // Example: with cityautoid 0, or with no connected tenant, this block is skipped.
            // actionRequest then stays a fresh SelectRequest with no identity assigned here, and
            // the parent lookups below go through it as is.
            if (connectedTenant.Result != null && Convert.ToInt64(cityAutoID) != 0)
            {
                //generate identity base on multitenant parent tenant
                var appIdentity =
                    await userManager.GenerateAdminAuthenticationAsync(connectedTenant.Result.ParentTenantId);
                if (appIdentity == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                        $"Generate Identity failed for Tenant - {connectedTenant.Result.ParentTenantId.ToString()}");
                }

                // tenantRequest is used only for the organization lookup, on the connection of the
                // parent tenant's admin identity.
                var tenantRequest = SelectRequest.FromRequest(new ActionRequest {Identity = appIdentity});
                //Look up the parent tenant in the organization mapping table
                var query = Exp.Eq("assaignedtenantid", tenantId);
                // The SQL text and its parameters come from two separate Select objects that share
                // the same Where expression, so their placeholders line up. The same pattern
                // repeats for every query below.
                var sql = new Select().AllColumns().From("galmeliocrm_organizations").Where(query).ToString();
                var table = await dbContext.GetTableAsync(GetConnectionAsync(tenantRequest), sql,
                    InstructionType.Select, new Select().Where(query).GetParameters(SqlDialect.Default()));

                // The organization row is read and a second admin identity is generated for its
                // "cityparentid", the tenant whose cities the parent lookups below read. A failed
                // generation returns an error.
                if (table.Rows.Count > 0 && table.Rows[0] != null)
                {
                    // A DBNull in cityparentid makes Convert.ToInt64 throw InvalidCastException.
                    var parentTenantId = Convert.ToInt64(table.Rows[0]["cityparentid"]);
                    //generate identity base on multitenant parent tenant
                    var appIdentityParent =
                        await userManager.GenerateAdminAuthenticationAsync(parentTenantId);
                    if (appIdentityParent == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                            $"Generate Identity failed for Tenant - {parentTenantId}");
                    }
                    appIdentity = appIdentityParent;
                }

                // From here on, actionRequest carries the admin identity of the "cityparentid"
                // tenant (else the parent tenant's). Every GetConnectionAsync(actionRequest) below
                // reads parent data, and every
                // GetConnectionAsync(selectRequest) reads the caller's own tenant.
                actionRequest = SelectRequest.FromRequest(new ActionRequest { Identity = appIdentity });
            }

            // The parent city row is read once, up front, because both the version check and the
            // city rewrite further down use it.
            var queryCity = Exp.Eq("cityid", cityAutoID);
            var sqlCity = new Select().AllColumns().From("galmeliocrm_cities").Where(queryCity).ToString();
            var tableCity = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlCity,
                InstructionType.Select, new Select().Where(queryCity).GetParameters(SqlDialect.Default()));

            // Example: cityautoid 12 with cityid 7 means the form now points at a different parent
            // city than the local record, so the check runs. With cityid 0 the record has no local
            // city yet, and the check is skipped.
            if (cityAutoID != cityId && cityId != 0)
            {
                var queryValidCity = Exp.Eq("cityid", cityId);
                var sqlValidCity = new Select().AllColumns().From("galmeliocrm_cities").Where(queryValidCity).ToString();
                var tableValidCity = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidCity,
                    InstructionType.Select, new Select().Where(queryValidCity).GetParameters(SqlDialect.Default()));
                // If either row is missing, the check is passed over and processing continues.
                if (tableCity.Rows.Count > 0 && tableValidCity.Rows.Count > 0)
                {
                    var cityParentVersionId = tableCity.Rows[0]["versionguid"].ToString();
                    var cityChildVersionId = tableValidCity.Rows[0]["remoteid"].ToString();
                    // A local city stores its parent city's versionguid as remoteid. Choosing a
                    // different parent city gives a different guid, and the change is refused with
                    // code 417.
                    if (cityParentVersionId != cityChildVersionId)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417",
                            $"you can't change cityname.");
                    }
                }
            }

            // This runs for a record with no local ids yet (both 0), or for a changed city that
            // passed the version check. A record whose city is unchanged, or whose cityid is 0
            // while districtid is set, skips it.
            if ((cityId == 0 && districtId == 0) ||
                (cityAutoID != cityId && cityId != 0))
            {
                // The parent district row is read through actionRequest. If it is not found,
                // Result stays 0 and only the city rewrite below runs.
                var queryDistrict = Exp.Eq("districtid", districtuAutoID);
                var sqlDistrict = new Select().AllColumns().From("galmeliocrm_districts").Where(queryDistrict).ToString();
                var tableDistrict = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlDistrict,
                    InstructionType.Select, new Select().Where(queryDistrict).GetParameters(SqlDialect.Default()));
                if (tableDistrict.Rows.Count > 0 && tableDistrict.Rows[0] != null)
                {
                    var districtName = tableDistrict.Rows[0]["districtname"].ToString();
                    var districtCode = tableDistrict.Rows[0]["districtcode"].ToString();
                    var districtVersionGuid = tableDistrict.Rows[0]["versionguid"].ToString();

                    // A DBNull stateid throws InvalidCastException, as does a DBNull countryid
                    // further down.
                    var stateId = Convert.ToInt64(tableDistrict.Rows[0]["stateid"]);
                    var queryState = Exp.Eq("stateid", stateId);
                    var sqlState = new Select().AllColumns().From("galmeliocrm_states").Where(queryState).ToString();
                    var tableState = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlState,
                        InstructionType.Select, new Select().Where(queryState).GetParameters(SqlDialect.Default()));
                    if (tableState.Rows.Count > 0 && tableState.Rows[0] != null)
                    {
                        var stateName = tableState.Rows[0]["statename"].ToString();
                        var stateCode = tableState.Rows[0]["statecode"].ToString();
                        var stateVersionGuid = tableState.Rows[0]["versionguid"].ToString();

                        var countryId = Convert.ToInt64(tableState.Rows[0]["countryid"]);
                        var queryCountry = Exp.Eq("countryid", countryId);
                        var sqlCountry = new Select().AllColumns().From("galmeliocrm_countries").Where(queryCountry)
                            .ToString();
                        var tableCountry = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlCountry,
                            InstructionType.Select, new Select().Where(queryCountry).GetParameters(SqlDialect.Default()));
                        // If the parent country row is missing, countryResult keeps its earlier
                        // value, 0 on the first pass, and any new state is created with that
                        // countryid.
                        if (tableCountry.Rows.Count > 0 && tableCountry.Rows[0] != null)
                        {
                            var countryName = tableCountry.Rows[0]["countryname"].ToString();
                            var countryCode = tableCountry.Rows[0]["countrycode"].ToString();

                            // Countries are matched only by name and carry no remoteid. When
                            // several local countries share the name, the first row returned is
                            // used.
                            var queryValidCountry = Exp.Eq("countryname", countryName);
                            var sqlValidCountry = new Select().AllColumns().From("galmeliocrm_countries")
                                .Where(queryValidCountry).ToString();
                            var tableValidCountry = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest),
                                sqlValidCountry, InstructionType.Select,
                                new Select().Where(queryValidCountry).GetParameters(SqlDialect.Default()));
                            if (tableValidCountry.Rows.Count == 0)
                            {
                                // The __IsNewEntity and __Id keys, together with EntityOptions Id
                                // 0 and IsIdentity, request an insert. The generated key is read
                                // back from the "_Id" entry of the result.
                                dynamic countryDataValues = new Dictionary<string, object>();
                                var countryOptions = new EntityOptions
                                {
                                    Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_countries",
                                    PkColumn = "countryid", IsExcludeFromAudit = false
                                };
                                countryDataValues.Add("__IsNewEntity", true);
                                countryDataValues.Add("__Id", 0);
                                countryDataValues.Add("statusid", 0);
                                countryDataValues.Add("countryname", countryName);
                                countryDataValues.Add("countrycode", countryCode);
                                countryDataValues.Add("installedappid", stateInstalled);
                                dynamic countryOut = await BaseManager._repository.SaveAsync(request, countryOptions, countryDataValues);

                                // countryOut is dynamic, so the Result["_Id"] access is resolved
                                // only at run time and fails at run time if the shape differs.
                                countryResult = Convert.ToInt64(countryOut.Result["_Id"].ToString());
                            }
                            else
                            {
                                countryResult = Convert.ToInt64(tableValidCountry.Rows[0]["countryid"]);
                            }
                        }

                        // States are matched by name only, not by countryid, so a local state with
                        // the same name under another country is reused.
                        var queryValidState = Exp.Eq("statename", stateName);
                        var sqlValidState = new Select().AllColumns().From("galmeliocrm_states").Where(queryValidState)
                            .ToString();
                        var tableValidState = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidState,
                            InstructionType.Select,
                            new Select().Where(queryValidState).GetParameters(SqlDialect.Default()));
                        // A new state links back to its parent row through remoteid, which holds
                        // the parent state's versionguid.
                        if (tableValidState.Rows.Count == 0)
                        {
                            dynamic stateDataValues = new Dictionary<string, object>();
                            var stateOptions = new EntityOptions
                            {
                                Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_states",
                                PkColumn = "stateid", IsExcludeFromAudit = false
                            };
                            stateDataValues.Add("__IsNewEntity", true);
                            stateDataValues.Add("__Id", 0);
                            stateDataValues.Add("statusid", 0);
                            stateDataValues.Add("statename", stateName);
                            stateDataValues.Add("statecode", stateCode);
                            stateDataValues.Add("countryid", countryResult);
                            stateDataValues.Add("remoteid", stateVersionGuid);
                            stateDataValues.Add("installedappid", installedAppId);
                            dynamic stateOut = await BaseManager._repository.SaveAsync(request, stateOptions, stateDataValues);

                            stateResult = Convert.ToInt64(stateOut.Result["_Id"].ToString());
                        }
                        else
                        {
                            stateResult = Convert.ToInt64(tableValidState.Rows[0]["stateid"]);
                        }
                    }

                    // Districts must match both name and local state id. If the parent state row
                    // was missing, stateResult is 0 or a value left from an earlier step.
                    var queryValidDistrict = Exp.Eq("districtname", districtName) & Exp.Eq("stateid", stateResult);
                    var sqlValidDistrict = new Select().AllColumns().From("galmeliocrm_districts").Where(queryValidDistrict)
                        .ToString();
                    var tableValidDistrict = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidDistrict,
                        InstructionType.Select,
                        new Select().Where(queryValidDistrict).GetParameters(SqlDialect.Default()));
                    if (tableValidDistrict.Rows.Count == 0)
                    {
                        dynamic districtDataValues = new Dictionary<string, object>();
                        var districtOptions = new EntityOptions
                        {
                            Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_districts",
                            PkColumn = "districtid", IsExcludeFromAudit = false
                        };
                        districtDataValues.Add("__IsNewEntity", true);
                        districtDataValues.Add("__Id", 0);
                        districtDataValues.Add("statusid", 0);
                        districtDataValues.Add("districtname", districtName);
                        districtDataValues.Add("districtcode", districtCode);
                        districtDataValues.Add("stateid", stateResult);
                        districtDataValues.Add("remoteid", districtVersionGuid);
                        districtDataValues.Add("installedappid", districtInstalled);
                        dynamic districtOut =
                            await BaseManager._repository.SaveAsync(request, districtOptions, districtDataValues);

                        // This local district id is what the city rewrite below writes into the
                        // form's districtid.
                        Result = Convert.ToInt64(districtOut.Result["_Id"].ToString());
                    }
                    else
                    {
                        Result = Convert.ToInt64(tableValidDistrict.Rows[0]["districtid"]);
                    }
                }

                // This runs even when no parent district was found, and in that case districtid
                // receives the initial 0.
                if (tableCity.Rows.Count > 0 && tableCity.Rows[0] != null)
                {
                    var versionGuid = tableCity.Rows[0]["versionguid"].ToString();
                    // remoteId holds the parent city's name, not its guid. It is used to look up
                    // the local city and is written into cityname.
                    var remoteId = tableCity.Rows[0]["cityname"].ToString();

                    var queryValidCity = Exp.Eq("cityname", remoteId);
                    var sqlValidCity = new Select().AllColumns().From("galmeliocrm_cities").Where(queryValidCity).ToString();
                    var dbContextCity = DependencyConfig.Resolve<IDbContext>();
                    var tableValidCity = await dbContextCity.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidCity,
                        InstructionType.Select, new Select().Where(queryValidCity).GetParameters(SqlDialect.Default()));
                    // The form's fields are rewritten when no local city has that name, or when
                    // the city was changed. Otherwise only cityname is set.
                    if (tableValidCity.Rows.Count == 0 || (cityAutoID != cityId && cityId != 0))
                    {
                        // Each ContainsKey guard means that only fields already on the form are
                        // overwritten, and absent keys are not added.
                        if (data.ContainsKey("remoteid"))
                        {
                            data["remoteid"] = versionGuid;
                        }

                        if (data.ContainsKey("districtid"))
                        {
                            data["districtid"] = Result;
                        }

                        if (data.ContainsKey("cityname"))
                        {
                            data["cityname"] = remoteId;
                        }
                    }
                    else
                    {
                        // The indexer adds cityname if it is absent. remoteid and districtid stay
                        // as the form sent them, because a local city with this name already
                        // exists.
                        data["cityname"] = remoteId;
                    }
                }
            }

            // Example: districtautoid 5 with districtid 9 runs this block, while districtid 0
            // skips it. It can run after the city block in the same call, and then its Result
            // replaces the districtid written there.
            if (districtuAutoID != districtId && districtId != 0)
            {
                // This is the same district, state and country chain as in the city block. Here
                // the only thing written to the form is the district id.
                var queryDistrict = Exp.Eq("districtid", districtuAutoID);
                var sqlDistrict = new Select().AllColumns().From("galmeliocrm_districts").Where(queryDistrict).ToString();
                var tableDistrict = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlDistrict,
                    InstructionType.Select, new Select().Where(queryDistrict).GetParameters(SqlDialect.Default()));
                if (tableDistrict.Rows.Count > 0 && tableDistrict.Rows[0] != null)
                {
                    var districtName = tableDistrict.Rows[0]["districtname"].ToString();
                    var districtCode = tableDistrict.Rows[0]["districtcode"].ToString();
                    var districtVersionGuid = tableDistrict.Rows[0]["versionguid"].ToString();

                    var stateId = Convert.ToInt64(tableDistrict.Rows[0]["stateid"]);
                    var queryState = Exp.Eq("stateid", stateId);
                    var sqlState = new Select().AllColumns().From("galmeliocrm_states").Where(queryState).ToString();
                    var tableState = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlState,
                        InstructionType.Select, new Select().Where(queryState).GetParameters(SqlDialect.Default()));
                    if (tableState.Rows.Count > 0 && tableState.Rows[0] != null)
                    {
                        var stateName = tableState.Rows[0]["statename"].ToString();
                        var stateCode = tableState.Rows[0]["statecode"].ToString();
                        var stateVersionGuid = tableState.Rows[0]["versionguid"].ToString();

                        var countryId = Convert.ToInt64(tableState.Rows[0]["countryid"]);
                        var queryCountry = Exp.Eq("countryid", countryId);
                        var sqlCountry = new Select().AllColumns().From("galmeliocrm_countries").Where(queryCountry)
                            .ToString();
                        var tableCountry = await dbContext.GetTableAsync(GetConnectionAsync(actionRequest), sqlCountry,
                            InstructionType.Select, new Select().Where(queryCountry).GetParameters(SqlDialect.Default()));
                        // If the parent country row is missing, countryResult carries over
                        // whatever the city block left in it.
                        if (tableCountry.Rows.Count > 0 && tableCountry.Rows[0] != null)
                        {
                            var countryName = tableCountry.Rows[0]["countryname"].ToString();
                            var countryCode = tableCountry.Rows[0]["countrycode"].ToString();

                            var queryValidCountry = Exp.Eq("countryname", countryName);
                            var sqlValidCountry = new Select().AllColumns().From("galmeliocrm_countries")
                                .Where(queryValidCountry).ToString();
                            var tableValidCountry = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest),
                                sqlValidCountry, InstructionType.Select,
                                new Select().Where(queryValidCountry).GetParameters(SqlDialect.Default()));
                            if (tableValidCountry.Rows.Count == 0)
                            {
                                dynamic countryDataValues = new Dictionary<string, object>();
                                var countryOptions = new EntityOptions
                                {
                                    Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_countries",
                                    PkColumn = "countryid", IsExcludeFromAudit = false
                                };
                                countryDataValues.Add("__IsNewEntity", true);
                                countryDataValues.Add("__Id", 0);
                                countryDataValues.Add("statusid", 0);
                                countryDataValues.Add("countryname", countryName);
                                countryDataValues.Add("countrycode", countryCode);
                                countryDataValues.Add("installedappid", stateInstalled);
                                dynamic countryOut = await BaseManager._repository.SaveAsync(request, countryOptions, countryDataValues);

                                countryResult = Convert.ToInt64(countryOut.Result["_Id"].ToString());
                            }
                            else
                            {
                                countryResult = Convert.ToInt64(tableValidCountry.Rows[0]["countryid"]);
                            }
                        }

                        var queryValidState = Exp.Eq("statename", stateName);
                        var sqlValidState = new Select().AllColumns().From("galmeliocrm_states").Where(queryValidState)
                            .ToString();
                        var tableValidState = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidState,
                            InstructionType.Select,
                            new Select().Where(queryValidState).GetParameters(SqlDialect.Default()));
                        if (tableValidState.Rows.Count == 0)
                        {
                            dynamic stateDataValues = new Dictionary<string, object>();
                            var stateOptions = new EntityOptions
                            {
                                Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_states",
                                PkColumn = "stateid", IsExcludeFromAudit = false
                            };
                            stateDataValues.Add("__IsNewEntity", true);
                            stateDataValues.Add("__Id", 0);
                            stateDataValues.Add("statusid", 0);
                            stateDataValues.Add("statename", stateName);
                            stateDataValues.Add("statecode", stateCode);
                            stateDataValues.Add("countryid", countryResult);
                            stateDataValues.Add("remoteid", stateVersionGuid);
                            stateDataValues.Add("installedappid", installedAppId);
                            dynamic stateOut = await BaseManager._repository.SaveAsync(request, stateOptions, stateDataValues);

                            stateResult = Convert.ToInt64(stateOut.Result["_Id"].ToString());
                        }
                        else
                        {
                            stateResult = Convert.ToInt64(tableValidState.Rows[0]["stateid"]);
                        }
                    }

                    var queryValidDistrict = Exp.Eq("districtname", districtName) & Exp.Eq("stateid", stateResult);
                    var sqlValidDistrict = new Select().AllColumns().From("galmeliocrm_districts").Where(queryValidDistrict)
                        .ToString();
                    var tableValidDistrict = await dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sqlValidDistrict,
                        InstructionType.Select,
                        new Select().Where(queryValidDistrict).GetParameters(SqlDialect.Default()));
                    if (tableValidDistrict.Rows.Count == 0)
                    {
                        dynamic districtDataValues = new Dictionary<string, object>();
                        var districtOptions = new EntityOptions
                        {
                            Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_districts",
                            PkColumn = "districtid", IsExcludeFromAudit = false
                        };
                        districtDataValues.Add("__IsNewEntity", true);
                        districtDataValues.Add("__Id", 0);
                        districtDataValues.Add("statusid", 0);
                        districtDataValues.Add("districtname", districtName);
                        districtDataValues.Add("districtcode", districtCode);
                        districtDataValues.Add("stateid", stateResult);
                        districtDataValues.Add("remoteid", districtVersionGuid);
                        districtDataValues.Add("installedappid", districtInstalled);
                        dynamic districtOut =
                            await BaseManager._repository.SaveAsync(request, districtOptions, districtDataValues);

                        Result = Convert.ToInt64(districtOut.Result["_Id"].ToString());
                    }
                    else
                    {
                        Result = Convert.ToInt64(tableValidDistrict.Rows[0]["districtid"]);
                    }
                }

                // districtid is set only when the form already has that key. If no parent district
                // was found, Result is 0 or the value left from the city block.
                if (data.ContainsKey("districtid"))
                {
                    data["districtid"] = Result;
                }
            }

            // Convert.ToInt64 turns a null defaultPKValue into 0, and text that is not a number
            // throws FormatException.
            FormActionResponse res = new FormActionResponse();
            // Obj is the same object that came in, now changed in place.
            res.Obj = data as ExpandoObject;
            res.PkValue = Convert.ToInt64(defaultPKValue);
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", res);
        }
    }
}
