/*
 * Declares an asynchronous loan manager contract whose three operations each take a request object
 * plus the loan id, returning either an action result or selected data.
 */
#pragma warning disable
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Platform;
using Unibase.Platform.Data;
using Galmelio.HRMS.Infos;
using Unibase.Core;
using static Galmelio.HRMS.Resources;

namespace Galmelio.HRMS.Managers
{
    public interface ILoanManager : IManager
    {
        Task<ActionResponse> UpdateLoanStageAsync(ActionRequest request, long LoanId);

        Task<SelectResponse<Loan>> GetLoanAsync(SelectRequest request, long LoanId);

        /// <summary>
        /// Rows come back as string-keyed dictionaries rather than a typed class like Loan, so
        /// callers read each field by key.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> GetRepaymentDetailAsync(SelectRequest request, long LoanId);
    }
}
#pragma warning restore
