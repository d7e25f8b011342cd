/*
 * Declares the asynchronous operations a manager offers for companies, branches, bank branches and
 * user-branch links. Most reads take a SelectRequest and return a SelectResponse, and the update
 * and refresh calls take an ActionRequest and return an ActionResponse. Search overloads take a
 * term and an authtoken and return Option lists, which are used for auto-complete. Several lookups
 * have overloads that differ only in the filter they accept: selected ids, a user id, a company
 * id, a code or a name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Contacts.Infos;

namespace Galmelio.CRM.Companies.Managers
{
    public interface ICompanyManager : IManager
    {
        Task<ActionResponse> RefreshBranchTypesAsync(ActionRequest request);

        /// <summary>
        /// Returns a bare IEnumerable rather than a SelectResponse, so callers get no response
        /// wrapper around the companies. The company ids come in as one string, not as a list.
        /// </summary>
        Task<IEnumerable<Company>> GetAssignedCompaniesAsync(SelectRequest request, string CompanyIds);

        Task<SelectResponse<List<Company>>> GetCompaniesAsync(SelectRequest request);

        /// <summary>
        /// Has the same result type as the overload above, with an added string of selected company
        /// ids.
        /// </summary>
        Task<SelectResponse<List<Company>>> GetCompaniesAsync(SelectRequest request, string SelectedCompanyIds);
        Task<SelectResponse<List<Option>>> GetCompaniesAutoCompleteAsync(SelectRequest request, string term, string authtoken);

        Task<SelectResponse<Company>> GetCompanyAsync(SelectRequest request, long CompanyId);

        Task<SelectResponse<Company>> GetCompanyByShortCodeAsync(SelectRequest request, string CompanyShortCode);

        /// <summary>
        /// This is the widest of the three GetBranchesAsync overloads, filtering by both a string
        /// of selected branch ids and a user id.
        /// </summary>
        Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request, string SelectedBranchIds, long UserId);

        Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request);

        Task<SelectResponse<List<Branch>>> GetBranchesAsync(SelectRequest request, long UserId);

        Task<SelectResponse<Branch>> GetBranchbyCodeAsync(SelectRequest request, string BranchCode);

        /// <summary>
        /// Combines a string of company ids with a search term, but returns full Branch infos
        /// rather than the Option list of the auto-complete variant below.
        /// </summary>
        Task<SelectResponse<List<Branch>>> GetBranchesByCompanyIdsAsync(SelectRequest request, string CompanyIds, string term);
        Task<SelectResponse<List<Option>>> GetBranchesByCompaniesAutoCompleteAsync(SelectRequest request, string CompanyIds, string term, string authtoken);
        Task<SelectResponse<List<Option>>> GetBranchesAutoCompleteAsync(SelectRequest request, string term, string authtoken);
        Task<SelectResponse<List<Option>>> GetAllBranchesAutoCompleteAsync(SelectRequest request, string term, string authtoken);

        Task<SelectResponse<List<Branch>>> GetBranchesByCompanyAsync(SelectRequest request, long CompanyId);

        Task<SelectResponse<BankBranch>> GetBankBranchAsync(SelectRequest request, long BankBranchId);

        Task<SelectResponse<List<UserBranch>>> GetUserBranchesAsync(SelectRequest request, long ContactId);
        Task<SelectResponse<List<Option>>> GetUserBranchesAutoCompleteAsync(SelectRequest request, long userId, string term, string authtoken);

        Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, long Branchid);

        Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, string BranchName);

        Task<SelectResponse<Branch>> GetBranchByShortCodeAsync(SelectRequest request, string Code);
        /// <summary>
        /// Both updates take a type from the Requests namespace and return the matching info type
        /// in the ActionResponse.
        /// </summary>
        Task<ActionResponse<Company>> UpdateCompanyDetailsAsync(ActionRequest request, Requests.Company obj);
        Task<ActionResponse<Branch>> UpdateBranchesDetailsAsync(ActionRequest request, Requests.Branch obj);

        Task<SelectResponse<List<Company>>> GetCompaniesList(SelectRequest request);
        /// <summary>
        /// Returns the non-generic SelectResponse, so the shape of the GST number result is not
        /// fixed by this signature.
        /// </summary>
        Task<SelectResponse> GetGstnobyCompanyId(SelectRequest request, long Compnayid);
        /// <summary>
        /// Despite the CompanyId in the name, the lookup keys are a VersionGuid and a setting name.
        /// </summary>
        Task<SelectResponse> GetCurrencybyCompanyId(SelectRequest request, string VersionGuid, string SettingName);
    }
}
