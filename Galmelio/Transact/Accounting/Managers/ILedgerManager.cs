/*
 * Declares the asynchronous contract for ledgers, ledger groups, fiscal years, Lob ledger
 * settings, balance sheet ordering and bank reconciliation. Each method taking a SelectRequest
 * returns a SelectResponse, and each taking an ActionRequest returns an ActionResponse. The one
 * exception is GetLedgerOutstandingAsync, which takes a SelectRequest but returns a bare decimal.
 * The aliases at the top make an unqualified Ledger or LedgerGroup mean the Infos type.
 */
namespace Galmelio.Transact.Accounting.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Requests;
    using Infos;
    using Enums;
    using Unibase.Platform;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using Unibase.Core.Helpers.AutoComplete;
    using Unibase.Data;
    using Ledger = Infos.Ledger;
    using LedgerGroup = Infos.LedgerGroup;
    public interface ILedgerManager : IManager
    {
        /// <summary>
        /// Ledger Auto Complete
        /// </summary>
        /// <param name="request"> Client request</param>
        /// <param name="term">search string</param>
        /// <returns><see cref="SelectResponse<List<Option>>"/> </returns>
        Task<SelectResponse<List<Option>>> ReceiptLedgerAutoCompleteAsync(SelectRequest request, string discount, int paymenttypeid, string term, string authtoken);

        /// <summary>
        /// Overloaded with the by-name lookup below. A long argument selects this id form, and a
        /// string selects the name form.
        /// </summary>
        Task<SelectResponse<Ledger>> GetLedgerAsync(SelectRequest request, long LedgerId);

        Task<SelectResponse<Ledger>> GetorCreateLedgerAsync(SelectRequest request, string LedgerName, string LedgerGroupName, string ShortCode, long ContactId);

        Task<SelectResponse<FiscalYear>> GetcurrentFiscalYearAsync(SelectRequest request, DateTime currentDate);

        Task<SelectResponse<Ledger>> GetLedgerAsync(SelectRequest request, string LedgerName);

        Task<SelectResponse<Ledger>> GetLedgerByContactIdAsync(SelectRequest request, long ContactId);
        Task<SelectResponse<List<LobLedgerSetting>>> GetLobLedgerSettingsAsync(SelectRequest request, long lobId, long branchid);
        Task<SelectResponse<LedgerGroup>> GetorCreateLedgerGroupAsync(SelectRequest srequest, string LedgerGroupName, int LedgerType);

        Task<SelectResponse<LobLedgerSetting>> GetLobLedgerSettingAsync(SelectRequest request, long LobId, string settingName, long BranchId);

        Task<ActionResponse<FiscalYear>> RefreshFiscalYearAsync(ActionRequest arequest, long PartitionId);

        Task<ActionResponse> SaveLedgerGroupsByParentIdAsync(ActionRequest request, long LedgerGroupid, long ParentID);

        /// <summary>
        /// Takes the Requests.Ledger input shape and returns the Infos.Ledger shape named by the
        /// alias.
        /// </summary>
        Task<ActionResponse<Ledger>> SaveLedgerAsync(ActionRequest request, Requests.Ledger obj);

        Task<SelectResponse<List<Ledger>>> GetLedgersAsync(SelectRequest request);

        Task<SelectResponse<List<LedgerGroup>>> GetLedgerGroupsAsync(SelectRequest request);

        /// <summary>
        /// The payload is an ExpandoObject, so this contract does not fix its members, and they
        /// must match what the implementation reads.
        /// </summary>
        Task<ActionResponse> SaveBalanceSheetGroupIndexAsync(ActionRequest request, ExpandoObject obj);

        Task<ActionResponse> GetAllBalanceSheetsAsync(ActionRequest arequest, long Reporttypeid);

        Task<ActionResponse> UpdateBalSheetIndexesAsync(ActionRequest request, ExpandoObject BalSheetIds);

        Task<ActionResponse<LedgerParent>> RecursiveLedgerParentsAsync(ActionRequest request, ExpandoObject obj, long ParentId);

        Task<ActionResponse> BankReconcililationStageChangeAsync(ActionRequest request, long BankReconcileId, long Stageid);

        Task<SelectResponse<BankReconciliation>> GetBankReconcileAsync(SelectRequest request, long BankReconcileId);

        /// <summary>
        /// Returns the amount directly instead of a response wrapper, so no status or message comes
        /// back with it.
        /// </summary>
        Task<decimal> GetLedgerOutstandingAsync(SelectRequest request, long ContactId);

        Task<SelectResponse<List<Option>>> AccountTypeLedgersAutoCompleteAsync(SelectRequest request, string term, string authtoken);

        Task<ActionResponse<BankReconciliation>> VoidBankReconciliationAsync(ActionRequest request, long BankReconcileId);

        Task<SelectResponse<LedgerGroup>> GetLedgerGroupAsync(SelectRequest request, long LedgerGroupId);

        /// <summary>
        /// Takes the same string parameter as the name overload of GetLedgerAsync, under a
        /// different method name.
        /// </summary>
        Task<SelectResponse<Ledger>> GetLedgerDataAsync(SelectRequest request, string LedgerName);
        
    }
}
