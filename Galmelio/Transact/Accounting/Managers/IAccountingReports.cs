/*
 * Declares the accounting report calls. The balance sheet and the trial balance take the same date
 * range, company, breakup period and number of periods, and each returns a list of AccountReport
 * rows. Profit and loss takes only the range and the company.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// Accounting reports: balance sheet, trial balance, profit and loss, and the company autocomplete.
    /// </summary>
    public interface IAccountingReports : IManager
    {
        /// <summary>
        /// Breakupperiod and Noofperiod are passed through as plain integers; this interface places
        /// no range on them.
        /// </summary>
        Task<SelectResponse<List<AccountReport>>> GetBalanceSheetReport(SelectRequest sRequest, DateTime FromDate, DateTime ToDate, long CompanyId, int Breakupperiod, int Noofperiod);

        Task<SelectResponse<List<AccountReport>>> GetTrialBalanceReport(SelectRequest sRequest, DateTime FromDate, DateTime ToDate, long CompanyId, int Breakupperiod, int Noofperiod);

        Task<SelectResponse<List<AccountReport>>> GetProfitandLossReport(SelectRequest sRequest, DateTime FromDate, DateTime ToDate, long CompanyId);

        /// <summary>
        /// The company autocomplete takes the typed term and an authtoken alongside the request.
        /// </summary>
        Task<SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> GetCompanysAutoCompleteAsync(SelectRequest srequest, string term, string authtoken);
    }
}
