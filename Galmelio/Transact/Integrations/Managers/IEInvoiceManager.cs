/*
 * Declares four async manager contracts: one for e-invoice work, covering IRN payload generation,
 * saving items, lookups by invoice and refresh by IRN, and three readers for items, ledgers and
 * vouchers. Reads return SelectResponse wrappers, and only RefresheInvoicesAsync takes an
 * ActionRequest and returns an ActionResponse. The item, ledger and voucher readers each take a
 * dynamic settings object and a lastSyncDate.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.EInvoice.Requests;
using Galmelio.Transact.Integrations.EInvoice.Entities;

namespace Galmelio.Transact.Integrations.Managers
{
    public interface IEInvoiceManager : IManager
    {
        Task<SelectResponse<EInvoiceJsonObject>> GenerateIRNwithEwayBillPayLoadAsync(SelectRequest selectRequest, long InvoiceId);
        /// <summary>
        /// Keyed by the e-invoice id, not the invoice id that the neighbouring lookups take.
        /// </summary>
        Task<SelectResponse<EInvoiceItemEntity>> SaveEInvoiceItemsAsync(SelectRequest srequest, long eInvoiceId);
        Task<SelectResponse<EwayBill.Infos.EwayBillInfo>> GetEwayBillDetailsByInvoiceIdAsync(SelectRequest srequest, long invoiceId);
        /// <summary>
        /// EInvoice and EwayBill resolve against the enclosing Integrations namespace, so these
        /// name the EInvoice.Infos.EInvoice row and EwayBill.Infos.EwayBillInfo.
        /// </summary>
        Task<SelectResponse<EInvoice.Infos.EInvoice>> GetEInvoiceByInvoiceIdAsync(SelectRequest srequest, long invoiceid);

        /// <summary>
        /// The only member that takes an ActionRequest and an IRN string instead of a select
        /// request and a numeric id.
        /// </summary>
        Task<ActionResponse> RefresheInvoicesAsync(ActionRequest request, string IRN);
    }

    /// <summary>
    /// Readers for item groups, items and units, each returning its list inside one SelectResponse.
    /// </summary>
    public interface IItemManager : IManager
    {
        Task<SelectResponse<List<Infos.ItemGroup>>> GetItemGroupsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate);
        Task<SelectResponse<List<Infos.Item>>> GetItemsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate);
        Task<SelectResponse<List<Infos.UOM>>> GetUnitsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate);
    }

    /// <summary>
    /// Readers for ledger groups and ledgers, following the same settings and lastSyncDate pattern.
    /// </summary>
    public interface ILedgerManager : IManager
    {
        Task<SelectResponse<List<Infos.LedgerGroup>>> GetLedgerGroupsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate);
        Task<SelectResponse<List<Infos.Ledger>>> GetLedgersAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate);
    }

    /// <summary>
    /// Top-level reads for invoices, payments, journals and Dcs take lastSyncDate plus an isToDate
    /// flag and toDate, while child reads are keyed by a parent id and a type id.
    /// </summary>
    public interface IVoucherManager : IManager
    {
        Task<SelectResponse<List<Infos.Invoice>>> GetInvoicesAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate, bool isToDate, DateTime toDate);
        /// <summary>
        /// Also takes BranchId and LobId, unlike the other child lookups.
        /// </summary>
        Task<SelectResponse<List<Infos.InventoryEntry>>> GetInventoryEntriesAsync(SelectRequest request, long invoiceId, int invoiceTypeId, long BranchId, long LobId);
        Task<SelectResponse<List<Infos.LedgerEntry>>> GetLedgerEntriesAsync(SelectRequest request, long invoiceId, int invoiceTypeId);
        /// <summary>
        /// Account and batch allocations are keyed by an invoice item id rather than by the invoice
        /// id.
        /// </summary>
        Task<SelectResponse<List<Infos.AccountAllocation>>> GetAccountAllocationsAsync(SelectRequest request, long invoiceItemId, int invoiceTypeId);
        Task<SelectResponse<List<Infos.BatchAllocation>>> GetBatchAllocationsAsync(SelectRequest request, long invoiceItemId, int invoiceTypeId);
        /// <summary>
        /// Keyed by journalId, yet it still takes invoiceTypeId.
        /// </summary>
        Task<SelectResponse<List<Infos.BillAllocation>>> GetBillAllocationsAsync(SelectRequest request, long journalId, int invoiceTypeId);
        /// <summary>
        /// Returns a single Tax for a tax group, not a list.
        /// </summary>
        Task<SelectResponse<Infos.Tax>> GetTaxAllocationAsync(SelectRequest request, long taxGroupId);
        Task<SelectResponse<List<Infos.Payment>>> GetPaymentsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate, bool isToDate, DateTime toDate);
        Task<SelectResponse<List<Infos.Journal>>> GetJournalsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate, bool isToDate, DateTime toDate);

        Task<SelectResponse<List<Infos.Dc>>> GetDcsAsync(SelectRequest request, dynamic settings, DateTime lastSyncDate, bool isToDate, DateTime toDate);
        /// <summary>
        /// Dc inventory entries take dcTypeId in place of invoiceTypeId.
        /// </summary>
        Task<SelectResponse<List<Infos.DcInventoryEntry>>> GetDcInventoryEntriesAsync(SelectRequest request, long dcId, int dcTypeId);
    }
}
