/*
 * Declares the asynchronous contract for journals, their entries and allocations, and journal
 * types. Every member taking a SelectRequest returns a SelectResponse, either non-generic or
 * wrapping one item or a List. Every member taking an ActionRequest returns an ActionResponse.
 * Save inputs are Requests types, kept apart from the Journal, JournalEntry and JournalAlloc types
 * returned. Many members are overloads told apart only by parameter count or type, so the
 * arguments a caller passes choose the method.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks; 
using Galmelio.Transact.Accounting.Infos;
using Unibase.Data.Expressions; 
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;

namespace Galmelio.Transact.Accounting.Managers
{
    public interface IVoucherManager : IManager
    { 
        Task<SelectResponse<Journal>> GetJournalDataAsync(SelectRequest sRequest, long JournalId);

        /// <summary>
        /// Overloaded on the key's type: a long binds here and a string binds to the next overload;
        /// an int such as 42 converts implicitly to long and also lands here.
        /// </summary>
        Task<SelectResponse<Journal>> GetJournalAsync(SelectRequest request, long JournalId);

        Task<SelectResponse<Journal>> GetJournalAsync(SelectRequest request, string JournalNo);

        /// <summary>
        /// RefNo, RefId and RemoteId are all strings, so they get distinct names; as overloads of
        /// GetJournalAsync they would clash with the JournalNo form.
        /// </summary>
        Task<SelectResponse<Journal>> GetJournalByRefNoAsync(SelectRequest request, string RefNo);

        Task<SelectResponse<Journal>> GetJournalByRefIdAsync(SelectRequest request, string RefId);

        Task<SelectResponse<Journal>> GetJournalByRemoteIdAsync(SelectRequest request, string RemoteId);

        Task<SelectResponse<List<Journal>>> GetJournalsAsync(SelectRequest request);

        /// <summary>
        /// FromDate, ToDate and LedgerId are all non-nullable, so a caller must supply both bounds
        /// and a ledger; which ends are inclusive is not fixed by this signature.
        /// </summary>
        Task<SelectResponse<List<Journal>>> GetJournalsAsync(SelectRequest request,
           System.DateTime FromDate,
           System.DateTime ToDate,
           long LedgerId);

        /// <summary>
        /// SaveJournalAsync has overloads with an entry list, without one, and with a list plus
        /// isVoucherEntry; the last shares its whole parameter list with SaveVoucherAsync and
        /// SaveVoucherNewAsync.
        /// </summary>
        Task<ActionResponse<Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries);

        Task<ActionResponse<Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj);

        Task<ActionResponse<Journal>> SaveVoucherAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry);

        Task<ActionResponse<Journal>> UpdateJournalNumberAsync(ActionRequest request,Requests.Journal obj);

        Task<ActionResponse<Journal>> DeleteJournalAsync(ActionRequest request, long Id);

        Task<ActionResponse<Journal>> VoidJournalAsync(ActionRequest request, long journalId);

        /// <summary>
        /// GetJournalEntryAsync overloads differ by count of trailing keys: (journal, ledger) binds
        /// here, adding a contact id picks the three-key form, and adding a tax group id with a
        /// RefNo string picks the four-key form.
        /// </summary>
        Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest srequest, long JournalId, long LedgerId);

        Task<SelectResponse<List<JournalEntry>>> GetJournalEntriesAsync(SelectRequest srequest, long journalId);

        Task<SelectResponse<JournalType>> GetJournalTypeBySystemNameAsync(SelectRequest request, string systemname);

        Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest request, long JournalId, long LedgerId,long contactId);

        Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest request, long journalId, long LedgerId, long TaxGroupId, string RefNo);

        Task<SelectResponse<List<JournalEntry>>> GetJournalEntriesByTaxGroupIdAsync(SelectRequest request, long TaxGroupId);   

        Task<ActionResponse<JournalEntry>> DeleteJournalEntryAsync(ActionRequest request,long journalId);

        Task<ActionResponse<Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry);

        #region JournalAllocations

        /// <summary>
        /// GetJournalAllocsAsync takes either an Exp filter argument, nothing beyond the request,
        /// or a JournalId.
        /// </summary>
        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest srequest,Exp filterExp);

        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest srequest);

        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest request,long JournalId);

        /// <summary>
        /// GetJournalAllocAsync is keyed three ways: RefAllocId with JournalId and LedgerId, a
        /// single JournalAllocId, or a RefNo string; a call with one long binds to the
        /// JournalAllocId form.
        /// </summary>
        Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, long RefAllocId,long JournalId,
            long LedgerId);

        Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, long JournalAllocId);

        Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, string RefNo);
     
        /// <summary>
        /// Takes a whole list yet returns an ActionResponse typed with a single JournalAlloc.
        /// </summary>
        Task<ActionResponse<JournalAlloc>> SaveJournalAllocationsAsync(ActionRequest request,
            List<Requests.JournalAlloc> jAllocs);

        Task<ActionResponse<JournalAlloc>> SaveJournalAllocAsync(ActionRequest request, Requests.JournalAlloc obj);
        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByRefAsync(SelectRequest request,
           long RefAllocId);

        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByRefNoAsync(SelectRequest request,
          string RefNo);

        Task<ActionResponse<JournalAlloc>> DeleteJournalAllocAsync(ActionRequest request, long JournalEntryId);

        Task<SelectResponse<List<VoucherItem>>> VoucherItemsAsync(SelectRequest srequest, long VoucherId, long ContactId, string EntryType);

        #endregion

        Task<SelectResponse<List<JournalType>>> GetJournalTypesAsync(SelectRequest request);

        Task<ActionResponse> RefreshTypesAsync(ActionRequest request);

        Task<SelectResponse<JournalType>> GetJournalTypesBySystemNameAsync(SelectRequest request, string UniqueId);

        Task<SelectResponse<JournalType>> GetPaymentModeJournalTypeAsync(SelectRequest srequest, int paymentModeId, int paymentTypeId);
        Task<ActionResponse<JournalEntry>> SaveReconcileAsync(ActionRequest request, List<Requests.JournalEntry> Reconcilelist);

        Task<SelectResponse<JournalType>> GetJournalTypeByJournalTypeIdAsync(SelectRequest request, int journalTypeId);    

        Task<SelectResponse<PrintTemplate>> GetVouchersHtmlAsync(SelectRequest request, long Id);

        /// <summary>
        /// Returns the non-generic SelectResponse, so the signature carries no typed payload;
        /// GetJournalRecuuringDetailsByIdAsync does the same.
        /// </summary>
        Task<SelectResponse> GetDefaultVoucherSeriesAsync(SelectRequest srequest); 


        /// <summary>
        /// Identical parameters to SaveVoucherAsync, so only the name chooses which runs;
        /// SaveJournalAllocationsNewAsync pairs with SaveJournalAllocationsAsync the same way.
        /// </summary>
        Task<ActionResponse<Journal>> SaveVoucherNewAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry);

        Task<ActionResponse<JournalAlloc>> SaveJournalAllocationsNewAsync(ActionRequest request,List<Requests.JournalAlloc> jAllocs);
        Task<SelectResponse> GetJournalRecuuringDetailsByIdAsync(SelectRequest sRequest, long JournalId);

        Task<ActionResponse> VouchersAndReceiptSystemlockAsync(ActionRequest request, long JournalId, bool IsSystemLock);

        Task<ActionResponse<Journal>> SaveIsSingleEntryForOpeningBalanceAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries);
        Task<ActionResponse> DeleteProductLandingCostAsync(ActionRequest request, long VoucherId, long PurchaseInvoiceId);

    }   
}
