/*
 * Serves city and district autocomplete lists, and a city lookup, for the CRM by reading reference
 * data held in another tenant. Each autocomplete method walks a two-hop tenant chain. The caller's
 * connected tenant yields a parent tenant, and an admin identity for that parent reads the
 * organization row assigned to the caller's tenant. That row's cityparentid then names the tenant
 * whose cities or districts table is searched under a second admin identity. Results are capped at
 * 20 rows and turned into Option entries, with one placeholder option when the search finds
 * nothing; CityAutoText and DistrictAutoText block on the async versions, while the _Old methods
 * repeat the chain with synchronous calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Cities.Infos;
using Galmelio.CRM.CRMBase.Managers;
using Galmelio.CRM.CRMBase.Models;
using Galmelio.CRM.Customers.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Dependency;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.CRM.Cities.Managers {

    /// <summary>
    /// Uses connection and query helpers from BaseManager (GetConnection, GetConnectionAsync,
    /// GetDataTable, GetDataTableAsync, GetSingleAsync). It declares no fields, so each call
    /// resolves its user, common and database collaborators through DependencyConfig afresh.
    /// </summary>
    public class CityManager : Unibase.Platform.Managers.BaseManager, ICityManager {

        /// <summary>
        /// To get cities from parent
        /// </summary>
        [SelectMethod(ApiName = "get cities ", AppName = "crm", Description = "get cities from parent tenant", UniqueName = "galmelio_crm_cities_getcityautocomplete", ModuleName = "cities", PackageName = "galmelio", MethodName = "citiesautotext", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> CityAutoTextAsync(SelectRequest sreq, string term, string authToken) {
            // Searches up to 20 cities whose name matches term, in the tenant that owns city data
            // for the caller's organization, and returns them as options carrying district
            // details. Every exception is rethrown by the catch, so query failures reach the
            // caller instead of becoming an error response.
            try {
                // Returned with no Result set when the caller has no connected tenant or no
                // organization row is assigned to the caller's tenant.
                SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>();
                // Read before any identity is swapped, because the organizations lookup further
                // down is keyed on the caller's own tenant id.
                long oldtenantId = sreq.Identity.TenantId;

                var _userManager = DependencyConfig.Resolve<IUserManager>();
                var _commonManager = DependencyConfig.Resolve<ICommonManager>();

                // First hop: the connected-tenant record supplies ParentTenantId; when Result is
                // null the method skips everything and returns the empty response.
                var connectedtenantInfo = await _commonManager.GetConnectedTenantAsync(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null) {
                    // An admin identity for the parent tenant is needed to open that tenant's
                    // connection; a null identity ends the call with error code "1" and the tenant
                    // id in the message.
                    Unibase.Security.Principal.AppIdentity identity = await _userManager.GenerateAdminAuthenticationAsync(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null) {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId);
                    }
                    ActionRequest arequest = new ActionRequest { Identity = identity };
                    SelectRequest parentsrequest = SelectRequest.FromRequest(arequest);
                    // Matches the organization whose assaignedtenantid equals the caller's tenant,
                    // e.g. caller tenant 42 matches the parent's row with assaignedtenantid 42.
                    Unibase.Data.Expressions.Exp assaignedtenantexp1 = Unibase.Data.Expressions.Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Unibase.Data.Sql.Select()
                        .AllColumns()
                        .From("galmeliocrm_organizations")
                        .Where(assaignedtenantexp1);
                    string assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext = DependencyConfig.Resolve<Unibase.Data.IDbContext>();
                    // Runs on the parent tenant's connection; if several rows match, only the
                    // first is used.
                    DataTable cityparentdata = await dbcontext.GetTableAsync(GetConnectionAsync(parentsrequest), assaignedtenantquery, Unibase.Data.Enums.InstructionType.Text, assaignedtenantselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                    if (cityparentdata != null && cityparentdata.Rows.Count > 0 && cityparentdata.Rows[0] != null) {
                        // Second hop: cityparentid names the tenant whose galmeliocrm_cities and
                        // galmeliocrm_districts tables are read, and that tenant gets its own
                        // admin identity below.
                        long cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        Unibase.Security.Principal.AppIdentity cityparenttenantidentity = await _userManager.GenerateAdminAuthenticationAsync(cityparentid);
                        // A failed second identity also returns error code "1", this time naming
                        // the cityparentid tenant.
                        if (cityparenttenantidentity == null) {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid);
                        }
                        ActionRequest cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        SelectRequest cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);

                        // Starts from the filter the fresh request carries and adds a LIKE on
                        // CityName only when term is non-empty and not the literal string
                        // "undefined".
                        Unibase.Data.Expressions.Exp filter = cityparenttenantsrequest.Filter();
                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Unibase.Data.Expressions.Exp.Like("CityName", term);

                        // RoleSetting ViewCities travels with the city-parent identity into
                        // GetDataTableAsync, so the read happens as that tenant's admin.
                        SelectRequest sRequest = new SelectRequest(null) {
                            Identity = cityparenttenantsrequest.Identity,
                            RoleSetting = RoleSettings.ViewCities.ToString()
                        };
                        // Top(20) caps the list; without a usable term the select gets no WHERE
                        // and returns the first 20 cities the database yields.
                        var sql = new Unibase.Data.Sql.Select()
                        .Top(20)
                        .From("galmeliocrm_cities")
                        .AllColumns();

                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);
                        System.Collections.Generic.List<Unibase.Data.Parameter> parameters = new System.Collections.Generic.List<Unibase.Data.Parameter>();
                        // Bound as %term% so the LIKE matches anywhere in the name, e.g. "pur"
                        // becomes "%pur%". With no term it becomes "%%" and is still added, though
                        // the select then has no WHERE that uses it.
                        term = "%" + term + "%";
                        parameters.Add(new Unibase.Data.Parameter("@CityName", term));
                        DataTable orgDt = await GetDataTableAsync(sRequest, sql, parameters);
                        long cityId = 0;
                        string cityName = "";
                        string citycode = "";
                        long districtid = 0;
                        string districtname = "";
                        string AddlData = "";

                        List<Option> options = new List<Option>();
                        // A null table leaves the list empty with TotalRecords 0; an empty table
                        // yields one "city not found" option with an empty value.
                        if (orgDt != null) {
                            if (orgDt.Rows.Count > 0) {
                                for (int i = 0; i < orgDt.Rows.Count; i++) {
                                    DataRow dr = orgDt.Rows[i];

                                    // Values go through ToString before Convert.ToInt64, so a
                                    // DBNull cityid or districtid turns into an empty string,
                                    // throws a FormatException here, and is rethrown by the catch.
                                    cityId = Convert.ToInt64(dr["cityid"].ToString());
                                    cityName = dr["cityname"].ToString();
                                    citycode = dr["citycode"].ToString();
                                    districtid = Convert.ToInt64(dr["districtid"].ToString());

                                    // Each city costs one extra query on the city-parent
                                    // connection, made with the blocking GetTable and
                                    // GetConnection calls even inside this async method.
                                    Unibase.Data.Expressions.Exp exp = (Unibase.Data.Expressions.Exp.Eq("districtid", districtid));
                                    var pdselect = new Unibase.Data.Sql.Select()
                                        .AllColumns()
                                        .From("galmeliocrm_districts")
                                        .Where(exp);
                                    string pdquery = pdselect.ToString();
                                    var primarydistrictdata = dbcontext.GetTable(GetConnection(cityparenttenantsrequest), pdquery, Unibase.Data.Enums.InstructionType.Text, pdselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                                    if (primarydistrictdata.Rows.Count > 0) {
                                        districtname = primarydistrictdata.Rows[0]["districtname"].ToString();
                                        // Packs code, district name and district id with pipes,
                                        // e.g. citycode "C7", district "North", id 12 gives
                                        // "C7|North|12".
                                        AddlData = citycode + "|" + districtname + "|" + districtid.ToString();
                                    }
                                    // The city name is passed as both the first and second
                                    // argument, followed by the id as text and the packed data.
                                    options.Add(new Option(cityName, cityName, cityId.ToString(), AddlData));
                                }
                            } else {
                                options.Add(new Option("city not found", ""));
                            }
                        }

                        // TotalRecords counts the options returned, including the single
                        // placeholder, not the number of matching rows in the database.
                        responseResult.Result = options;
                        responseResult.TotalRecords = options.Count;

                    }
                }
                return responseResult;
            } catch(Exception ex) {
                throw ex;
            }
        }

        [SelectMethod(ApiName = "get districts", AppName = "crm", Description = "get districts from parent tenant", UniqueName = "galmelio_crm_districts_getdistrictsautocomplete", ModuleName = "cities", PackageName = "galmelio", MethodName = "districtsautotext", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> DistrictAutoTextAsync(SelectRequest sreq, string term, string authToken) {
            // Follows the same tenant chain as CityAutoTextAsync but searches
            // galmeliocrm_districts by districtname. It returns options of district name and id,
            // with no extra query per row.
            try {
                SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>();
                long oldtenantId = sreq.Identity.TenantId;

                var _userManager = DependencyConfig.Resolve<IUserManager>();
                var _commonManager = DependencyConfig.Resolve<ICommonManager>();

                var connectedtenantInfo = await _commonManager.GetConnectedTenantAsync(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null) {
                    Unibase.Security.Principal.AppIdentity identity = await _userManager.GenerateAdminAuthenticationAsync(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null) {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId);
                    }
                    // Overwrites the identity on the caller's request object with the parent
                    // tenant's admin identity; oldtenantId was read first, so the organizations
                    // lookup still uses the caller's tenant.
                    sreq.Identity = identity;

                    ActionRequest arequest = new ActionRequest {
                        Identity = identity
                    };
                    SelectRequest parentsrequest = SelectRequest.FromRequest(arequest);
                    Unibase.Data.Expressions.Exp assaignedtenantexp1 = Unibase.Data.Expressions.Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Unibase.Data.Sql.Select()
                        .AllColumns()
                        .From("galmeliocrm_organizations")
                        .Where(assaignedtenantexp1);
                    string assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext = DependencyConfig.Resolve<Unibase.Data.IDbContext>();
                    DataTable cityparentdata = await dbcontext.GetTableAsync(GetConnectionAsync(parentsrequest), assaignedtenantquery, Unibase.Data.Enums.InstructionType.Text, assaignedtenantselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                    if (cityparentdata != null && cityparentdata.Rows.Count > 0 && cityparentdata.Rows[0] != null) {
                        // The cityparentid tenant is where districts are read, the same tenant the
                        // city search uses.
                        long cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        Unibase.Security.Principal.AppIdentity cityparenttenantidentity = await _userManager.GenerateAdminAuthenticationAsync(cityparentid);
                        if (cityparenttenantidentity == null) {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid);
                        }
                        ActionRequest cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        SelectRequest cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);

                        Unibase.Data.Expressions.Exp filter = cityparenttenantsrequest.Filter();
                        // LIKE on districtname is added only for a real term, by the same rule as
                        // the city search.
                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Unibase.Data.Expressions.Exp.Like("districtname", term);

                        SelectRequest sRequest = new SelectRequest(null) {
                            Identity = cityparenttenantsrequest.Identity,
                            RoleSetting = RoleSettings.ViewDistricts.ToString()
                        };
                        var sql = new Unibase.Data.Sql.Select()
                        .Top(20)
                        .From("galmeliocrm_districts")
                        .AllColumns();

                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);
                        System.Collections.Generic.List<Unibase.Data.Parameter> parameters = new System.Collections.Generic.List<Unibase.Data.Parameter>();
                        // Bound as %term%, e.g. "nor" becomes "%nor%"; with no term the parameter
                        // is still added but unused.
                        term = "%" + term + "%";
                        parameters.Add(new Unibase.Data.Parameter("@districtname", term));
                        DataTable orgDt = await GetDataTableAsync(sRequest, sql, parameters);

                        long districtId = 0;
                        string districtName = "";

                        // A null table gives an empty list; an empty table gives one "district not
                        // found" placeholder with an empty value.
                        List<Option> options = new List<Option>();
                        if (orgDt != null) {
                            if (orgDt.Rows.Count > 0) {
                                for (int i = 0; i < orgDt.Rows.Count; i++) {
                                    DataRow dr = orgDt.Rows[i];

                                    // A DBNull districtid fails Convert.ToInt64 and the exception
                                    // is rethrown.
                                    districtId = Convert.ToInt64(dr["districtid"].ToString());
                                    districtName = dr["districtname"].ToString();

                                    options.Add(new Option(districtName, districtId.ToString()));
                                }
                            } else {
                                options.Add(new Option("district not found", ""));
                            }
                        }

                        // TotalRecords equals the option count, so the placeholder case reports 1.
                        responseResult.Result = options;
                        responseResult.TotalRecords = options.Count;

                    }
                }
                return responseResult;
            } catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Get City by Id
        /// </summary>
        public async Task<SelectResponse<Galmelio.CRM.Cities.Infos.Cities>> GetCityByIdAsync(SelectRequest request, long CityId) {

            // Narrows the request's existing filter to CityID equal to CityId and writes it back
            // with request.Filter(exp), so the caller's request keeps this condition afterwards.
            Unibase.Data.Expressions.Exp exp = (request.Filter());
            exp &= Unibase.Data.Expressions.Exp.Eq(Galmelio.CRM.Cities.Infos.Cities.Property.CityID.ToString(), CityId);
            request.Filter(exp);
            // Runs with the identity already on request, not the admin tenant chain used by the
            // autocomplete methods.
            var info = await base.GetSingleAsync<Galmelio.CRM.Cities.Infos.Cities>(request);
            return info;
        }

        /// <summary>
        /// Synchronous city search using GetConnectedTenant, GenerateAdminAuthentication, GetTable
        /// and GetDataTable. Its options hold only the city name and id, without the per-row
        /// district lookup or packed data.
        /// </summary>
        public SelectResponse<List<Option>> CityAutoText_Old(SelectRequest sreq, string term, string authToken) {
            try {
                SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>();
                long oldtenantId = sreq.Identity.TenantId;

                var _userManager = DependencyConfig.Resolve<IUserManager>();
                var _commonManager = DependencyConfig.Resolve<ICommonManager>();

                var connectedtenantInfo = _commonManager.GetConnectedTenant(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null) {
                    // Blocking counterpart of the async identity call; a null identity still
                    // returns error code "1".
                    Unibase.Security.Principal.AppIdentity identity = _userManager.GenerateAdminAuthentication(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null) {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId);
                    }
                    ActionRequest arequest = new ActionRequest { Identity = identity };
                    SelectRequest parentsrequest = SelectRequest.FromRequest(arequest);
                    Unibase.Data.Expressions.Exp assaignedtenantexp1 = Unibase.Data.Expressions.Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Unibase.Data.Sql.Select()
                        .AllColumns()
                        .From("galmeliocrm_organizations")
                        .Where(assaignedtenantexp1);
                    string assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext = DependencyConfig.Resolve<Unibase.Data.IDbContext>();
                    // Same organizations lookup keyed on the caller's original tenant id, run on
                    // the parent tenant's connection.
                    DataTable cityparentdata = dbcontext.GetTable(GetConnection(parentsrequest), assaignedtenantquery, Unibase.Data.Enums.InstructionType.Text, assaignedtenantselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                    if (cityparentdata != null && cityparentdata.Rows.Count > 0 && cityparentdata.Rows[0] != null) {
                        long cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        Unibase.Security.Principal.AppIdentity cityparenttenantidentity = _userManager.GenerateAdminAuthentication(cityparentid);
                        if (cityparenttenantidentity == null) {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid);
                        }
                        ActionRequest cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        SelectRequest cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);
                        
                        Unibase.Data.Expressions.Exp filter = cityparenttenantsrequest.Filter();
                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Unibase.Data.Expressions.Exp.Like("CityName", term);

                        SelectRequest sRequest = new SelectRequest(null) {
                            Identity = cityparenttenantsrequest.Identity,
                            RoleSetting = RoleSettings.ViewCities.ToString()
                        };
                        var sql = new Unibase.Data.Sql.Select()
                        .Top(20)
                        .From("galmeliocrm_cities")
                        .AllColumns();
                        
                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);
                        System.Collections.Generic.List<Unibase.Data.Parameter> parameters = new System.Collections.Generic.List<Unibase.Data.Parameter>();
                        // Same %term% binding as the async search, added even when the select has
                        // no WHERE.
                        term = "%" + term + "%";
                        parameters.Add(new Unibase.Data.Parameter("@CityName", term));
                        DataTable orgDt = GetDataTable(sRequest, sql, parameters);
                        long cityId = 0;
                        string cityName = "";

                        List<Option> options = new List<Option>();
                        if (orgDt != null) {
                            if (orgDt.Rows.Count > 0) {
                                for (int i = 0; i < orgDt.Rows.Count; i++) {
                                    DataRow dr = orgDt.Rows[i];

                                    cityId = Convert.ToInt64(dr["cityid"].ToString());
                                    cityName = dr["cityname"].ToString();
                                    
                                    // Two-argument option: city name, then id as text.
                                    options.Add(new Option(cityName, cityId.ToString()));
                                }
                            } else {
                                options.Add(new Option("city not found", ""));
                            }
                        }

                        responseResult.Result = options;
                        responseResult.TotalRecords = options.Count;

                    }
                }
                return responseResult;
            } catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Blocks the calling thread until CityAutoTextAsync finishes, so callers get the async
        /// version's options with district data rather than those of CityAutoText_Old. GetResult
        /// rethrows the original exception, not an AggregateException.
        /// </summary>
        public SelectResponse<List<Option>> CityAutoText(SelectRequest sreq, string term, string authToken) {
            return CityAutoTextAsync(sreq, term, authToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Synchronous district search that follows DistrictAutoTextAsync step for step, including
        /// overwriting sreq.Identity with the parent tenant's admin identity.
        /// </summary>
        public SelectResponse<List<Option>> DistrictAutoText_Old(SelectRequest sreq, string term, string authToken) {
            try {
                SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>();
                long oldtenantId = sreq.Identity.TenantId;

                var _userManager = DependencyConfig.Resolve<IUserManager>();
                var _commonManager = DependencyConfig.Resolve<ICommonManager>();

                var connectedtenantInfo = _commonManager.GetConnectedTenant(sreq, sreq.Identity.TenantId);
                if (connectedtenantInfo.Result != null) {
                    Unibase.Security.Principal.AppIdentity identity = _userManager.GenerateAdminAuthentication(connectedtenantInfo.Result.ParentTenantId);
                    if (identity == null) {
                        return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + connectedtenantInfo.Result.ParentTenantId);
                    }
                    // Done after the error check, so a failed identity leaves sreq untouched.
                    sreq.Identity = identity;
                    
                    ActionRequest arequest = new ActionRequest {
                        Identity = identity
                    };
                    SelectRequest parentsrequest = SelectRequest.FromRequest(arequest);
                    Unibase.Data.Expressions.Exp assaignedtenantexp1 = Unibase.Data.Expressions.Exp.Eq("assaignedtenantid", oldtenantId);
                    var assaignedtenantselect = new Unibase.Data.Sql.Select()
                        .AllColumns()
                        .From("galmeliocrm_organizations")
                        .Where(assaignedtenantexp1);
                    string assaignedtenantquery = assaignedtenantselect.ToString();
                    var dbcontext = DependencyConfig.Resolve<Unibase.Data.IDbContext>();
                    DataTable cityparentdata = dbcontext.GetTable(GetConnection(parentsrequest), assaignedtenantquery, Unibase.Data.Enums.InstructionType.Text, assaignedtenantselect.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                    if (cityparentdata != null && cityparentdata.Rows.Count > 0 && cityparentdata.Rows[0] != null) {
                        long cityparentid = Convert.ToInt64(cityparentdata.Rows[0]["cityparentid"]);
                        Unibase.Security.Principal.AppIdentity cityparenttenantidentity = _userManager.GenerateAdminAuthentication(cityparentid);
                        if (cityparenttenantidentity == null) {
                            return SelectResponse<List<Option>>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + cityparentid);
                        }
                        ActionRequest cityparenttenantarequest = new ActionRequest { Identity = cityparenttenantidentity };
                        SelectRequest cityparenttenantsrequest = SelectRequest.FromRequest(cityparenttenantarequest);

                        Unibase.Data.Expressions.Exp filter = cityparenttenantsrequest.Filter();
                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            filter &= Unibase.Data.Expressions.Exp.Like("districtname", term);

                        SelectRequest sRequest = new SelectRequest(null) {
                            Identity = cityparenttenantsrequest.Identity,
                            RoleSetting = RoleSettings.ViewDistricts.ToString()
                        };
                        var sql = new Unibase.Data.Sql.Select()
                        .Top(20)
                        .From("galmeliocrm_districts")
                        .AllColumns();

                        if (!String.IsNullOrEmpty(term) && term != "undefined")
                            sql = sql.Where(filter);
                        System.Collections.Generic.List<Unibase.Data.Parameter> parameters = new System.Collections.Generic.List<Unibase.Data.Parameter>();
                        term = "%" + term + "%";
                        parameters.Add(new Unibase.Data.Parameter("@districtname", term));
                        DataTable orgDt = GetDataTable(sRequest, sql, parameters);

                        long districtId = 0;
                        string districtName = "";

                        List<Option> options = new List<Option>();
                        if (orgDt != null) {
                            if (orgDt.Rows.Count > 0) {
                                for (int i = 0; i < orgDt.Rows.Count; i++) {
                                    DataRow dr = orgDt.Rows[i];

                                    districtId = Convert.ToInt64(dr["districtid"].ToString());
                                    districtName = dr["districtname"].ToString();

                                    options.Add(new Option(districtName, districtId.ToString()));
                                }
                            } else {
                                options.Add(new Option("district not found", ""));
                            }
                            // Result and TotalRecords are set only inside the null check, so a
                            // null table leaves Result unset instead of an empty list.
                            responseResult.Result = options;
                            responseResult.TotalRecords = options.Count;
                        }
                    }
                }
                return responseResult;
            } catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Blocks on DistrictAutoTextAsync and returns its response; exceptions surface unwrapped
        /// through GetResult.
        /// </summary>
        public SelectResponse<List<Option>> DistrictAutoText(SelectRequest sreq, string term, string authToken) {
            return DistrictAutoTextAsync(sreq, term, authToken).GetAwaiter().GetResult();
        }
    }
}
