using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The accounting parameters a finance form reads before it saves.
    /// </summary>
    public static class FinanceParamLoader
    {
        /// <summary>
        /// The fiscal years of the request's tenant, earliest first.
        /// </summary>
        public static async Task<List<FiscalYear>> FetchFinancialYears(BaseRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.SortBy(new SortList { new Sort("fromdate") });
            var response = await new BaseManager().GetListAsync<FiscalYear>(srequest);
            return response.Result ?? new List<FiscalYear>();
        }
    }
}
