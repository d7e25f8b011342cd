/*
 * Declares the expense manager contract that the reject provider resolves through
 * DependencyConfig. Every member returns a Task. Members taking a SelectRequest return a
 * SelectResponse, and those taking an ActionRequest return an ActionResponse. Lookups are keyed by
 * expense, expense item, employee, user or category ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Expenses.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Security.Claims;

namespace Galmelio.Transact.Expenses.Managers.Interfaces
{
    public interface IExpenseManager :IManager
    {
        /// <summary>
        /// The input list uses the qualified Requests.ExpenseItem type, which differs from the
        /// ExpenseItem in the return type.
        /// </summary>
        Task<ActionResponse<ExpenseItem>> ExpenseItemAmountAsync(ActionRequest arequest, List<Requests.ExpenseItem> expenseItemObj);
        Task<ActionResponse<ExpenseItem>> DeleteExpenseDocumentAsync(ActionRequest request, long expenseitemid, long documentfileid, long documentid);
        Task<SelectResponse<List<ExpenseItem>>> ExpenseItemsByExpenseIdAsync(SelectRequest request,long expenseId);
        Task<SelectResponse<List<ExpensesInfo>>> GetExpensesAsync(SelectRequest request);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetExpenseListAsync(SelectRequest request);
        Task<SelectResponse<List<Dictionary<string, object>>>> GetVehiclesAsync(SelectRequest request);
        /// <summary>
        /// This and the other non-generic SelectResponse members declare no payload type, so a
        /// caller cannot tell the result's shape from the signature.
        /// </summary>
        Task<SelectResponse> ApproveExpenseItemListAsync(SelectRequest srequest, long expenseId);        
        /// <summary>
        /// The reject provider calls this after each item save, passing that item's expense id and
        /// a claim amount of zero.
        /// </summary>
        Task<SelectResponse> StageChangeByExpenseAmountAsync(SelectRequest srequest,long expenseId, decimal claimAmount);        
        Task<SelectResponse> CheckExpenseAmountAsync(SelectRequest srequest,long expenseCategoryId, decimal expAmount, long employeeId);
        Task<SelectResponse<List<ExpenseItem>>> CheckDocumentByDesignationAsync(SelectRequest srequest, long expenseId, long userId);
        Task<ActionResponse> FinancialManagerForApprovedAsync(ActionRequest request,long ExpenseId);
        Task<SelectResponse> ConfirmExpenseItemListAsync(SelectRequest srequest, long expenseId);
        Task<SelectResponse> AdvanceItemDetailsAsync(SelectRequest srequest, long expenseId);
        Task<SelectResponse> GetAdvanceCategoryAsync(SelectRequest srequest);
        Task<SelectResponse> getlobAsync(SelectRequest srequest, long employeeId);
        /// <summary>
        /// Besides the expense id, it needs the installed app id, a version guid passed as a
        /// string, and a stage id.
        /// </summary>
        Task<ActionResponse> RequestApprovalAsync(ActionRequest request, long ExpenseId, long InstalledAppId, string VersionGuid, long StageId);
        Task<ActionResponse> getEmployeeDetailsAsync(ActionRequest request,long EmployeeId);
        Task<SelectResponse> ReconciliationDetailsAsync(SelectRequest srequest, long expenseId);
        /// <summary>
        /// Unlike the other category lookups, the category id arrives here as a string, and the
        /// search term and auth token are passed explicitly; the result is a list of autocomplete
        /// options.
        /// </summary>
        Task<SelectResponse<List<Unibase.Core.Helpers.AutoComplete.Option>>> GetCategoryAutoCompleteAsync(SelectRequest srequest, string ExpenseCategoryId, long userId, string term, string authToken);
        Task<SelectResponse> getPaymentTypeAsync(SelectRequest srequest, long JournaltypeId, long userId);
        Task<SelectResponse> GetDocumentDetailsAsync(SelectRequest srequest, long ExpenseItemId);
        Task<SelectResponse<Tires>> getTiresAsync(SelectRequest srequest, long ExpenseCategoryId);
        /// <summary>
        /// It has no Async suffix but returns a Task like the rest, so callers still await it; it
        /// takes TireId, DesignationId and ExpenseCategoryId together.
        /// </summary>
        Task<SelectResponse<ExpDesignationLimit>> GetDesignationExpLimit(SelectRequest sRequest, long TireId, long DesignationId, long ExpenseCategoryId);
        Task<SelectResponse> ReconcilileButtonDetailsAsync(SelectRequest srequest, long ExpenseId);
        Task<SelectResponse> ReconciliationAddDetailsAsync(SelectRequest srequest, long expenseitemId, long expenseId);
    }
}
