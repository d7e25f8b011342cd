/*
 * Reads vouchers from the data store and shapes them for the integration: invoices, payments,
 * journals and Dc records. Each top-level Get method turns the service settings into a filter
 * expression, stores it on the request and loads the header rows with GetList. It then walks every
 * header and attaches child lists through the other methods here. The same SelectRequest is passed
 * down through every level, and each child method extends that request's current filter and writes
 * it back. Child methods also set "Yes"/"No" flags, bill types and amount signs from the voucher's
 * invoice, payment or Dc type, and async lookups are blocked on with Result.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Integrations.Tally.Enums;
using Galmelio.Integrations.Tally.Infos;
using Dc = Galmelio.Transact.Integrations.Infos.Dc;
using DcInventoryEntry = Galmelio.Transact.Integrations.Infos.DcInventoryEntry;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Managers;

namespace Galmelio.Integrations.Tally.Managers
{
    internal class VoucherManager : BaseManager, IVoucherManager
    {
        /// <summary>
        /// Builds the invoice filter from settings, loads the invoices, then fills each one's
        /// addresses, inventory entries and ledger entries. settings must be a
        /// List&lt;ServiceSetting&gt;; any other object becomes null through the as-cast, and the
        /// first Where call then throws.
        /// </summary>
        public SelectResponse<List<Invoice>> GetInvoices(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            List<ServiceSetting> serviceSettings = settings as List<ServiceSetting>;
            // Each setting is matched by the enum member's name. A missing setting yields null and
            // its filter is skipped, and if a name appears twice only the first value is used.
            string costCenters = serviceSettings.Where(s => s.SettingName == ServiceSettings.COSTCENTER.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string branches = serviceSettings.Where(s => s.SettingName == ServiceSettings.BRANCH.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string dateColumn = serviceSettings.Where(s => s.SettingName == ServiceSettings.DATECOLUMN.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string includeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.INCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string excludeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.EXCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();

            // Conditions are ANDed onto an empty expression, so with no settings only Exp.Empty is
            // set as this method's filter.
            Exp exp = Exp.Empty;
            if (!string.IsNullOrEmpty(costCenters))
                exp &= Exp.In(Invoice.Property.CostCenter.ToString(), costCenters.Split(','));

            if (!string.IsNullOrEmpty(branches))
                exp &= Exp.In(Invoice.Property.BranchName.ToString(), branches.Split(','));

            if (!string.IsNullOrEmpty(dateColumn))
                exp &= Exp.Between(Invoice.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            if (!string.IsNullOrEmpty(includeVoucherTypes))
                exp &= Exp.In(Invoice.Property.VoucherTypeName.ToString(), includeVoucherTypes.Split(','));

            if (!string.IsNullOrEmpty(excludeVoucherTypes))
                exp &= !Exp.In(Invoice.Property.VoucherTypeName.ToString(), excludeVoucherTypes.Split(','));

            // The filter must be stored on the request before GetList runs, because the child
            // lookups below read it back and extend it.
            request.Filter(exp);
            var response = GetList<Invoice>(request);
            // Resolved once per call and reused for every invoice's addresses.
            var _addressmanager = DependencyConfig.Resolve<IAddressManager>();
            response.Result.ForEach(x =>
            {
                // GetAddressAsync is blocked on with Result, and a second Result unwraps the
                // response. BillFromAddressId feeds BillingAddress and BillToAddressId feeds
                // ShipAddress, so each invoice costs two address lookups plus the nested entry
                // queries.
                x.BillingAddress = _addressmanager.GetAddressAsync(request, x.BillFromAddressId).Result.Result;
                x.ShipAddress = _addressmanager.GetAddressAsync(request, x.BillToAddressId).Result.Result;
                // VoucherId is passed as the journal id to both child lookups, and InvoiceTypeId
                // decides their flags and signs.
                x.InventoryEntries = this.GetInventoryEntries(request, x.VoucherId, x.InvoiceTypeId).Result;
                x.LedgerEntries = this.GetLedgerEntries(request, x.VoucherId, x.InvoiceTypeId).Result;
            });
            return response;
        }
        /// <summary>
        /// Loads the inventory lines of one invoice that have a nonzero rate, flags them, then
        /// attaches account and batch allocations to each line.
        /// </summary>
        public SelectResponse<List<InventoryEntry>> GetInventoryEntries(SelectRequest request, long journalId, int invoiceTypeId)
        {
            // The starting filter is whatever the shared request already holds, such as the
            // invoice filter set by GetInvoices. The extended filter is written back onto that
            // same request before GetList.
            Exp exp = request.Filter();
            exp &= Exp.Eq(InventoryEntry.Property.InvoiceId.ToString(), journalId);
            // Lines whose rate is exactly 0 are left out.
            exp &= !Exp.Eq(InventoryEntry.Property.Rate.ToString(), 0);
            request.Filter(exp);
            var response = GetList<InventoryEntry>(request);
            // Purchase and Sales lines get IsDeemedPositive "Yes"; every other invoice type gets
            // "No".
            if (invoiceTypeId == (int)InvoiceType.Purchase || invoiceTypeId == (int)InvoiceType.Sales)
                response.Result.ForEach(x =>
                {
                    x.IsDeemedPositive = "Yes";
                });
            else
                response.Result.ForEach(x => x.IsDeemedPositive = "No");

            response.Result.ForEach(c =>
            {
                // InvoiceItemId keys both allocation lookups, and the invoice type is passed
                // through unchanged.
                c.AccountAllocations = this.GetAccountAllocations(request, c.InvoiceItemId, invoiceTypeId).Result;
                c.BatchAllocations = this.GetBatchAllocations(request, c.InvoiceItemId, invoiceTypeId).Result;
            });


            return response;
        }

        /// <summary>
        /// Loads one journal's ledger lines that have no RefNo, sets party and sign flags, and
        /// attaches bill allocations to each line.
        /// </summary>
        public SelectResponse<List<LedgerEntry>> GetLedgerEntries(SelectRequest request, long journalId, int invoiceTypeId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(LedgerEntry.Property.JournalId.ToString(), journalId);
            exp &= Exp.Null(LedgerEntry.Property.RefNo.ToString());
            request.Filter(exp);
            var response = GetList<LedgerEntry>(request);

            // For Purchase and Sales the amount sign is flipped, so a stored 150 is sent as -150;
            // other types keep the stored sign. A line counts as the party ledger and as deemed
            // positive only when ContactId is nonzero.
            if (invoiceTypeId == (int)InvoiceType.Purchase || invoiceTypeId == (int)InvoiceType.Sales)
                response.Result.ForEach(x =>
                 {
                     x.IsPartyLedger = x.ContactId != 0 ? "Yes" : "No";
                     x.Amount = -1 * x.Amount;
                     x.IsDeemedPositive = x.ContactId != 0 ? "Yes" : "No";
                 });
            else
                response.Result.ForEach(x =>
                {
                    x.IsPartyLedger = x.ContactId != 0 ? "Yes" : "No";
                    x.IsDeemedPositive = x.ContactId != 0 ? "Yes" : "No";
                });

            // Bill allocations are keyed by the line's own JournalId, which the filter above made
            // equal to journalId.
            response.Result.ForEach(c => c.BillAllocations = this.GetBillAllocations(request, c.JournalId, invoiceTypeId).Result);

            return response;
        }

        /// <summary>
        /// Loads account allocations with a nonzero unit price for one invoice item, and sets
        /// IsDeemedPositive and IsInvoice from the invoice type.
        /// </summary>
        public SelectResponse<List<AccountAllocation>> GetAccountAllocations(SelectRequest request, long invoiceItemId, int invoiceTypeId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(AccountAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
            exp &= !Exp.Eq(AccountAllocation.Property.UnitPrice.ToString(), 0);
            request.Filter(exp);
            var response = GetList<AccountAllocation>(request);
            if (invoiceTypeId == (int)InvoiceType.Purchase || invoiceTypeId == (int)InvoiceType.Sales)
                response.Result.ForEach(x =>
                {
                    x.IsDeemedPositive = "Yes";
                    x.IsInvoice = "Yes";
                });
            else
                response.Result.ForEach(x =>
                {
                    x.IsDeemedPositive = "No";
                    x.IsInvoice = "Yes";
                });

            // This check runs after the one above and overrides IsInvoice. Traced through:
            // Purchase ends "Yes"/"Yes", Sales ends deemed "Yes" with IsInvoice "No", POS ends
            // "No"/"No", and any other type ends "No"/"Yes".
            if (invoiceTypeId == (int)InvoiceType.Sales || invoiceTypeId == (int)InvoiceType.POS)
                response.Result.ForEach(x => x.IsInvoice = "No");

            return response;
        }
        /// <summary>
        /// Loads batch allocations for one invoice item, skipping rows whose UnitPrice is 0. No
        /// flags or signs are changed here.
        /// </summary>
        public SelectResponse<List<BatchAllocation>> GetBatchAllocations(SelectRequest request, long invoiceItemId, int invoiceTypeId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(BatchAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
            exp &= !Exp.Eq(LedgerEntry.Property.UnitPrice.ToString(), 0);
            request.Filter(exp);
            var response = GetList<BatchAllocation>(request);
            return response;
        }
        /// <summary>
        /// Loads bill allocations for one journal. Purchase and PurchaseOrder give "NewRef"; every
        /// other type, Sales included, gives "AgstRef".
        /// </summary>
        public SelectResponse<List<BillAllocation>> GetBillAllocations(SelectRequest request, long journalId, int invoiceTypeId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(BillAllocation.Property.JournalId.ToString(), journalId);
            request.Filter(exp);
            var response = GetList<BillAllocation>(request);
            if (invoiceTypeId == (int)InvoiceType.Purchase || invoiceTypeId == (int)InvoiceType.PurchaseOrder)
                response.Result.ForEach(x =>
               {
                   x.BillType = "NewRef";
               });
            else
                response.Result.ForEach(x =>
                {
                    x.BillType = "AgstRef";
                });

            return response;
        }
        /// <summary>
        /// Returns a single Tax row matched on TaxGroupId, built on the request's existing filter
        /// in the same way as the list lookups.
        /// </summary>
        public SelectResponse<Tax> GetTaxAllocation(SelectRequest request, long taxGroupId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Tax.Property.TaxGroupId.ToString(), taxGroupId);
            request.Filter(exp);
            var response = GetSingle<Tax>(request);
            return response;
        }





        #region Payment
        /// <summary>
        /// Follows the same settings-to-filter flow as GetInvoices, with an added payment-type
        /// condition. Each payment then gets its ledger entries, and those in turn carry bill and
        /// bank allocations.
        /// </summary>
        public SelectResponse<List<Payment>> GetPayments(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            List<ServiceSetting> serviceSettings = settings as List<ServiceSetting>;
            string costCenters = serviceSettings.Where(s => s.SettingName == ServiceSettings.COSTCENTER.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string branches = serviceSettings.Where(s => s.SettingName == ServiceSettings.BRANCH.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string dateColumn = serviceSettings.Where(s => s.SettingName == ServiceSettings.DATECOLUMN.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string includeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.INCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string excludeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.EXCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string paymentStatus = serviceSettings.Where(s => s.SettingName == ServiceSettings.PAYMENTSTATUS.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string paymentType = serviceSettings.Where(s => s.SettingName == ServiceSettings.PAYMENTTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();

            // "Payment" maps to 2 and any other text to 1, so "PAYMENT" also gives 1 because the
            // comparison is case-sensitive. The value is only used when the payment-type setting
            // is non-empty.
            int payMethod = (paymentType == "Payment" ? 2 : 1);
            Exp exp = Exp.Empty;
            if (!string.IsNullOrEmpty(costCenters))
                exp &= Exp.In(Payment.Property.CostCenter.ToString(), costCenters.Split(','));

            if (!string.IsNullOrEmpty(branches))
                exp &= Exp.In(Payment.Property.BranchName.ToString(), branches.Split(','));

            if (!string.IsNullOrEmpty(dateColumn))
                exp &= Exp.Between(Payment.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            if (!string.IsNullOrEmpty(includeVoucherTypes))
                exp &= Exp.In(Payment.Property.VoucherTypeName.ToString(), includeVoucherTypes.Split(','));

            if (!string.IsNullOrEmpty(excludeVoucherTypes))
                exp &= !Exp.In(Payment.Property.VoucherTypeName.ToString(), excludeVoucherTypes.Split(','));

            if (!string.IsNullOrEmpty(paymentType))
                exp &= Exp.Eq(Payment.Property.PaymentTypeId.ToString(), payMethod);

            request.Filter(exp);
            var response = GetList<Payment>(request);


            var _addressmanager = DependencyConfig.Resolve<IAddressManager>();
            response.Result.ForEach(x =>
            {
                // PaymentTypeId decides the sign and flags of the loaded entries.
                x.LedgerEntries = this.GetPaymentLedgerEntries(request, x.VoucherId, x.PaymentTypeId).Result;
            });
            return response;
        }

        /// <summary>
        /// Loads one payment's ledger lines and marks every line as the party ledger. For the
        /// Payment type, amounts are negated and deemed positive is "Yes"; otherwise the sign stays
        /// and deemed positive is "No".
        /// </summary>
        public SelectResponse<List<PaymentLedgerEntry>> GetPaymentLedgerEntries(SelectRequest request, long paymentId, int paymentType)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(PaymentLedgerEntry.Property.PaymentId.ToString(), paymentId);
            request.Filter(exp);
            var response = GetList<PaymentLedgerEntry>(request);

            if (paymentType == (int)PaymentType.Payment)
                response.Result.ForEach(x =>
                {
                    x.Amount = -1 * x.Amount;
                    x.IsPartyLedger = "Yes";
                    x.IsDeemedPositive = "Yes";
                });
            else
                response.Result.ForEach(x =>
                {
                    x.IsPartyLedger = "Yes";
                    x.IsDeemedPositive = "No";
                });

            response.Result.ForEach(c =>
            {
                // Both lookups run on the request whose filter was extended above, and each one
                // adds its own PaymentId condition to it.
                c.BillAllocations = this.GetPaymentBillAllocations(request, c.PaymentId, paymentType).Result;
                c.BankAllocations = this.GetPaymentBankAllocations(request, c.PaymentId, paymentType).Result;
            });

            return response;
        }

        ///<summary>
        ///Get balance bill to bill allocation
        ///</summary>
        public SelectResponse<List<PaymentBillAllocation>> GetPaymentBillAllocations(SelectRequest request, long paymentId, int paymentType)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(PaymentBillAllocation.Property.PaymentId.ToString(), paymentId);
            request.Filter(exp);
            var response = GetList<PaymentBillAllocation>(request);
            // Every allocation is marked "AgstRef", whatever paymentType is.
            response.Result.ForEach(x =>
            {
                x.BillType = "AgstRef";
            });

            return response;
        }

        public SelectResponse<List<PaymentBankAllocation>> GetPaymentBankAllocations(SelectRequest request, long paymentId, int paymentType)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(PaymentBankAllocation.Property.PaymentId.ToString(), paymentId);
            request.Filter(exp);
            var response = GetList<PaymentBankAllocation>(request);
            // Every bank allocation gets PaymentMode "TRANSACTED"; paymentType does not change it.
            response.Result.ForEach(x =>
            {
                x.PaymentMode = "TRANSACTED";
            });

            return response;
        }
        #endregion


        #region Journals
        /// <summary>
        /// Loads journals of the system journal type named Journals, filtered by the branch, date
        /// and voucher-type settings, with no cost-center filter. Ledger entries are then attached
        /// to each journal.
        /// </summary>
        public SelectResponse<List<Journal>> GetJournals(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            List<ServiceSetting> serviceSettings = settings as List<ServiceSetting>;
            string branches = serviceSettings.Where(s => s.SettingName == ServiceSettings.BRANCH.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string dateColumn = serviceSettings.Where(s => s.SettingName == ServiceSettings.DATECOLUMN.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string includeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.INCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string excludeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.EXCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();

            var _voucheManager = DependencyConfig.Resolve<Transact.Accounting.Managers.IVoucherManager>();
            // Fetched through the accounting voucher manager and blocked on with Result. Its
            // JournalTypeId is ANDed into the filter unconditionally further down.
            var journalType = _voucheManager.GetJournalTypesBySystemNameAsync(request, Transact.JournalTypes.Journals.ToString()).Result;

            Exp exp = Exp.Empty;

            if (!string.IsNullOrEmpty(branches))
                exp &= Exp.In(Journal.Property.BranchName.ToString(), branches.Split(','));

            if (!string.IsNullOrEmpty(dateColumn))
                exp &= Exp.Between(Journal.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            if (!string.IsNullOrEmpty(includeVoucherTypes))
                exp &= Exp.In(Journal.Property.VoucherTypeName.ToString(), includeVoucherTypes.Split(','));

            if (!string.IsNullOrEmpty(excludeVoucherTypes))
                exp &= !Exp.In(Journal.Property.VoucherTypeName.ToString(), excludeVoucherTypes.Split(','));

            exp &= Exp.Eq(Journal.Property.JournalTypeId.ToString(), journalType.Result.JournalTypeId);
            request.Filter(exp);
            var response = GetList<Journal>(request);

            response.Result.ForEach(x =>
            {
                // Invoice type 0 is passed, so the ledger and bill-allocation flags follow
                // whichever branch 0 falls into in GetLedgerEntries and GetBillAllocations.
                x.LedgerEntries = this.GetLedgerEntries(request, x.VoucherId, 0).Result;
            });
            return response;
        }
        #endregion

        #region Dc
        /// <summary>
        /// Loads Dc records with the same cost-center, branch, date and voucher-type filters used
        /// for invoices. It then attaches inventory entries to one of two lists on each record,
        /// chosen by its DcTypeId.
        /// </summary>
        public SelectResponse<List<Dc>> GetDcs(SelectRequest request, object settings, DateTime lastSyncDate)
        {
            List<ServiceSetting> serviceSettings = settings as List<ServiceSetting>;
            string costCenters = serviceSettings.Where(s => s.SettingName == ServiceSettings.COSTCENTER.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string branches = serviceSettings.Where(s => s.SettingName == ServiceSettings.BRANCH.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string dateColumn = serviceSettings.Where(s => s.SettingName == ServiceSettings.DATECOLUMN.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string includeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.INCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();
            string excludeVoucherTypes = serviceSettings.Where(s => s.SettingName == ServiceSettings.EXCLUDEVOUCHERTYPE.ToString()).Select(s => s.SettingValue).FirstOrDefault();

            Exp exp = Exp.Empty;
            if (!string.IsNullOrEmpty(costCenters))
                exp &= Exp.In(Dc.Property.CostCenter.ToString(), costCenters.Split(','));

            if (!string.IsNullOrEmpty(branches))
                exp &= Exp.In(Dc.Property.BranchName.ToString(), branches.Split(','));

            if (!string.IsNullOrEmpty(dateColumn))
                exp &= Exp.Between(Dc.Property.LastUpdatedDate.ToString(), lastSyncDate, DateTime.Now);

            if (!string.IsNullOrEmpty(includeVoucherTypes))
                exp &= Exp.In(Dc.Property.VoucherTypeName.ToString(), includeVoucherTypes.Split(','));

            if (!string.IsNullOrEmpty(excludeVoucherTypes))
                exp &= !Exp.In(Dc.Property.VoucherTypeName.ToString(), excludeVoucherTypes.Split(','));

            var dcTypeId = (int)DcType.INWARD + "," + (int)DcType.OUTWARD;
            request.Filter(exp);
            var response = GetList<Dc>(request);

            response.Result.ForEach(x =>
            {
                // INWARD records fill InventoryEntriesIn and leave InventoryEntriesOut null. Any
                // other type, OUTWARD or not, fills InventoryEntriesOut instead. Only one of the
                // two lookups runs per record.
                x.InventoryEntriesIn = (x.DcTypeId == (int)DcType.INWARD ? this.GetDcInventoryEntries(request, x.VoucherId, x.DcTypeId).Result : null);
                x.InventoryEntriesOut = (x.DcTypeId != (int)DcType.INWARD ? this.GetDcInventoryEntries(request, x.VoucherId, x.DcTypeId).Result : null);
            });

            return response;
        }


        /// <summary>
        /// Loads one Dc's inventory lines and gives each line a fresh BatchAllocation built from
        /// its own fields.
        /// </summary>
        public SelectResponse<List<DcInventoryEntry>> GetDcInventoryEntries(SelectRequest request, long dcId, int dcTypeId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(DcInventoryEntry.Property.DcId.ToString(), dcId);
            request.Filter(exp);
            var response = GetList<DcInventoryEntry>(request);

            response.Result.ForEach(c =>
            {
                c.BatchAllocations = new Galmelio.Transact.Integrations.Infos.BatchAllocation();
                // Quantity comes from In_Quantity for INWARD and from Out_Quantity for every other
                // type, and Amount is copied unchanged. For example, an inward line with
                // In_Quantity 5 and Amount 500 gets 5 and 500.
                c.BatchAllocations.Quantity = dcTypeId == (int)DcType.INWARD ? c.In_Quantity : c.Out_Quantity;
                c.BatchAllocations.Amount = c.Amount;
            });

            return response;
        }
        /// <summary>
        /// Works like GetBatchAllocations, but takes the invoice type as text and flips amount
        /// signs for purchases and sales.
        /// </summary>
        public SelectResponse<List<BatchAllocation>> GetDcBatchAllocations(SelectRequest request, long invoiceItemId, string invoiceType)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(BatchAllocation.Property.InvoiceItemId.ToString(), invoiceItemId);
            exp &= !Exp.Eq(LedgerEntry.Property.UnitPrice.ToString(), 0);
            request.Filter(exp);
            var response = GetList<BatchAllocation>(request);

            // The text is compared with the enum member names using case-sensitive equality, so
            // "Purchase" turns 200 into -200 while "purchase" leaves it at 200.
            if (invoiceType == Transact.Invoices.Enums.InvoiceType.Purchase.ToString() || invoiceType == Transact.Invoices.Enums.InvoiceType.Sales.ToString())
                response.Result.ForEach(x => x.Amount = -1 * x.Amount);

            return response;
        }
        #endregion 
    }
}
