/*
 * Contract for the voucher reads of the Tally integration. The top-level reads for invoices,
 * payments, journals and Dcs take settings and a last sync date. The child reads fetch the entries
 * and allocations of a single parent.
 */
using System;
using System.Collections.Generic;
using Galmelio.Integrations.Tally.Infos;
using Dc = Galmelio.Transact.Integrations.Infos.Dc;
using DcInventoryEntry = Galmelio.Transact.Integrations.Infos.DcInventoryEntry;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Integrations.Tally.Managers {

	public interface IVoucherManager :  IManager
    {

		SelectResponse<List<Invoice>> GetInvoices(SelectRequest request, object settings, DateTime lastSyncDate);
		/// <summary>
		/// Child reads are keyed by a parent id plus a type id rather than a sync date. Inventory
		/// and ledger entries take an invoice id, account and batch allocations an invoice item id,
		/// and bill allocations a journal id.
		/// </summary>
		SelectResponse<List<InventoryEntry>> GetInventoryEntries(SelectRequest request, long invoiceId,int invoiceTypeId);
		SelectResponse<List<LedgerEntry>> GetLedgerEntries(SelectRequest request, long invoiceId, int invoiceTypeId);
		SelectResponse<List<AccountAllocation>> GetAccountAllocations(SelectRequest request, long invoiceItemId, int invoiceTypeId);
		SelectResponse<List<BatchAllocation>> GetBatchAllocations(SelectRequest request, long invoiceItemId, int invoiceTypeId);
		SelectResponse<List<BillAllocation>> GetBillAllocations(SelectRequest request, long journalId, int invoiceTypeId);
		/// <summary>
		/// Returns a single Tax for a tax group rather than a list.
		/// </summary>
		SelectResponse<Tax> GetTaxAllocation(SelectRequest request, long taxGroupId);
		SelectResponse<List<Payment>> GetPayments(SelectRequest request, object settings, DateTime lastSyncDate);
        SelectResponse<List<Journal>> GetJournals(SelectRequest request, object settings, DateTime lastSyncDate);
        SelectResponse<List<Dc>> GetDcs(SelectRequest request, object settings, DateTime lastSyncDate);
        SelectResponse<List<DcInventoryEntry>> GetDcInventoryEntries(SelectRequest request, long dcId, int dcTypeId);

    }
}
