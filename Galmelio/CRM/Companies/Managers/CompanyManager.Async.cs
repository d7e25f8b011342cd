using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Dependency = Unibase.Dependency.DependencyConfig;
using Unibase.Platform.Common.Managers;
using Unibase.Core.Helpers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Security.Principal;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Requests;

using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Managers;

using Galmelio.CRM.Contacts.Infos;
using Unibase.Core.Helpers.AutoComplete;

using Unibase.Core.Helpers.Files.Requests;
using Unibase.Core.Helpers.Files;

using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
namespace Galmelio.CRM.Companies.Managers
{
    /// <summary>
    /// Serves companies, branches, branch types and user-branch links. Most select methods take the
    /// filter already on the incoming request, AND their own conditions onto it, write it back with
    /// request.Filter and then call the base GetListAsync or GetSingleAsync, so a caller's filter
    /// normally narrows the result further. Action methods write through _repository with Update
    /// statements or SaveAsync dictionaries, and some of them run inside a transaction tied to the
    /// request.
    /// </summary>
    internal class CompanyManager : BaseManager, ICompanyManager
    {
        /// <summary>
        /// Seeds the three fixed branch types and inserts only the names not yet found in
        /// galmeliocrm_branchtypes. A repeat call therefore inserts nothing and still reports
        /// success.
        /// </summary>
        [ActionMethod(ApiName = "refresh branch types", AppName = "crm", Description = "refresh branch types", UniqueName = "galmelio_crm_companies_refreshbranchtypes", MethodName = "refreshbranchtypes", ModuleName = "companies", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshBranchTypesAsync(ActionRequest request)
        {
            // BeginTransactionAsync may join a transaction the caller already opened. The commit
            // runs only when StartedLocal shows this call opened it, which leaves an outer caller
            // in charge of its own commit.
            using(var requestTrans = await request.BeginTransactionAsync()){
                // The existence checks read through a SelectRequest built from the same action
                // request, so they carry the same identity.
                var srequest = SelectRequest.FromRequest(request);
                // The ids are fixed here and not generated, because _CreateBranchTypeAsync saves
                // with IsIdentity = false and writes branchtypeid itself. Id 3, the combined type,
                // is the one GetBranchesAutoCompleteAsync leaves out.
                var branchTypes = new[] {
                    new {BranchTypeId = 1, BranchTypeName = "Warehouse"},
                    new {BranchTypeId = 2, BranchTypeName = "Branch"},
                    new {BranchTypeId = 3, BranchTypeName = "Warehouse/Branch"}
                }.ToList();

                foreach (var branchType in branchTypes)
                {
                    // The lookup matches on the name only. A row that holds one of these ids under
                    // a different name is not found here, so that type is sent for insert again.
                    var branchTypeExists = await _BranchTypeExistsAsync(srequest, branchType.BranchTypeName);
                    if (!branchTypeExists)
                    {
                        await _CreateBranchTypeAsync(request, branchType);
                    }
                }
            // The commit follows the loop, so all inserted types are committed together. An
            // exception thrown inside the loop leaves the using block without reaching this line.
            if(requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }
            // The message carries no count and no payload, so the caller cannot tell how many
            // types were inserted. On a repeat run that number is zero.
            return ActionResponse.CreateSuccessResponse("Branch Types Refreshed Successfully",null);
        }

        /// <summary>
        /// Returns true when the query finds at least one galmeliocrm_branchtypes row whose
        /// branchtypename equals the given name.
        /// </summary>
        private async Task<bool> _BranchTypeExistsAsync(SelectRequest srequest, string branchTypeName)
        {
            var select = new Select()
            .Columns("branchtypeid")
            .From("galmeliocrm_branchtypes")
            .Where("branchtypename", branchTypeName);

            var param = new List<Parameter>();
            param.Add(new Parameter("@branchtypename", branchTypeName));

            // The query goes through the base GetDataTableAsync with the Select and the parameter
            // list. Only the row count of the resulting DataTable is used.
            var dt = await base.GetDataTableAsync(srequest, select, param);
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// branchType is dynamic because the anonymous element type from RefreshBranchTypesAsync
        /// cannot be named here. BranchTypeName and BranchTypeId are therefore bound at run time.
        /// </summary>
        private async Task _CreateBranchTypeAsync(ActionRequest request, dynamic branchType)
        {
            var isNewEntity = true;

            // With IsIdentity false and Id 0, the primary key value comes from the branchtypeid
            // entry in the parameters, not from the database.
            var options = new EntityOptions
            {
                Id = 0,
                IsIdentity = false,
                IsNewEntity = isNewEntity,
                TableName = "galmeliocrm_branchtypes",
                PkColumn = "branchtypeid",
                IsExcludeFromAudit = false,
            };

            var parameters = new Dictionary<string, dynamic>();

            // The double-underscore keys repeat the new-entity flag and the id inside the value
            // dictionary, matching the EntityOptions above. statusid is written as 1 for every
            // seeded type.
            parameters.Add("__IsNewEntity", isNewEntity);
            parameters.Add("__Id", 0);
            parameters.Add("statusid", 1);
            parameters.Add("branchtypename", branchType.BranchTypeName);
            parameters.Add("branchtypeid", branchType.BranchTypeId);

            await _repository.SaveAsync(request, options, parameters);
        }

        /// <summary>
        /// Turns a pipe-separated id string into id/name pairs. For example, "4|9|" yields two
        /// Company objects for 4 and 9, and the empty trailing segment is skipped. Null input
        /// returns an empty list.
        /// </summary>
        [SelectMethod(ApiName = "Get AssignedCompanies", AppName = "crm", Description = "Get AssignedCompanies",
       UniqueName = "unibase_navigation_apps_series_getassignedcompanies", MethodName = "GetAssignedCompanies", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "CompanyIds")]
        public async Task<IEnumerable<Company>> GetAssignedCompaniesAsync(SelectRequest request, string CompanyIds)
        {
            List<Company> CompanyModels = new List<Company>();

                if (CompanyIds != null)
                {
                    string[] Companies = CompanyIds.Split('|');
                    foreach (string company in Companies)
                    {
                        if (!string.IsNullOrEmpty(company))
                        {
                            // long.Parse throws on a non-numeric segment, which ends the whole
                            // call. Each id costs its own GetCompanyAsync query, and each query
                            // runs on the same request object.
                            long companyid = long.Parse(company);
                            var companyInfo = await GetCompanyAsync(request, companyid);
                            // Only CompanyId and CompanyName are copied into the returned objects.
                            // Every other Company property keeps its default value.
                            CompanyModels.Add(new Company()
                            {
                                CompanyId = companyid,
                                CompanyName = companyInfo.Result.CompanyName
                            });
                        }
                    }
                }
            IEnumerable<Company> data = CompanyModels;
            return data;
        }

        /// <summary>
        /// For a non-admin, the caller's filter is replaced by a subquery. It allows only the
        /// companyids of branches linked to this user in galmeliocrm_userbranches. An admin keeps
        /// the caller's filter unchanged.
        /// </summary>
        [SelectMethod(ApiName = "Get Companies", AppName = "crm", Description = "Get Companies", 
        UniqueName = "galmelio_crm_Company_GetCompanies", MethodName = "getcompanies", ModuleName = "companies", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Company>>> GetCompaniesAsync(SelectRequest request)
        {
            var filter = request.Filter();
            if(!request.Identity.IsAdmin){
                var query = new Select("galmeliocrm_userbranches").Columns("galmeliocrm_branches.companyid")
                    .InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliocrm_userbranches.branchid", "galmeliocrm_branches.branchid"));
                query.Where("galmeliocrm_userbranches.userid", request.Identity.UserId);
                // This is plain assignment, not &=. A non-admin's incoming filter is dropped, and
                // only the branch-ownership condition remains.
                filter = Exp.InQuery("companyid",query);
                
            }
            request.Filter(filter);
            var infoList = await GetListAsync<Company>(request);
            return infoList;
        }

        /// <summary>
        /// Overload that limits companies to a pipe-separated id list. The literal text "null"
        /// returns an empty list with TotalRecords 0 and runs no query. Null or empty input leaves
        /// the filter untouched and returns the unrestricted list.
        /// </summary>
        [SelectMethod(ApiName = "Get AssignedCompanies", AppName = "crm", Description = "Get AssignedCompanies",
        UniqueName = "galmelio_crm_company_assignedcompanies", MethodName = "assignedcompanies", ModuleName = "companies", PackageName = "galmelio",
        ParamName1 = "selectedcompanyids")]
        public async Task<SelectResponse<List<Company>>> GetCompaniesAsync(SelectRequest request,string SelectedCompanyIds)
        {
            var empty = new List<Company>();
            if (SelectedCompanyIds == "null")
            {
                var responseResult = new SelectResponse<List<Company>>
                {
                    Result = empty,
                    TotalRecords = 0
                };

                return responseResult;
            }
            if (!string.IsNullOrEmpty(SelectedCompanyIds) && SelectedCompanyIds != "null")
            {
                // For "3||7" the split gives "3", "", "7". The empty entry is skipped, and
                // Convert.ToInt64 throws FormatException on any non-numeric entry.
                var data = SelectedCompanyIds.Split('|');
                var filter = request.Filter();
                var companies = new List<long>();
                for (int i = 0; i < data.Length; i++)
                {
                    if (!string.IsNullOrEmpty(data[i]))
                    {
                        companies.Add(Convert.ToInt64(data[i]));
                    }
                }
                // The column name is the text of the Company.Property member. The IN condition is
                // ANDed onto the caller's filter, so earlier conditions still apply.
                filter &= Exp.In($"{Company.Property.CompanyId}", companies);
                request.Filter(filter);

            }
            var infoList = await GetListAsync<Company>(request);
            return infoList;
        }

        /// <summary>
        /// Returns company options whose name matches term through Exp.Like. An empty term and the
        /// literal "undefined" both mean no term. When nothing matches, a single placeholder option
        /// with value "0" is returned, so the list is never empty.
        /// </summary>
        [SelectMethod(ApiName = "get companies AutoComplete", AppName = "crm", Description = "get all companies AutoComplete",
       UniqueName = "galmelio_crm_companies_getcompaniesAutoComplete", MethodName = "getcompaniesAutoComplete", ModuleName = "companies", PackageName = "galmelio", 
       ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetCompaniesAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            var options = new List<Option>();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                var filter = request.Filter();
                filter &= Exp.Like(Company.Property.CompanyName.ToString(), term);
                request.Filter(filter);
            }
            // The paging arguments are fixed, which replaces any paging the caller set on the
            // request.
            request.SetPaging(0, 10);
            SelectResponse<List<Company>> result = await GetListAsync<Company>(request);
            if (result.Result.Count() > 0)
                options = result.Result.Select(obj => new Option($"{obj.CompanyId} ({obj.CompanyId})", $"{obj.CompanyName}", $"{obj.CompanyId}")).ToList();
            else
            {
                options.Add(new Option("", "No item found", "0"));
            }
            // Only Result is set on the option response. TotalRecords keeps its default.
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return autoCompleteoption;
        }

        /// <summary>
        /// ANDs a CompanyId equality onto the request's filter and stores the combined filter back
        /// on the request. The request object passed in keeps that condition after the call.
        /// </summary>
        public async Task<SelectResponse<Company>> GetCompanyAsync(SelectRequest request, long CompanyId)
        {
            try
            {
                Exp filter;
                filter = request.Filter();

                filter &= Exp.Eq(Company.Property.CompanyId.ToString(), CompanyId);
                request.Filter(filter);
                var result = await GetSingleAsync<Company>(request);
                return result;
            }
            catch (Exception ex)
            {
                // The catch only rethrows, so callers see the same exception. Because it uses
                // "throw ex", the stack trace restarts in this method.
                throw ex;
            }
        }

        /// <summary>
        /// Finds a company by ShortCode. When the request has no filter, the equality is used
        /// alone; otherwise it is ANDed with the existing filter.
        /// </summary>
        public async Task<SelectResponse<Company>> GetCompanyByShortCodeAsync(SelectRequest request, string CompanyShortCode)
        {
            var filter = Exp.Eq(Company.Property.ShortCode.ToString(), CompanyShortCode);

            // The explicit null check avoids combining with a missing filter. It reads
            // request.Filter() twice, before anything is written back.
            filter = request.Filter() == null ? filter : request.Filter() & filter;
            request.Filter(filter);

            var result = await GetSingleAsync<Company>(request);
            return result;
        }

        /// <summary>
        /// Lists branches whose ids appear in a pipe-separated string. For a non-admin, the list is
        /// also limited to the branch ids linked to the caller's own identity UserId in
        /// Galmeliocrm_UserBranches.
        /// </summary>
        [SelectMethod(ApiName = "Get GetBranches", AppName = "crm", Description = "Get Branches",
        UniqueName = "galmelio_crm_company_getbranchesbyids", MethodName = "getbranchesbyids", ModuleName = "companies", PackageName = "galmelio",
        ParamName1 = "selectedbranchids", ParamName2 = "userid")]
        public async Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request, string SelectedBranchIds, long UserId)
        {
             var filter = request.Filter();
             if(!request.Identity.IsAdmin){
                var query = new Select("Galmeliocrm_UserBranches").Columns("branchid");
                query.Where("userid",request.Identity.UserId);
                // The user restriction goes into the local filter first. The early return for
                // "null" below leaves the request's filter as it was.
                filter &= Exp.InQuery("BranchId",query);
                
            }
            // The literal "null" returns an empty result with TotalRecords 0 before any query
            // runs.
            if (SelectedBranchIds == "null")
            {
                var empty = new List<Branch>();
                var responseResult = new SelectResponse<List<Branch>>
                {
                    Result = empty,
                    TotalRecords = 0
                };

                return responseResult;
            }
            if (SelectedBranchIds != "null")
            {
                // An empty string splits into one empty entry, which is skipped. For "5|8" the
                // filter gains BranchId IN (5, 8).
                var data = SelectedBranchIds.Split('|');
                List<long> Branches = new List<long>();
                for (int i = 0; i < data.Length; i++)
                {
                    if (!string.IsNullOrEmpty(data[i]))
                    {
                        Branches.Add(Convert.ToInt64(data[i]));
                    }
                }
                filter &= Exp.In($"{Branch.Property.BranchId}", Branches);
            }

            request.Filter(filter);
            var infoList = await GetListAsync<Branch>(request);
            return infoList;
        }

        /// <summary>
        /// Endpoint variant with no arguments. It passes the caller's own identity UserId to the
        /// overload below.
        /// </summary>
        [SelectMethod(ApiName = "Get Branches", AppName = "crm", Description = "Get Branches",
        UniqueName = "galmelio_crm_Company_getbranches", MethodName = "getbranches", ModuleName = "companies", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request)
        {
            var result = await GetBranchesAsync(request, request.Identity.UserId);

            return result;
        }

         /// <summary>
         /// Writes the request's current filter back unchanged and lists branches with it. Any
         /// filtering comes from the caller.
         /// </summary>
         public async Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request, long UserId)
        {
             var filter = request.Filter();
             request.Filter(filter);
            var infoList = await GetListAsync<Branch>(request);
            return infoList;
        }
        /// <summary>
        /// Single branch by ShortCode using Exp.Eq. GetBranchByShortCodeAsync below does the same
        /// with Exp.EqString.
        /// </summary>
        public async Task<SelectResponse<Branch>> GetBranchbyCodeAsync(SelectRequest request,string BranchCode)
        {
             var filter = request.Filter();
             filter &=  Exp.Eq(Branch.Property.ShortCode.ToString(),BranchCode);

             request.Filter(filter);
            var result = await GetSingleAsync<Branch>(request);
            return result;
        }

        /// <summary>
        /// CompanyIds is comma-separated here, unlike the pipe-separated lists elsewhere, and "0"
        /// means no company restriction. "2,5" becomes CompanyId IN (2, 5), while "2,,5" makes
        /// long.Parse throw. The result is capped by the fixed paging below.
        /// </summary>
        public async Task<SelectResponse<List<Branch>>> GetBranchesByCompanyIdsAsync(SelectRequest request, string CompanyIds,string term)
        {
            var filter = request.Filter();
            if (CompanyIds != "0")
            {
                long[] Companies = CompanyIds.Split(',').Select(long.Parse).ToArray();
                filter &= Exp.In($"{Branch.Property.CompanyId}", Companies);

            }
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Like($"{Branch.Property.BranchName}", term);

            request.Filter(filter);
            request.SetPaging(0, 10);
            var result = await GetListAsync<Branch>(request);
            return result;
        }

        /// <summary>
        /// Option endpoint built on GetBranchesByCompanyIdsAsync. Each option's first text shows
        /// the branch id followed by its company id, as in "8 (2)".
        /// </summary>
        [SelectMethod(ApiName = "get branches by companies AutoComplete", AppName = "crm", Description = "get branches by companies AutoComplete",
       UniqueName = "galmelio_crm_companies_getbranchesbycompaniesAutoComplete", MethodName = "getbranchesbycompaniesAutoComplete", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "companyids", ParamName2 = "term", ParamName3 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetBranchesByCompaniesAutoCompleteAsync(SelectRequest request, string CompanyIds, string term, string authtoken)
        {
            var options = new List<Option>();
            var filter = request.Filter();
            var result = await GetBranchesByCompanyIdsAsync(request, CompanyIds, term);
            if (result.Result.Any())
                options = result.Result.Select(obj => new Option($"{obj.BranchId} ({obj.CompanyId})", $"{obj.BranchName}", $"{obj.BranchId}")).ToList();
            else
            {
                // The placeholder here puts "No item found" in the first argument.
                // GetCompaniesAutoCompleteAsync puts it in the second.
                options.Add(new Option("No item found", "", "0"));
            }
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return autoCompleteoption;
        }

        /// <summary>
        /// Branch options filtered by name term. For non-admins, they are limited to the caller's
        /// linked branches, and to the caller's tenant when the request has sec data enabled.
        /// Branch type 3 is always excluded, and at most one page of paging (0, 10) is returned.
        /// </summary>
        [SelectMethod(ApiName = "get branches AutoComplete", AppName = "crm", Description = "get all branches AutoComplete",
       UniqueName = "galmelio_crm_companies_getbranchesAutoComplete", MethodName = "getbranchesAutoComplete", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetBranchesAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            var options = new List<Option>();
            var filter = request.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Like(Branch.Property.BranchName.ToString(), term);
            if(!request.Identity.IsAdmin){
                // The inner join with galmeliocrm_branches means only link rows pointing at an
                // existing branch contribute ids.
                var onexpression = Exp.EqColumns("galmeliocrm_userbranches.branchId", "galmeliocrm_branches.branchId");
                var select_sql = new Select()
                .From("galmeliocrm_userbranches")
                .InnerJoin("galmeliocrm_branches",onexpression)
                .Where("UserId",request.Identity.UserId)
                .Columns("galmeliocrm_branches.BranchId");
                filter &= Exp.In(Branch.Property.BranchId.ToString(),select_sql);
            }
            // The tenant check depends on the request's flag. Admins are also limited by tenant
            // when the flag is set.
            if(request.IsSecDataEnabled)
                filter &= Exp.Eq(Branch.Property.TenantId.ToString(),request.Identity.TenantId);
            // The negated equality removes the combined type with id 3, seeded by
            // RefreshBranchTypesAsync, from this list.
            filter &= !Exp.Eq(Branch.Property.BranchTypeId.ToString(), 3);
            
            request.Filter(filter);
            request.SetPaging(0, 10);
            SelectResponse<List<Branch>> result = await GetListAsync<Branch>(request);
            if (result.Result.Any())
                options = result.Result.Select(obj => new Option($"{obj.BranchId} ({obj.BranchId})", $"{obj.BranchName}", $"{obj.BranchId}")).ToList();
            else
            {
                options.Add(new Option("", "No item found", "0"));
            }
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return autoCompleteoption;
        }

        /// <summary>
        /// Options for all branches matching term on name or short code. This endpoint has no user
        /// restriction and no paging. Each option's value is the ShortCode, not the branch id.
        /// </summary>
        [SelectMethod(ApiName = "get branches AutoComplete", AppName = "crm", Description = "get all branches AutoComplete",
       UniqueName = "galmelio_crm_companies_getallbranchesautoComplete", MethodName = "getallbranchesautoComplete", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetAllBranchesAutoCompleteAsync(SelectRequest request, string term, string authtoken)
        {
            var options = new List<Option>();
            var filter = request.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                // The right side is built first, so the result is caller filter AND (name LIKE
                // term OR short code LIKE term).
                filter &= Exp.Like(Branch.Property.BranchName.ToString(), term) | Exp.Like(Branch.Property.ShortCode.ToString(), term);
            }
            request.Filter(filter);

            SelectResponse<List<Branch>> result = await GetListAsync<Branch>(request);
            if (result.Result.Any())
            {
                // An admin gets a leading "All" option with value "isadmin". It is added only when
                // at least one branch matched, so an empty result never shows it.
                if(request.Identity.IsAdmin)
                    options.Add(new Option("All", "All", "isadmin"));
                var branches = result.Result.Select(obj => new Option($"{obj.BranchName}", $"{obj.BranchName} ({obj.ShortCode})", $"{obj.ShortCode}", $"{obj.ShortCode}")).ToList();
                options.AddRange(branches);
            }
            else
            {
                options.Add(new Option("No item found", "No item found", "0"));
            }
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return autoCompleteoption;
        }

        /// <summary>
        /// Clears the request's filter first. Caller conditions are discarded, and only the
        /// CompanyId equality applies.
        /// </summary>
        [SelectMethod(ApiName = "get branches by Company", AppName = "crm", Description = "get all branches by companyid",
      UniqueName = "galmelio_crm_companies_getallbranchesbycompanyid", MethodName = "getallbranchesbycompanyid", ModuleName = "companies", PackageName = "galmelio",
      ParamName1 = "companyid")]
        public async Task<SelectResponse<List<Branch>>> GetBranchesByCompanyAsync(SelectRequest request, long CompanyId)
        {
            request.Filter(null);
            var filter = request.Filter();
            filter &= Exp.Eq($"{Branch.Property.CompanyId}", CompanyId);
            request.Filter(filter);
            var infoList = await GetListAsync<Branch>(request);
            return infoList;
        }

        /// <summary>
        /// Single bank branch by BankBranchId, ANDed with whatever filter the request already
        /// holds.
        /// </summary>
        [SelectMethod(ApiName = "get bank branches by bankid", AppName = "crm", Description = "get branches details by BankId",
       UniqueName = "galmelio_crm_companies_getbankbranchesdetailsbybankid", MethodName = "getbankbranches", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "bankbranchid")]
        public async Task<SelectResponse<BankBranch>> GetBankBranchAsync(SelectRequest request, long BankBranchId)
        {
            var filter = request.Filter();
            request.Filter(filter & Exp.Eq($"{BankBranch.Property.BankBranchId}", BankBranchId));

            var result = await GetSingleAsync<BankBranch>(request);
            return result;
        }

        /// <summary>
        /// Lists UserBranch rows whose ContactId matches the given id, together with the caller's
        /// filter.
        /// </summary>
        [SelectMethod(ApiName = "get user branches by contactid", AppName = "crm", Description = "get Userbranches",
       UniqueName = "galmelio_crm_companies_getuserbranches", MethodName = "getuserbranches", ModuleName = "companies", PackageName = "galmelio", ParamName1 = "contactid")]
        public async Task<SelectResponse<List<UserBranch>>> GetUserBranchesAsync(SelectRequest request, long ContactId)
        {
            var filter = request.Filter();
            request.Filter(filter & Exp.Eq($"{UserBranch.Property.ContactId}", ContactId));
            var result = await GetListAsync<UserBranch>(request);
            return result;
        }

        /// <summary>
        /// The userId argument is compared against UserBranch.ContactId, so user ids and contact
        /// ids are treated as the same number here. Matching works as in
        /// GetAllBranchesAutoCompleteAsync, but this list has no "All" entry and no paging.
        /// </summary>
        [SelectMethod(ApiName = "get user branches AutoComplete", AppName = "crm", Description = "get all branches AutoComplete",
        UniqueName = "galmelio_crm_companies_getuserbranchesautoComplete", MethodName = "getuserbranchesautoComplete", ModuleName = "companies", PackageName = "galmelio",
        ParamName1 = "userid", ParamName2 = "term", ParamName3 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetUserBranchesAutoCompleteAsync(SelectRequest request, long userId, string term, string authtoken)
        {
            var options = new List<Option>();
            var filter = request.Filter();
            filter &= Exp.Eq($"{UserBranch.Property.ContactId}", userId);
            if (!string.IsNullOrEmpty(term) && term != "undefined")
            {
                filter &= Exp.Like($"{UserBranch.Property.BranchName}", term) | Exp.Like($"{UserBranch.Property.ShortCode}", term);
            }
            request.Filter(filter);
            SelectResponse<List<UserBranch>> result = await GetListAsync<UserBranch>(request);
            if (result.Result.Count() > 0)
            {
                var branches = result.Result.Select(obj => new Option($"{obj.BranchName}", $"{obj.BranchName} ({obj.ShortCode})", $"{obj.ShortCode}", $"{obj.ShortCode}")).ToList();
                options.AddRange(branches);
            }
            else
            {
                options.Add(new Option("No item found", "", "0"));
            }
            SelectResponse<List<Option>> autoCompleteoption = new SelectResponse<List<Option>>
            {
                Result = options
            };
            return autoCompleteoption;
        }

        /// <summary>
        /// Single branch by id, ANDed with the caller's filter.
        /// </summary>
        [SelectMethod(ApiName = "get branch by branchid", AppName = "crm", Description = "get branch",
       UniqueName = "galmelio_crm_companies_getbranch", MethodName = "getbranchbybranchid", ModuleName = "companies", PackageName = "galmelio",
       ParamName1 = "branchid")]
        public async Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, long Branchid)
        {
            var filter = request.Filter();
            request.Filter(filter & Exp.Eq($"{Branch.Property.BranchId}", Branchid));

            var result = await GetSingleAsync<Branch>(request);
            return result;
        }

        /// <summary>
        /// Single branch by exact name. AssignBranchAsync uses this overload to turn a name into a
        /// branch id.
        /// </summary>
        public async Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, string BranchName)
        {
            var filter = request.Filter();
            request.Filter(filter & Exp.Eq($"{Branch.Property.BranchName}", BranchName));

            var result = await GetSingleAsync<Branch>(request);
            return result;
        }

        /// <summary>
        /// Matches ShortCode through Exp.EqString, unlike GetBranchbyCodeAsync, which uses Exp.Eq.
        /// </summary>
        public async Task<SelectResponse<Branch>> GetBranchByShortCodeAsync(SelectRequest request, string Code)
        {
            var filter = request.Filter();
            request.Filter(filter & Exp.EqString($"{Branch.Property.ShortCode}", Code));

            var result = await GetSingleAsync<Branch>(request);
            return result;
        }

        /// <summary>
        /// Sets the caller's default branch on their contact row and default partition on their
        /// users row, then rebuilds the session identity. The returned identity then carries the
        /// new defaults.
        /// </summary>
        [ActionMethod(ApiName = "change branch", ParamName1 = "branchid", ParamName2 = "partitionid", AppName = "crm", Description ="change branch",
        UniqueName = "galmelio_crm_companies_changebranch", MethodName = "changebranch", ModuleName = "companies", PackageName = "galmelio")]
        public async Task<ActionResponse<AppIdentity>> ChangeBranchAsync(ActionRequest request, long NewBranchId, long PartitionId)
        {
            var srequest = SelectRequest.FromRequest(request);
            // The session is checked first, so an unknown session fails with code "1" before any
            // row is changed.
            AppIdentity identity = IdentityRegistry.GetIdentityBySessionId(request.Identity.SessionId);

            if (identity == null)
            {
                return new ActionResponse<AppIdentity>()
                {
                    Code = "1",
                    Message = "Invalid Credentials",
                    Status = ResponseStatus.Failed
                };
            }

            // The contact row is matched with the caller's UserId, which treats the contact id and
            // the user id as the same number.
            var ContactQuery = new Update("galmeliocrm_contacts").Value("defaultbranchid", NewBranchId).Where(Exp.Eq("contactid", request.Identity.UserId));

            await _repository.ExecuteAsync(request, ContactQuery);


            var UserQuery = new Update("unibasecmn_users").Value("defaultpartitionid", PartitionId).Where(Exp.Eq("userid", request.Identity.UserId));
            await _repository.ExecuteAsync(request, UserQuery);

            IUserManager _userManager = Dependency.Resolve<IUserManager>();

            // The identity is regenerated only after both updates. If this returns null, both
            // updates stay written and the call still reports "Invalid Session".
            identity = await _userManager.ReGenerateIdentityAsync(request.Identity.SessionId);

            if (identity == null)
            {
                return new ActionResponse<AppIdentity>()
                {
                    Code = "1",
                    Message = "Invalid Session",
                    Status = ResponseStatus.Failed
                };
            }
            return ActionResponse<AppIdentity>.CreateSuccessResponse("Branch Changed", identity);
        }

        /// <summary>
        /// Same lookup as GetBranchAsync(request, long), with the column name taken from
        /// Branch.Property.BranchId.ToString().
        /// </summary>
        public async Task<SelectResponse<Branch>> GetBranchByIdAsync(SelectRequest request, long BranchId)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(Branch.Property.BranchId.ToString(), BranchId);
            request.Filter(filter);
            return await GetSingleAsync<Branch>(request);
        }

        /// <summary>
        /// Flips SecDataEnabled on the identity held in IdentityRegistry for this session and
        /// returns that identity. No row is written.
        /// </summary>
        public async Task<ActionResponse<AppIdentity>> ChangeSecDataAsync(ActionRequest request)
        {
            AppIdentity identity = IdentityRegistry.GetIdentityBySessionId(request.Identity.SessionId);

            if (identity == null)
            {
                return new ActionResponse<AppIdentity>()
                {
                    Code = "1",
                    Message = "Invalid Credentials",
                    Status = ResponseStatus.Failed
                };
            }
            // Task.Delay(0) gives the async method an await without doing any work.
            await Task.Delay(0);
            identity.SecDataEnabled = !identity.SecDataEnabled;
            return ActionResponse<AppIdentity>.CreateSuccessResponse("Sec Data changed", identity);
        }

        /// <summary>
        /// Updates a company's name, short code, optional image and GSTIN. If the id is not found,
        /// it falls back to the first company in the list. The name is also written to the
        /// unibasecmn_users and galmeliocrm_contacts rows whose ids equal the company id.
        /// </summary>
        [ActionMethod(ApiName = "update Company Details", AppName = "crm", Description = "update Company Details",
        UniqueName = "unibase_platform_crm_updatecompanydetails", MethodName = "updatecompanydetails", ModuleName = "Companies", PackageName = "galmelio")]
        public async Task<ActionResponse<Company>> UpdateCompanyDetailsAsync(ActionRequest request, Requests.Company obj)
        {
            var srequest = SelectRequest.FromRequest(request);

            // The manager comes from the container instead of this instance, so the lookups run
            // through the registered ICompanyManager.
            ICompanyManager CompanyManager = Dependency.Resolve<ICompanyManager>();

            var response = await CompanyManager.GetCompanyAsync(srequest, obj.CompanyId);

            Company CompanyInfo = response.Result;
            if (CompanyInfo == null)
            {
                // Fallback path: the first company from the unfiltered list becomes the target.
                var list = await CompanyManager.GetCompaniesList(srequest);
                if (list.Result.Any())
                {
                    CompanyInfo = list.Result.FirstOrDefault();
                }
            }

            // With no company at all, the call returns success with a null payload and writes
            // nothing.
            if (CompanyInfo == null)
            {
                return ActionResponse<Company>.CreateSuccessResponse("Company Updated Successfully",CompanyInfo);
            }
            // Overwriting obj.CompanyId matters for the GSTIN insert below, which reads
            // obj.CompanyId. After a fallback it therefore uses the first company's id.
            obj.CompanyId = CompanyInfo.CompanyId;
            string resultpath = "";
            IFileHelper filehelper = Dependency.Resolve<IFileHelper>();
            // The file is saved under the caller's tenant only when both data and name are
            // present. The save happens before the transaction, so a later rollback does not
            // remove it.
            if (!string.IsNullOrEmpty(obj.FileData) && !string.IsNullOrEmpty(obj.FileName))
            {
                var requesr = new Unibase.Core.Helpers.Files.Requests.File(obj.FileData, obj.FileName);
                    requesr.FileType = obj.FileType;
                resultpath = await filehelper.SaveFileAsync(requesr, request.Identity.TenantId);
            }
            // As in RefreshBranchTypesAsync, commit and rollback happen only when this call opened
            // the transaction. On failure the exception is turned into a "500" error response
            // instead of being thrown.
            using(var requestTrans = await request.BeginTransactionAsync()){
                try{
                    var updateValue = new Dictionary<string, dynamic>();
                    if (!string.IsNullOrEmpty(resultpath))
                    {
                        CompanyInfo.ImageUrl = resultpath;
                        // imageurl is written only when a new file was saved. Otherwise the stored
                        // image stays as it was.
                        updateValue.Add("imageurl", resultpath);
                    }
                    updateValue.Add("companyname", obj.CompanyName);
                    updateValue.Add("shortcode", obj.ShortCode);

                    var sql = new Update("galmeliocrm_companies").Values(updateValue).Where(Exp.Eq("companyid", CompanyInfo.CompanyId));

                    await _repository.ExecuteAsync(request, sql);

                    sql = new Update("unibasecmn_users").Value("username", obj.CompanyName).Where(Exp.Eq("userid", CompanyInfo.CompanyId));

                    await _repository.ExecuteAsync(request, sql);

                    sql = new Update("galmeliocrm_contacts").Value("contactname", obj.CompanyName).Where(Exp.Eq("contactid", CompanyInfo.CompanyId));

                    await _repository.ExecuteAsync(request, sql);

                    Select GstDetails = new Select()
                        .AllColumns()
                        .From("galmeliocrm_gstindetails")
                        .Where("contactid", CompanyInfo.CompanyId);
                    var GstParameters = new List<Parameter>();
                    GstParameters.Add(new Parameter("contactid", CompanyInfo.CompanyId));

                    var GstInfo = await GetDataTableAsync(srequest, GstDetails, GstParameters);

                    // If any GSTIN rows exist for this contact, every one of them gets the new
                    // gstinno, including an empty value. With no rows, a row is inserted only when
                    // a GSTIN was supplied.
                    if (GstInfo.Rows.Count >= 1)
                    {
                        sql = new Update("galmeliocrm_gstindetails").Value("gstinno", obj.GstInNo).Where(Exp.Eq("contactid", CompanyInfo.CompanyId));
                        await _repository.ExecuteAsync(request, sql);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(obj.GstInNo))
                        {
                            var options = new EntityOptions();
                            var dict = new Dictionary<string, dynamic>();

                            options.Id = 0;
                            options.IsNewEntity = true;

                            dict.Add("__IsNewEntity", true);
                            dict.Add("__Id", 0);
                            // IsIdentity true lets the database assign gstindetailid. The new row
                            // is stored with isdefault false.
                            options.IsIdentity = true;
                            options.PkColumn = "gstindetailid";
                            options.TableName = "galmeliocrm_gstindetails";

                            dict.Add("statusid", 1);
                            dict.Add("gstinno", obj.GstInNo);
                            dict.Add("isdefault", false);
                            dict.Add("contactid", Convert.ToInt64(obj.CompanyId));
                            await _repository.SaveAsync(request,options,dict);
                        }

                    }
                }
                catch(Exception ex){
                    if(requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Company>.CreateErrorResponse("500",ex.Message);
                }
            // Reached only when the try block finished without an exception, because the catch
            // returns first.
            if(requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }
            return ActionResponse<Company>.CreateSuccessResponse("Company Updated Successfully",CompanyInfo);
        }

        /// <summary>
        /// Saves the city through ICityManager, then updates the branch's short code and its
        /// address. A failed city save returns "500" with that message before any branch row
        /// changes.
        /// </summary>
        [ActionMethod(ApiName = "update Branch Details", AppName = "crm", Description = "update Branch Details",
        UniqueName = "unibase_platform_crm_updateBranchdetails", MethodName = "updateBranchdetails", ModuleName = "Branches", PackageName = "galmelio")]
        public async Task<ActionResponse<Branch>> UpdateBranchesDetailsAsync(ActionRequest request, Requests.Branch obj)
        {
            ICityManager citymanager = Dependency.Resolve<ICityManager>();

            var cityReq = new Galmelio.CRM.Places.Requests.City
            {
                CityId = obj.CityId,
                CityCode = obj.CityCode,
                CityName = obj.CityName,
                CountryCode = obj.CountryCode,
                CountryName = obj.CountryName,
                DistrictCode = obj.DistrictCode,
                DistrictName = obj.DistrictName,
                StateCode = obj.StateCode,
                StateName = obj.StateName,
                Nationality = obj.Nationality,
                Description = obj.Description
            };

            var cityResponse = await citymanager.SaveGlobalCity(request, cityReq);
            if (cityResponse.Status == ResponseStatus.Failed)
            {
                return ActionResponse<Branch>.CreateErrorResponse("500", cityResponse.Message);
            }
            // The saved city's id replaces obj.CityId, so the address update uses the id
            // ICityManager returned.
            obj.CityId = Convert.ToInt64(cityResponse.Result);
            var srequest = SelectRequest.FromRequest(request);
            IAddressManager AddressManager = Dependency.Resolve<IAddressManager>();
            // BranchId 0 means the first branch of GetBranchesAsync(srequest). With no branches,
            // the call returns an error and nothing else is written.
            if (obj.BranchId == 0)
            {
                var branches = await GetBranchesAsync(srequest);
                if (branches.Result.Count > 0)
                {
                    obj.BranchId = branches.Result[0].BranchId;
                }
                else
                    return ActionResponse<Branch>.CreateErrorResponse("500", "Branches Info doesn't exists");
            }

            // The short code is written before the CityId check below. A zero city therefore still
            // leaves the new short code stored while the call returns "404".
            var updateQry = new Update("galmeliocrm_branches").Value("shortcode", obj.ShortCode).Where(Exp.Eq("branchid", obj.BranchId));
            await _repository.ExecuteAsync(request, updateQry);

            var AddressInfo = await AddressManager.GetAddressAsync(srequest, obj.BranchId);
            if (obj.CityId == 0)
            {
                return ActionResponse<Branch>.CreateErrorResponse("404", "please select city");
            }

            // The address row is found by branch id and updated where contactaddressid equals
            // BranchId, so address id and branch id are the same number here. AliasName fills both
            // aliasname and addressname.
            if (AddressInfo.Result.ContactAddressId != 0)
            {
                var updateValue = new Dictionary<string, dynamic>();
                updateValue.Add("aliasname", obj.AliasName);
                updateValue.Add("addressname", obj.AliasName);
                updateValue.Add("addressline1", obj.Addressline1);
                updateValue.Add("zipcode", obj.PinCode);
                updateValue.Add("cityid", obj.CityId);
                var updateSql = new Update("galmeliocrm_contactaddress").Values(updateValue).Where(Exp.Eq("contactaddressid", obj.BranchId));

                await _repository.ExecuteAsync(request, updateSql);
            }
            // Success is also returned when the address lookup found no row and only the short
            // code changed.
            return ActionResponse<Branch>.CreateSuccessResponse("branch Updated Successfully", null);
        }

        /// <summary>
        /// Links a user to a branch by branch name. It inserts a galmeliocrm_userbranches row whose
        /// userbranchid the database assigns. No check for an existing link is made, so two calls
        /// add two rows.
        /// </summary>
        public async Task<ActionResponse> AssignBranchAsync(ActionRequest request, string BranchName, long UserId)
        {
            var data = new Dictionary<string, dynamic>();

            // This SelectRequest carries only the identity, so no filter or paging from elsewhere
            // affects the name lookup.
            var srequest = new SelectRequest()
            {
                Identity = request.Identity,
            };

            var options = new EntityOptions
            {
                Id = 0,
                IsIdentity = true,
                IsNewEntity = true,
                TableName = "galmeliocrm_userbranches",
                PkColumn = "userbranchid",
                IsExcludeFromAudit = false,
            };

            dynamic response = await GetBranchAsync(srequest, BranchName);

            data.Add("branchid", response.Result.BranchId);
            data.Add("userid", UserId);

            dynamic save_result = await _repository.SaveAsync(request, options, data);
            // The dynamic save result is cast back to ActionResponse before it is returned.
            return (ActionResponse)save_result;
        }

        /// <summary>
        /// Lists companies with whatever filter and paging the request already carries. The catch
        /// only rethrows.
        /// </summary>
        public async Task<SelectResponse<List<Company>>> GetCompaniesList(SelectRequest request)
        {
            try
            {
                var result = await GetListAsync<Company>(request);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Returns the gstinno of the first galmeliocrm_gstindetails row for the contact, or an
        /// empty string when there is none. The query sets no order, so which of several rows comes
        /// first is not fixed.
        /// </summary>
        public async Task<SelectResponse> GetGstnobyCompanyId(SelectRequest request, long Compnayid)
        {
            Select GstDetails = new Select()
                    .AllColumns()
                    .From("galmeliocrm_gstindetails")
                    .Where("contactid", Compnayid);
            var GstParameters = new List<Parameter>();
            GstParameters.Add(new Parameter("contactid", Compnayid));

            var GstInfo = await GetDataTableAsync(request, GstDetails, GstParameters);
            string GstNo = "";
            if (GstInfo.Rows.Count >= 1)
            {
                GstNo = GstInfo.Rows[0]["gstinno"].ToString();
            }

            var result = new SelectResponse();
            result.Result = GstNo;
            return result;
        }

        /// <summary>
        /// Reads settingvalue from unibase_settings for the given refguid and setting name. No
        /// matching row gives "", and a row with an empty value gives "No". Nothing in the query is
        /// specific to currency.
        /// </summary>
        public async Task<SelectResponse> GetCurrencybyCompanyId(SelectRequest request, string VersionGuid, string SettingName)
        {
            var sql = new Select()
                            .Columns("settingvalue")
                         .From("unibase_settings")
                         .Where("refguid", VersionGuid);
            // A second Where call adds the setting-name condition to the refguid condition.
            sql.Where("settingname", SettingName);
            var CurrencyPara = new List<Parameter>();
            CurrencyPara.Add(new Parameter("refguid", VersionGuid));
            CurrencyPara.Add(new Parameter("settingname", SettingName));
            var settinginfo = await GetDataTableAsync(request, sql, CurrencyPara);
            var settingValue = "";


            if (settinginfo.Rows.Count >= 1)
            {
                settingValue = settinginfo.Rows[0]["settingvalue"].ToString();
                if (string.IsNullOrEmpty(settingValue))
                {
                    settingValue = "No";
                }
            }
            var result = new SelectResponse();
            result.Result = settingValue;
            return result;
        }
    }
}
