/*
 * Declares the asynchronous contract for payment work: reading and saving payments and their
 * items, voiding, reconciling, stage changes, series settings and printable output. Each read
 * takes a SelectRequest and each write an ActionRequest as its first argument, and every member
 * returns a Task. Most results come wrapped in a SelectResponse or ActionResponse. The two alias
 * directives bind JournalEntry to the Infos type and JournalAlloc to the Requests type. Alias
 * names take precedence over the imported namespaces, so these names in the signatures always mean
 * those types.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using JournalEntry = Galmelio.Transact.Accounting.Infos.JournalEntry;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using Unibase.Platform.Data;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Common.Infos;
using Galmelio.Transact.Payments.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Payments.Managers
{
    public interface IPaymentManager : IManager
    {
        Task<ActionResponse> _RefreshPaidAmountAsync(ActionRequest request, long JournalAllocId, long JournalId);

        Task<SelectResponse<Payment>> GetPaymentAsync(SelectRequest request, long Id);

        /// <summary>
        /// Returns journal entries of the Infos type rather than PaymentItem objects.
        /// </summary>
        Task<SelectResponse<List<JournalEntry>>> _GetPaymentsAsync(SelectRequest request, long paymentid);

        Task<SelectResponse<List<PaymentItem>>> GetPaymentItemsAsync(SelectRequest request, long PaymentId);

        /// <summary>
        /// Takes allocations of the Requests JournalAlloc type, but the response carries a single
        /// PaymentItem.
        /// </summary>
        Task<ActionResponse<PaymentItem>> _SavePaymentItemsAsync(ActionRequest request, long Paymentid, List<JournalAlloc> list);

        Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, long Branchid);

        Task<SelectResponse<Setting>> GetSettingByNameAndRefGuidAsync(SelectRequest request, string SettingName, string RefGuid);

        /// <summary>
        /// Returns a bare decimal rather than a response wrapper, as GetAdvanceAmountAsync does, so
        /// callers get no status alongside the value.
        /// </summary>
        Task<decimal> GetClearanceAmountAsync(SelectRequest request, long ContactId);

        Task<decimal> GetAdvanceAmountAsync(SelectRequest request, long ContactId);

        Task<ActionResponse<Payment>> VoidPaymentAsync(ActionRequest request, long PaymentId);

        /// <summary>
        /// The argument order here is type then mode, the reverse of GetJournalTypeAsync and of the
        /// second GetSeriesSettingAsync overload.
        /// </summary>
        Task<SelectResponse> GetDefaultPaymentSeriesAsync(SelectRequest sRequest, int paymentTypeId, int paymentModeId);

        /// <summary>
        /// Inputs use the Requests Payment type, while the response carries the Infos Payment type.
        /// </summary>
        Task<ActionResponse<Payment>> PaymentStageChangeByStatusAsync(ActionRequest request, List<Payments.Requests.Payment> paymentReq);

        Task<SelectResponse<List<PaymentSetting>>> GetAccountSettingsByPaymentTypeAsync(SelectRequest srequest, int paymentTypeId, long branchId);

        Task<SelectResponse<PaymentSetting>> GetAccountSettingByPaymentTypeAsync(SelectRequest srequest, int paymentTypeId, int settingTypeId);

        /// <summary>
        /// Overload choice follows the static type of the third argument. GetSeriesSettingAsync(r,
        /// 5, 3) binds the (int, int) mode/type overload, because int to int is the better
        /// conversion. Passing 3L instead binds this journal-type and branch overload.
        /// </summary>
        Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingAsync(SelectRequest srequest, int JournalTypeId, long BranchId);

        Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingAsync(SelectRequest srequest, int PaymentModeId, int PaymentTypeId);

        Task<SelectResponse<JournalType>> GetJournalTypeAsync(SelectRequest srequest, int PaymentModeId, int PaymentTypeId);

        Task<ActionResponse<Payment>> SavePaymentByInvoiceDataAsync(ActionRequest request, Payments.Requests.Payment paymentReq);

        Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetPaymentHtmlAsync(SelectRequest srequest, long paymentId, long templateId);

        Task<ActionResponse> UpdatePaymentStageAsync(ActionRequest request, long InvoiceId, bool Paymentstatus);

        Task<ActionResponse> ReconcileEntryAsync(ActionRequest arequest, long paymentId);

        Task<SelectResponse> GetPaymentsByRemoteId(SelectRequest srequest, string remoteId);

        Task<SelectResponse<List<Payment>>> GetPendingsAsync(SelectRequest request, long ContactId, long PaymentId, string query, int journaltypeid, long LobId, string Paymentdate, string ControlType);

        Task<SelectResponse<List<Payments.Requests.Payment>>> getPaymentDetailsbyPaymentId(SelectRequest srequest, long paymentId);
    }
}
