/*
 * Gathers accounting vouchers for an integration sync: invoices, payments, journals and delivery
 * challans, each with nested entries and allocations attached. Each of the four top-level
 * Get...Async methods reads filter values from a list of service settings, builds an Exp filter,
 * loads the header rows, then calls helper methods per header to load and attach child rows. All
 * calls share one SelectRequest: each helper reads the request's current filter, adds its own
 * condition and stores it back before loading, so the filter already on the request shapes the
 * helper's result. Several helpers also rewrite loaded amounts and set Yes/No flags before
 * returning.
 */
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Integrations.Infos;
using Journal = Galmelio.Transact.Integrations.Infos.Journal;
using Galmelio.Transact.Integrations;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using System.Linq;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Integrations.Enums;

namespace Galmelio.Transact.Integrations.Managers
{
    /// <summary>
    /// Query and shaping logic over the integration views; the header methods drive the helpers,
    /// which return SelectResponse lists with their Result lists changed in place.
    /// </summary>
    internal class VoucherManager : BaseManager, IVoucherManager
    {
		/// <summary>
		/// Loads invoices changed in the sync window, then for each invoice attaches its billing
		/// and shipping address, its inventory entries (with account and batch allocations) and its
		/// ledger entries.
		/// </summary>
		public async Task<SelectResponse<List<Invoice>>> GetInvoicesAsync(SelectRequest request, object settings, System.DateTime lastSyncDate, bool isToDate, System.DateTime toDate)
		{
			// Without an explicit end date the window runs up to the current UTC time.
			if (!isToDate)
				toDate = System.DateTime.UtcNow;
			// settings must be a List<ServiceSetting>; any other object gives null here and the
			// Where calls below throw.
			List<Unibase.Platform.Integrations.Infos.ServiceSetting> serviceSettings = settings as List<Unibase.Platform.Integrations.Infos.ServiceSetting>;
			// Each setting is read by exact name, taking the first match; a missing setting yields
			// null and its filter is skipped.
			string coseCenter = serviceSettings.Where(s => s.SettingName == "COSTCENTER").Select(s => s.SettingValue).FirstOrDefault();
			string branch = serviceSettings.Where(s => s.SettingName == "BRANCH").Select(s => s.SettingValue).FirstOrDefault();
			string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
			string includeVoucherType = serviceSettings.Where(s => s.SettingName == "INCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string excludeVoucherType = serviceSettings.Where(s => s.SettingName == "EXCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string supplierInvoice = serviceSettings.Where(s => s.SettingName == "ENABLESUPPLIERINVOICE").Select(s => s.SettingValue).FirstOrDefault();
			Exp exp = Exp.Empty;

			// Comma-separated values are split without trimming, so "A, B" matches "A" and " B".
			if (!string.IsNullOrEmpty(coseCenter))
				exp &= Exp.In(Invoice.Property.CostCenter.ToString(), coseCenter.Split((char)','));
			if (!string.IsNullOrEmpty(branch))
				exp &= Exp.In(Invoice.Property.BranchName.ToString(), branch.Split((char)','));
			// The DATECOLUMN value itself is not used; if it is present at all, LastUpdatedDate is
			// bounded on both sides. Both bounds are strict, so a row updated exactly at
			// lastSyncDate or at toDate is left out.
			if (!string.IsNullOrEmpty(dateColumn))
			{
				exp &= Exp.Gt(Invoice.Property.LastUpdatedDate.ToString(), lastSyncDate, "lastSyncDate");
				exp &= Exp.Lt(Invoice.Property.LastUpdatedDate.ToString(), toDate, "toDate");
			}
			if (!string.IsNullOrEmpty(includeVoucherType))
				exp &= Exp.In(Invoice.Property.VoucherTypeName.ToString(), includeVoucherType.Split((char)','));
			// An exclude list is applied even when an include list is also set, so a type named in
			// both is excluded.
			if (!string.IsNullOrEmpty(excludeVoucherType))
				exp &= !Exp.In(Invoice.Property.VoucherTypeName.ToString(), excludeVoucherType.Split((char)','));
			int[] RefStatusIds = new int[] { 2, 3, 4, 5, 6 };
			exp &= Exp.In(Invoice.Property.RefStatusId.ToString(), RefStatusIds);
			exp &= !Exp.Like(Invoice.Property.VoucherNumber.ToString(), "#");

            // The combined filter becomes the request's filter, and the helper calls below build
            // on it.
            request.Filter(exp);
			var invoiceInfo = await GetListAsync<Invoice>(request);
			var _addressmanager = DependencyConfig.Resolve<IAddressManager>();
			var _vouchermanager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
			foreach (Invoice invoice in invoiceInfo.Result)
			{
                // Sales, debit notes and service invoices take the bill-from address as the
                // billing address; every other type takes the bill-to address.
                var invoiceType = (InvoiceType)invoice.InvoiceTypeId;
                SelectResponse<Address> billingAddress = new SelectResponse<Address>();
                if (invoiceType== InvoiceType.Sales || invoiceType == InvoiceType.DebitNote || invoiceType == InvoiceType.ServiceInvoice)
                    billingAddress = await _addressmanager.GetAddressAsync(request, invoice.BillFromAddressId);
                else
                    billingAddress = await _addressmanager.GetAddressAsync(request, invoice.BillToAddressId);
				invoice.BillingAddress = billingAddress.Result;

				var shipAddress = await _addressmanager.GetAddressAsync(request, invoice.ShipToAddressId);
				invoice.ShipAddress = shipAddress.Result;

				var inventoryEntries = await GetInventoryEntriesAsync(request: request, journalId: invoice.VoucherId, invoiceTypeId: invoice.InvoiceTypeId, branchId: invoice.BranchId, lobId: invoice.LobId);
				invoice.InventoryEntries = inventoryEntries.Result;

				// Gathers every ledger used by the account allocations of this invoice's inventory
				// entries.
				List<long> accountLedgers = new List<long>();
				foreach (var iEntry in invoice.InventoryEntries)
					foreach (var allocations in iEntry.AccountAllocations)
						accountLedgers.Add(allocations.LedgerId);

				// Sets the request filter to leave out those ledgers, so the ledger entries loaded
				// next exclude ledgers already covered by the inventory allocations.
				request.Filter(!Exp.In(LedgerEntry.Property.LedgerId.ToString(), (System.Collections.ICollection)accountLedgers));

				var ledgerEntries = await GetLedgerEntriesAsync(request: request, journalId: invoice.VoucherId, invoice.InvoiceTypeId);
				invoice.LedgerEntries = ledgerEntries.Result;
			}
			return invoiceInfo;
		}
		/// <summary>
		/// Loads the priced inventory rows of one invoice, optionally re-spreads discounts when the
		/// line-of-business setting asks for a separate discount, marks the sign, and attaches
		/// account and batch allocations to each row.
		/// </summary>
		public async Task<SelectResponse<List<InventoryEntry>>> GetInventoryEntriesAsync(SelectRequest request, long journalId, int invoiceTypeId, long branchId, long lobId)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(InventoryEntry.Property.InvoiceId.ToString(), journalId);
			// Rows whose Rate is zero are left out.
			exp &= !Exp.Eq(InventoryEntry.Property.Rate.ToString(), 0);
			request.Filter(exp);
			var inventoryInfo = await GetListAsync<InventoryEntry>(request);
			var _ledgermanager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.ILedgerManager>();
			var settingName = string.Empty;
			// The setting name depends on the invoice type: purchase, expense and purchase return
			// use one name; sales, service invoices and debit notes use the other.
			if (invoiceTypeId == (int)InvoiceType.Purchase || invoiceTypeId == (int)InvoiceType.Expense || invoiceTypeId == (int)InvoiceType.PurchaseReturn)
				settingName = "Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountSales";
			else if (invoiceTypeId == (int)InvoiceType.Sales || invoiceTypeId == (int)InvoiceType.ServiceInvoice || invoiceTypeId == (int)InvoiceType.DebitNote)
				settingName = "Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountPurchase";
			var ledgerSetting = await _ledgermanager.GetLobLedgerSettingAsync(request, lobId, settingName, branchId);
			// Separate-discount mode is on only when SettingValue2 is exactly "true"
			// (case-sensitive); a missing setting counts as "false".
			string isSeparateDiscount = ledgerSetting.Result == null ? "false" : ledgerSetting.Result.SettingValue2;

			if (isSeparateDiscount == "true")
			{
				// Target total: the assessable amount of the first row that has one, plus the
				// total row discount when positive. For example 900 assessable with 100 discount
				// gives 1000; against row amounts summing to 950, the difference is 50.
				decimal assessableamount = default(decimal);
				decimal RowAmount = default(decimal);
				if (inventoryInfo.Result.Count > 0)
				{
					var firstItem = inventoryInfo.Result.Where(item => item.AssessableAmount > decimal.Zero).FirstOrDefault();
					RowAmount = inventoryInfo.Result.Where(item => item.InvoiceId == journalId).Sum(item => item.RowAmount);
					var RowDiscount = inventoryInfo.Result.Where(item => item.InvoiceId == journalId).Sum(item => item.RowDiscount);
					assessableamount = Convert.ToDecimal(firstItem != null ? firstItem.AssessableAmount : decimal.Zero);
					if (RowDiscount > decimal.Zero)
					{
						assessableamount += RowDiscount;
					}
				}

				// Each row is changed only by its own pass, and the difference uses the row total
				// taken before this loop.
				foreach (var inventory in inventoryInfo.Result)
				{
					// A tax-inclusive row takes the whole difference only if it is the first row
					// with a positive InvoiceItemId; this assumes such a row exists.
					if (inventory.IsTaxInclusive)
					{
						var differenceamount = assessableamount - RowAmount;
						var InvItem = inventoryInfo.Result.Where(item => item.InvoiceItemId > 0).FirstOrDefault();
						if (inventory.InvoiceItemId == InvItem.InvoiceItemId)
						{
							inventory.RowAmount += differenceamount;
						}
					}

					// Non-inclusive discounted rows drop the discount and go back to the gross
					// price, rounded to two places away from zero: 3 × 33.335 = 100.005 becomes
					// 100.01.
					if (inventory.Discount != decimal.Zero && !inventory.IsTaxInclusive)
					{
						inventory.Discount = 0;
						inventory.RowAmount = inventory.UnitPrice * inventory.Quantity;
						inventory.RowAmount = Math.Round(inventory.RowAmount, 2,MidpointRounding.AwayFromZero);
					}
				}
			}

			// Sales, debit notes and service invoices are marked "Yes" for IsDeemedPositive; all
			// other types are marked "No".
			if (invoiceTypeId == (int)InvoiceType.Sales || invoiceTypeId == (int)InvoiceType.DebitNote || invoiceTypeId == (int)InvoiceType.ServiceInvoice)
                inventoryInfo.Result.ForEach(x => { x.IsDeemedPositive = "Yes"; });
            else
				inventoryInfo.Result.ForEach(x => x.IsDeemedPositive = "No");

			// Allocations are loaded after the amount adjustment, so in separate-discount mode
			// their Amount can be overwritten with the row's adjusted RowAmount.
			foreach (var inventory in inventoryInfo.Result)
			{
				SelectResponse<List<AccountAllocation>> accountAllocations = await GetAccountAllocationsAsync(request, inventory.InvoiceItemId, invoiceTypeId);
				inventory.AccountAllocations = accountAllocations.Result;
				if (isSeparateDiscount == "true")
				{
					inventory.AccountAllocations.ForEach(x => { x.Amount = inventory.RowAmount; });
				}
				SelectResponse<List<BatchAllocation>> batchAllocations = await GetBatchAllocationsAsync(request, inventory.InvoiceItemId, invoiceTypeId);
				inventory.BatchAllocations = batchAllocations.Result;
				if (isSeparateDiscount == "true")
				{
					inventory.BatchAllocations.ForEach(x => { x.Amount = inventory.RowAmount; });
				}
			}

			return inventoryInfo;
		}
		/// <summary>
		/// Loads the ledger entries of one journal, flags party ledgers, and attaches bill
		/// allocations to each entry.
		/// </summary>
		public async Task<SelectResponse<List<LedgerEntry>>> GetLedgerEntriesAsync(SelectRequest request, long journalId, int invoiceTypeId)
		{
			Exp exp = request.Filter();
			Exp expPL = request.Filter();
			Exp expPW = request.Filter();

            exp &= Exp.Eq(LedgerEntry.Property.JournalId.ToString(), journalId);
			request.Filter(exp);

			var ledgerEntryInfo = await GetListAsync<LedgerEntry>(request);
			foreach (LedgerEntry lEntryInfo in ledgerEntryInfo.Result)
			{
                // An entry counts as a party ledger when it carries a non-zero ContactId.
                lEntryInfo.IsPartyLedger = lEntryInfo.ContactId != 0 ? "Yes" : "No";
                // Every entry here shares the journalId filtered on, so each entry gets the same
                // journal's bill allocations, loaded again per entry.
                SelectResponse<List<BillAllocation>> billAllocation = await GetBillAllocationsAsync(request, lEntryInfo.JournalId,invoiceTypeId);
				lEntryInfo.BillAllocations = billAllocation.Result;
			}
			return ledgerEntryInfo;
		}
		/// <summary>
		/// Loads the priced account allocations of one invoice item and sets their sign and invoice
		/// flags from the invoice type.
		/// </summary>
		public async Task<SelectResponse<List<AccountAllocation>>> GetAccountAllocationsAsync(SelectRequest request, long invoiceItemId,int invoiceTypeId)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(AccountAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
			exp &= !Exp.Eq(AccountAllocation.Property.UnitPrice.ToString(), 0);
			request.Filter(exp);
			var accountAllocationInfo = await GetListAsync<AccountAllocation>(request);
            // Resulting flags (IsDeemedPositive/IsInvoice): Sales Yes/Yes, DebitNote Yes/No,
            // PurchaseReturn No/No, any other type No/Yes.
            if(invoiceTypeId==(int)Galmelio.Transact.Invoices.Enums.InvoiceType.Sales || invoiceTypeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceType.DebitNote)
            {
                accountAllocationInfo.Result.ForEach(x => { x.IsDeemedPositive = "Yes"; x.IsInvoice = "Yes"; });               
            }
            else
            {                
                accountAllocationInfo.Result.ForEach(x => { x.IsDeemedPositive = "No"; x.IsInvoice = "Yes"; });
            }
            if (invoiceTypeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceType.DebitNote || invoiceTypeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceType.PurchaseReturn)
                accountAllocationInfo.Result.ForEach(x => x.IsInvoice = "No");
            return accountAllocationInfo;
		}
		/// <summary>
		/// Loads the batch allocations of one invoice item, leaving out rows with a zero unit
		/// price; the invoice type does not change the result.
		/// </summary>
		public async Task<SelectResponse<List<BatchAllocation>>> GetBatchAllocationsAsync(SelectRequest request, long invoiceItemId, int invoiceTypeId)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(BatchAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
			exp &= !Exp.Eq(LedgerEntry.Property.UnitPrice.ToString(), 0);
			request.Filter(exp);
			var batchAllocationInfo = await GetListAsync<BatchAllocation>(request);
			return batchAllocationInfo;
		}
		/// <summary>
		/// Loads a journal's bill allocations and nets the voucher's own allocation against the
		/// type-2 references.
		/// </summary>
		public async Task<SelectResponse<List<BillAllocation>>> GetBillAllocationsAsync(SelectRequest request, long journalId, int invoiceTypeId)
		{
			Exp exp = request.Filter();

			exp &= Exp.Eq(BillAllocation.Property.JournalId.ToString(), journalId);
			request.Filter(exp);

			var billAllocationInfo = await GetListAsync<BillAllocation>(request);
            // For debit notes and purchase return debits, the voucher's own allocation is
            // labelled as a new bill reference. The invoices save it as NewRef (a note's as
            // CreditDebitNote, a return's as Invoice).
            if(billAllocationInfo.Result.Count!=0)
            {
                // This assumes a NewRef row is present; FirstOrDefault returns null otherwise, and
                // setting BillType on it throws.
                if (invoiceTypeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceType.DebitNote || invoiceTypeId== (int)Galmelio.Transact.Invoices.Enums.InvoiceType.PurchaseReturn)
                    billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == (int)JournalAllocType.NewRef).FirstOrDefault().BillType = JournalAllocType.NewRef.ToString();
            }
            // With more than one allocation, the main allocation (type 1, the voucher's own) is
            // reduced by the sum of type-2 allocations. For example, main 1000 with type-2 rows
            // of 400 and 200 leaves 400.
            if(billAllocationInfo.Result.Count>1)
            {
                // Total of the type-2 reference amounts, subtracted from the main row below.
                var refallocAmounts = billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == 2).Select(x => x.Amount).ToList().Sum();
                decimal amount;
                if(invoiceTypeId== (int)Galmelio.Transact.Invoices.Enums.InvoiceType.DebitNote || invoiceTypeId == (int)Galmelio.Transact.Invoices.Enums.InvoiceType.PurchaseReturn)
                {
                    amount = billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == (int)JournalAllocType.NewRef).FirstOrDefault().Amount;
                    billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == (int)JournalAllocType.NewRef).FirstOrDefault().Amount = amount - refallocAmounts;
                }
                else
                {
                    amount = billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == 1).FirstOrDefault().Amount;
                    billAllocationInfo.Result.Where(x => x.JournalAllocTypeId == 1).FirstOrDefault().Amount = amount - refallocAmounts;
                }
                
                // When the references use up the main amount, only the type-2 rows are kept. For
                // example, main 600 with type-2 rows of 400 and 200 leaves 0, so the main row is
                // dropped.
                if (amount == refallocAmounts)
                    billAllocationInfo.Result = billAllocationInfo.Result.Where(s => s.JournalAllocTypeId == 2).ToList();
            }
			return billAllocationInfo;
		}

		/// <summary>
		/// Loads the single tax row of a tax group on top of the request's current filter.
		/// </summary>
		public async Task<SelectResponse<Tax>> GetTaxAllocationAsync(SelectRequest request, long taxGroupId)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(Tax.Property.TaxGroupId.ToString(), taxGroupId);
			request.Filter(exp);
			var taxAllocationInfo = await GetSingleAsync<Tax>(request);
			return taxAllocationInfo;
		}

		/// <summary>
		/// Loads payments in the sync window with the same setting-driven filters as invoices, then
		/// attaches ledger entries to each payment.
		/// </summary>
		public async Task<SelectResponse<List<Payment>>> GetPaymentsAsync(SelectRequest request, object settings, System.DateTime lastSyncDate, bool isToDate, System.DateTime toDate)
		{
			if (!isToDate)
				toDate = System.DateTime.UtcNow;
			List<Unibase.Platform.Integrations.Infos.ServiceSetting> serviceSettings = settings as List<Unibase.Platform.Integrations.Infos.ServiceSetting>;
			string coseCenter = serviceSettings.Where(s => s.SettingName == "COSTCENTER").Select(s => s.SettingValue).FirstOrDefault();
			string branch = serviceSettings.Where(s => s.SettingName == "BRANCH").Select(s => s.SettingValue).FirstOrDefault();
			string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
			string includeVoucherType = serviceSettings.Where(s => s.SettingName == "INCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string excludeVoucherType = serviceSettings.Where(s => s.SettingName == "EXCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string paymentStatus = serviceSettings.Where(s => s.SettingName == "PAYMENTSTATUS").Select(s => s.SettingValue).FirstOrDefault();

			Exp exp = Exp.Empty;
			Exp expp = Exp.Empty;
			Exp expc = Exp.Empty;
			Exp expn = Exp.Empty;
			if (!string.IsNullOrEmpty(coseCenter))
				exp &= Exp.In(Payment.Property.CostCenter.ToString(), coseCenter.Split((char)','));
			if (!string.IsNullOrEmpty(branch))
				exp &= Exp.In(Payment.Property.BranchName.ToString(), branch.Split((char)','));
			if (!string.IsNullOrEmpty(dateColumn))
			{
				exp &= Exp.Gt(Invoice.Property.LastUpdatedDate.ToString(), lastSyncDate, "lastSyncDate");
				exp &= Exp.Lt(Invoice.Property.LastUpdatedDate.ToString(), toDate, "toDate");
			}
			if (!string.IsNullOrEmpty(includeVoucherType))
				exp &= Exp.In(Payment.Property.VoucherTypeName.ToString(), includeVoucherType.Split((char)','));
			if (!string.IsNullOrEmpty(excludeVoucherType))
				exp &= !Exp.In(Payment.Property.VoucherTypeName.ToString(), excludeVoucherType.Split((char)','));

			// Status filter: any payment with status Paid, or a NEFT payment with status Paid or
			// UnPaid. For example, an unpaid cheque payment is left out, while an unpaid NEFT
			// payment is kept.
			int[] RefStatusIds = new int[] { (int)RefStatusField.Paid, (int)RefStatusField.UnPaid };
			expc &= Exp.Eq(Payment.Property.RefStatusId.ToString(), (int)RefStatusField.Paid);
			expn &= Exp.Eq(Payment.Property.PaymentModeId.ToString(), (int)Galmelio.Transact.Payments.Enums.PaymentMode.Neft);
			expn &= Exp.In(Payment.Property.RefStatusId.ToString(), RefStatusIds);
			exp &= Exp.Or(expc, expn);

			request.Filter(exp);
			var paymentInfo = await GetListAsync<Payment>(request);
			// Each payment's ledger entries are loaded with its VoucherId as the payment id.
			foreach (Payment payInfo in paymentInfo.Result)
			{
				SelectResponse<List<PaymentLedgerEntry>> lEntries = await GetPaymentLedgerEntriesAsync(request, payInfo.VoucherId, payInfo.PaymentTypeId);
				payInfo.LedgerEntries = lEntries.Result;
			}
			return paymentInfo;
		}

		/// <summary>
		/// Loads one payment's ledger entries, flags party ledgers by non-zero ContactId, and
		/// attaches bill and bank allocations.
		/// </summary>
		public async Task<SelectResponse<List<PaymentLedgerEntry>>> GetPaymentLedgerEntriesAsync(SelectRequest request, long paymentId, int paymentType)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(PaymentLedgerEntry.Property.PaymentId.ToString(), paymentId);
			request.Filter(exp);

			var ledgerEntryInfo = await GetListAsync<PaymentLedgerEntry>(request);
			ledgerEntryInfo.Result.ForEach(x => { x.IsPartyLedger = x.ContactId != 0 ? "Yes" : "No"; });
			foreach (var ledgerEntry in ledgerEntryInfo.Result)
			{
				// Allocations are looked up by the entry's PaymentId, so every entry of this
				// payment gets the same allocations, loaded again per entry.
				SelectResponse<List<PaymentBillAllocation>> billAllocations = await GetPaymentBillAllocationsAsync(request, ledgerEntry.PaymentId, paymentType);
				ledgerEntry.BillAllocations = billAllocations.Result;

				SelectResponse<List<PaymentBankAllocation>> bankAllocations = await GetPaymentBankAllocationsAsync(request, ledgerEntry.PaymentId, paymentType);
				ledgerEntry.BankAllocations = bankAllocations.Result;
			}
			return ledgerEntryInfo;
		}
		/// <summary>
		/// Returns bill allocations grossed up to the amount settled: paid 900 with 50 discount and
		/// 50 TDS gives 1000.
		/// </summary>
		public async Task<SelectResponse<List<PaymentBillAllocation>>> GetPaymentBillAllocationsAsync(SelectRequest request, long paymentId, int paymentType)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(PaymentBillAllocation.Property.PaymentId.ToString(), paymentId);
			request.Filter(exp);

			var billAllocationInfo = await GetListAsync<PaymentBillAllocation>(request);
			foreach (var billAllocation in billAllocationInfo.Result)
			{
				if (billAllocation.DiscountAmount != decimal.Zero)
					billAllocation.Amount += billAllocation.DiscountAmount;
				if (billAllocation.TdsAmount != decimal.Zero)
					billAllocation.Amount += billAllocation.TdsAmount;
			}
			return billAllocationInfo;
		}
		/// <summary>
		/// Loads one payment's bank allocations and gives each the fixed payment mode "TRANSACTED",
		/// whatever the payment's actual mode.
		/// </summary>
		public async Task<SelectResponse<List<PaymentBankAllocation>>> GetPaymentBankAllocationsAsync(SelectRequest request, long paymentId,int paymentType)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(PaymentBankAllocation.Property.PaymentId.ToString(), paymentId);

			request.Filter(exp);

			var bankAllocationInfo = await GetListAsync<PaymentBankAllocation>(request);
            bankAllocationInfo.Result.ForEach(x => { x.PaymentMode = "TRANSACTED"; });
			return bankAllocationInfo;
		}

		/// <summary>
		/// Loads journal vouchers of the journal type found by the "Journals" system name, filtered
		/// by branch, window and voucher type, and attaches ledger entries to each.
		/// </summary>
		public async Task<SelectResponse<List<Journal>>> GetJournalsAsync(SelectRequest request, object settings, System.DateTime lastSyncDate, bool isToDate, System.DateTime toDate)
		{
			if (!isToDate)
				toDate = System.DateTime.UtcNow;
			List<Unibase.Platform.Integrations.Infos.ServiceSetting> serviceSettings = settings as List<Unibase.Platform.Integrations.Infos.ServiceSetting>;
			string branch = serviceSettings.Where(s => s.SettingName == "BRANCH").Select(s => s.SettingValue).FirstOrDefault();
			string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
			string includeVoucherType = serviceSettings.Where(s => s.SettingName == "INCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string excludeVoucherType = serviceSettings.Where(s => s.SettingName == "EXCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			var _voucherManager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
			// Looked up first because the filter below needs its JournalTypeId; the code assumes a
			// result is returned.
			var journalTypeInfo = await _voucherManager.GetJournalTypesBySystemNameAsync(request, JournalTypes.Journals.ToString());
			Exp exp = Exp.Empty;

			if (!string.IsNullOrEmpty(branch))
				exp &= Exp.In(Journal.Property.BranchName.ToString(), branch.Split((char)','));
			if (!string.IsNullOrEmpty(dateColumn))
			{
				exp &= Exp.Gt(Invoice.Property.LastUpdatedDate.ToString(), lastSyncDate, "lastSyncDate");
				exp &= Exp.Lt(Invoice.Property.LastUpdatedDate.ToString(), toDate, "toDate");
			}
			if (!string.IsNullOrEmpty(includeVoucherType))
				exp &= Exp.In(Journal.Property.VoucherTypeName.ToString(), includeVoucherType.Split((char)','));
			if (!string.IsNullOrEmpty(excludeVoucherType))
				exp &= !Exp.In(Journal.Property.VoucherTypeName.ToString(), excludeVoucherType.Split((char)','));
			// There is no cost-center filter here, unlike the invoice and payment queries.
			exp &= Exp.Eq(Journal.Property.JournalTypeId.ToString(), journalTypeInfo.Result.JournalTypeId);

			request.Filter(exp);
			var journalInfo = await GetListAsync<Journal>(request);
			foreach (Journal jinfo in journalInfo.Result)
			{
				// Passes 0 as the invoice type, since journals carry none.
				SelectResponse<List<LedgerEntry>> lEInfo = await GetLedgerEntriesAsync(request, jinfo.VoucherId, 0);
				jinfo.LedgerEntries = lEInfo.Result;
			}
			return journalInfo;
		}

		/// <summary>
		/// Loads delivery challans in the sync window and attaches their inventory rows to the
		/// inward or outward list by challan type.
		/// </summary>
		public async Task<SelectResponse<List<Dc>>> GetDcsAsync(SelectRequest request, object settings, System.DateTime lastSyncDate, bool isToDate, System.DateTime toDate)
		{
			if (!isToDate)
				toDate = System.DateTime.UtcNow;
			List<Unibase.Platform.Integrations.Infos.ServiceSetting> serviceSettings = settings as List<Unibase.Platform.Integrations.Infos.ServiceSetting>;
			string coseCenter = serviceSettings.Where(s => s.SettingName == "COSTCENTER").Select(s => s.SettingValue).FirstOrDefault();
			string branch = serviceSettings.Where(s => s.SettingName == "BRANCH").Select(s => s.SettingValue).FirstOrDefault();
			string dateColumn = serviceSettings.Where(s => s.SettingName == "DATECOLUMN").Select(s => s.SettingValue).FirstOrDefault();
			string includeVoucherType = serviceSettings.Where(s => s.SettingName == "INCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			string excludeVoucherType = serviceSettings.Where(s => s.SettingName == "EXCLUDEVOUCHERTYPE").Select(s => s.SettingValue).FirstOrDefault();
			Exp exp = Exp.Empty;

			if (!string.IsNullOrEmpty(coseCenter))
				exp &= Exp.In(Dc.Property.CostCenter.ToString(), coseCenter.Split((char)','));
			if (!string.IsNullOrEmpty(branch))
				exp &= Exp.In(Dc.Property.BranchName.ToString(), branch.Split((char)','));
			if (!string.IsNullOrEmpty(dateColumn))
			{
				exp &= Exp.Gt(Invoice.Property.LastUpdatedDate.ToString(), lastSyncDate, "lastSyncDate");
				exp &= Exp.Lt(Invoice.Property.LastUpdatedDate.ToString(), toDate, "toDate");
			}
			if (!string.IsNullOrEmpty(includeVoucherType))
				exp &= Exp.In(Dc.Property.VoucherTypeName.ToString(), includeVoucherType.Split((char)','));
			if (!string.IsNullOrEmpty(excludeVoucherType))
				exp &= !Exp.In(Dc.Property.VoucherTypeName.ToString(), excludeVoucherType.Split((char)','));
			string dcStatus = ((int)Galmelio.Transact.Inventory.Enums.DcStatus.Active).ToString() + "," + ((int)Galmelio.Transact.Inventory.Enums.DcStatus.Completed).ToString();

			request.Filter(exp);

			var dcInfo = await GetListAsync<Dc>(request);
			// Type 1 fills only InventoryEntriesIn; any other type fills only InventoryEntriesOut.
			// The unused list stays null.
			foreach (Dc dc in dcInfo.Result)
			{
				var inventroryEntriesIn = dc.DcTypeId == 1 ? await GetDcInventoryEntriesAsync(request, dc.VoucherId, dc.DcTypeId) : null;
				dc.InventoryEntriesIn = inventroryEntriesIn?.Result;

				var inventoryEntriesOut = dc.DcTypeId != 1 ? await GetDcInventoryEntriesAsync(request, dc.VoucherId, dc.DcTypeId) : null;
				dc.InventoryEntriesOut = inventoryEntriesOut?.Result;
			}
			return dcInfo;
		}

		/// <summary>
		/// Loads one challan's inventory rows and gives each a single new batch allocation built
		/// from the row itself.
		/// </summary>
		public async Task<SelectResponse<List<DcInventoryEntry>>> GetDcInventoryEntriesAsync(SelectRequest request, long dcId, int dcTypeId)
		{

			Exp exp = request.Filter();
			exp &= Exp.Eq(DcInventoryEntry.Property.DcId.ToString(), dcId);
			request.Filter(exp);
			var inventoryInfo = await GetListAsync<DcInventoryEntry>(request);
			inventoryInfo.Result.ForEach(c =>
			{
				c.BatchAllocations = new BatchAllocation();
				// Type 1 takes the inward quantity and any other type takes the outward quantity;
				// the amount is copied from the row.
				c.BatchAllocations.Quantity = dcTypeId == 1 ? c.In_Quantity : c.Out_Quantity;
				c.BatchAllocations.Amount = c.Amount;
			});
			return inventoryInfo;
		}
		/// <summary>
		/// Loads the priced batch allocations of an invoice item; the invoice type comes as an enum
		/// name string and decides the sign.
		/// </summary>
		public async Task<SelectResponse<List<BatchAllocation>>> GetDcBatchAllocationsAsync(SelectRequest request, long invoiceItemId, string invoiceType)
		{

			Exp exp = request.Filter();
			exp &= Exp.Eq(BatchAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
			exp &= !Exp.Eq(LedgerEntry.Property.UnitPrice.ToString(), 0);
			request.Filter(exp);
			var batchAllocationInfo = await GetListAsync<BatchAllocation>(request);
			// Matches only the exact names "Sales" or "DebitNote"; those amounts are negated, so
			// 250 becomes -250.
			if (invoiceType == InvoiceType.Sales.ToString() || invoiceType == InvoiceType.DebitNote.ToString())
				batchAllocationInfo.Result.ForEach(x => x.Amount = (decimal.MinusOne) * x.Amount);

			return batchAllocationInfo;
		}
	}
}
