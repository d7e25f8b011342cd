/*
 * Reads journals by id, number, reference, remote id or date range. It also saves a journal's
 * entry lines with their allocations, keeps the journal types table in step with JournalTypes, and
 * renders the voucher print. Each single-row lookup ANDs one equality onto the request's existing
 * filter and returns GetSingleAsync's result, so the caller's SelectRequest stays narrowed
 * afterwards. SaveVoucherAsync and RefreshTypesAsync run inside a transaction, which they commit
 * or roll back only when they started it themselves. The single-statement updates go straight
 * through _repository.ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Accounting.Managers
{
    /// <summary>
    /// Journal reads, journal types, the saving of a journal's entry lines and the voucher print.
    /// </summary>
    internal partial class VoucherManager
    {
        #region Journals

        /// <summary>
        /// Same result as the JournalId overload of GetJournalAsync, which it calls.
        /// </summary>
        public async Task<SelectResponse<Journal>> GetJournalDataAsync(SelectRequest sRequest, long JournalId)
        {
            return await GetJournalAsync(sRequest, JournalId);
        }

        /// <summary>
        /// The JournalId equality is added to whatever filter the caller set, so a branch or status
        /// filter already on the request still applies.
        /// </summary>
        public async Task<SelectResponse<Journal>> GetJournalAsync(SelectRequest request, long JournalId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Journal.Property.JournalId.ToString(), JournalId);
            request.Filter(exp);
            return await GetSingleAsync<Journal>(request);
        }

        /// <summary>
        /// Overload resolution picks this one for a string argument and the JournalId one for a
        /// long.
        /// </summary>
        public async Task<SelectResponse<Journal>> GetJournalAsync(SelectRequest request, string JournalNo)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Journal.Property.JournalNo.ToString(), JournalNo);
            request.Filter(exp);
            return await GetSingleAsync<Journal>(request);
        }

        public async Task<SelectResponse<Journal>> GetJournalByRefNoAsync(SelectRequest request, string RefNo)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Journal.Property.RefNo.ToString(), RefNo);
            request.Filter(exp);
            return await GetSingleAsync<Journal>(request);
        }

        /// <summary>
        /// RefId is compared as a string, so a caller that holds it as a number must convert it
        /// first.
        /// </summary>
        public async Task<SelectResponse<Journal>> GetJournalByRefIdAsync(SelectRequest request, string RefId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Journal.Property.RefId.ToString(), RefId);
            request.Filter(exp);
            return await GetSingleAsync<Journal>(request);
        }

        public async Task<SelectResponse<Journal>> GetJournalByRemoteIdAsync(SelectRequest request, string RemoteId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Journal.Property.RemoteId.ToString(), RemoteId);
            request.Filter(exp);
            return await GetSingleAsync<Journal>(request);
        }

        /// <summary>
        /// Only the request's own filter applies; nothing is added here.
        /// </summary>
        public async Task<SelectResponse<List<Journal>>> GetJournalsAsync(SelectRequest request)
        {
            return await GetListAsync<Journal>(request);
        }

        /// <summary>
        /// Journals dated within the range; a LedgerId other than 0 keeps those whose first or second
        /// ledger it is.
        /// </summary>
        public async Task<SelectResponse<List<Journal>>> GetJournalsAsync(SelectRequest request, DateTime FromDate, DateTime ToDate, long LedgerId)
        {
            // Both bounds are inclusive, so a journal dated exactly FromDate or exactly ToDate is
            // kept.
            var exp = request.Filter();
            exp &= Exp.Ge(Journal.Property.JournalDate.ToString(), FromDate);
            exp &= Exp.Le(Journal.Property.JournalDate.ToString(), ToDate);
            // The two ledger tests form one OR group that is ANDed onto the date range. A journal
            // must match the dates and also carry the ledger on either side.
            if (LedgerId != 0)
                exp &= Exp.Or(Exp.Eq(Journal.Property.FirstLedgerId.ToString(), LedgerId), Exp.Eq(Journal.Property.SecondLedgerId.ToString(), LedgerId));
            request.Filter(exp);
            return await GetListAsync<Journal>(request);
        }

        public async Task<ActionResponse<Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries)
        {
            return await SaveJournalAsync(request, obj, JournalEntries, false);
        }

        public async Task<ActionResponse<Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj)
        {
            // A null JournalEntries on the request becomes an empty list, so the save goes ahead
            // with no lines instead of failing on null.
            return await SaveJournalAsync(request, obj, obj.JournalEntries ?? new List<Requests.JournalEntry>(), false);
        }

        /// <summary>
        /// Writes the voucher row of the journal obj.JournalId when it has none, then its entry lines, each with its allocations. A line with
        /// a JournalEntryId is updated, one without is added. For a voucher entry the lines given are
        /// the whole voucher, so the journal's other lines are removed.
        /// </summary>
        public async Task<ActionResponse<Journal>> SaveVoucherAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry)
        {
            // All writes below share one transaction. StartedLocal tells whether this call opened
            // it; when a caller's transaction is already running, this method neither commits nor
            // rolls back and leaves that to the caller.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    var selectRequest = SelectRequest.FromRequest(request);
                    // The journal row must already exist. Only its InstalledAppId is used, to
                    // stamp a newly created voucher row.
                    var journal = await _repository.GetAsync<JournalEntity>(selectRequest, obj.JournalId);
                    if (journal == null)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Journal>.CreateErrorResponse("417", "Journal Not Found.");
                    }
                    // The voucher shares its key with the journal: its callers read and stage it by the journal's id.
                    if (await _repository.GetAsync<VoucherEntity>(selectRequest, obj.JournalId) == null)
                    {
                        // __IsNewEntity marks an insert with a key set in advance. A voucher row
                        // that already exists is left as it is.
                        var voucher = await _repository.SaveAsync<VoucherEntity>(request, new VoucherEntity { __IsNewEntity = true, __Id = obj.JournalId, InstalledAppId = journal.InstalledAppId });
                        if (voucher.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Journal>.CreateErrorResponse("417", voucher.Message);
                        }
                    }
                    // Holds the ids of every line written in this call, new or updated. The
                    // voucher-entry delete below keeps exactly these lines.
                    var savedIds = new List<long>();
                    // index counts lines from 1 in input order and is the fallback EntryIndex.
                    // Lines given with EntryIndex 0, 5, 0 are stored as 1, 5, 3.
                    int index = 0;
                    foreach (var entry in JournalEntries ?? new List<Requests.JournalEntry>())
                    {
                        index++;
                        // A JournalEntryId that finds no row also falls through to a new entity,
                        // so a stale id inserts a fresh line instead of failing.
                        var entity = entry.JournalEntryId != 0 ? await _repository.GetAsync<JournalEntryEntity>(selectRequest, entry.JournalEntryId) : null;
                        entity ??= new JournalEntryEntity { __IsNewEntity = true };
                        // Every field is assigned from the request, zero and null values included,
                        // so fields an entry leaves out are cleared. JournalId is forced to this
                        // journal, so a line that belonged to another journal moves here.
                        entity.JournalId = obj.JournalId;
                        entity.LedgerId = entry.LedgerId;
                        entity.Debit = entry.Debit;
                        entity.Credit = entry.Credit;
                        entity.CanInclude = entry.CanInclude;
                        entity.Description = entry.Description;
                        entity.ContactId = entry.ContactId;
                        entity.RefNo = entry.RefNo;
                        entity.TaxGroupId = entry.TaxGroupId;
                        entity.EntryIndex = entry.EntryIndex != 0 ? entry.EntryIndex : index;
                        entity.PaymentModeId = entry.PaymentModeId;
                        entity.RefDate = entry.RefDate;
                        entity.ChequeNo = entry.ChequeNo;
                        entity.ChequeDate = entry.ChequeDate;
                        entity.BankId = entry.BankId;
                        entity.BankBranch = entry.BankBranch;
                        entity.PaymentSettingTypeId = entry.PaymentSettingTypeId;
                        entity.ReconcileNo = entry.ReconcileNo;
                        entity.ReconcileDate = entry.ReconcileDate;
                        // When the line gives InstalledAppId 0, it takes the journal request's
                        // InstalledAppId.
                        entity.InstalledAppId = entry.InstalledAppId != 0 ? entry.InstalledAppId : obj.InstalledAppId;
                        // statusid is set to 1 on every save, updates of existing lines included.
                        entity.statusid = 1;
                        var saved = await _repository.SaveAsync<JournalEntryEntity>(request, entity);
                        if (saved.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse<Journal>.CreateErrorResponse("417", saved.Message);
                        }
                        // The saved id is taken from the repository's result, so a newly inserted
                        // line contributes its generated key.
                        savedIds.Add(saved.Result.__Id);
                        if (entry.JournalAllocations != null && entry.JournalAllocations.Count > 0)
                        {
                            foreach (var alloc in entry.JournalAllocations)
                            {
                                // Allocations are tied to this journal and to the line just saved,
                                // through the saved id. An allocation with LedgerId 0 inherits the
                                // line's ledger.
                                alloc.JournalId = obj.JournalId;
                                alloc.JournalEntryId = saved.Result.__Id;
                                if (alloc.LedgerId == 0) alloc.LedgerId = entry.LedgerId;
                            }
                            // A failure here or at any earlier step rolls back every line already
                            // saved in this call, provided the transaction was started locally.
                            var allocs = await SaveJournalAllocationsAsync(request, entry.JournalAllocations);
                            if (allocs.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                                return ActionResponse<Journal>.CreateErrorResponse("417", allocs.Message);
                            }
                        }
                    }
                    if (isVoucherEntry)
                    {
                        // With saved ids 10 and 12, every other line of the journal is deleted.
                        // With no lines given, the AND clause is dropped and all of the journal's
                        // lines are deleted. ANY(@keep) compares journalentryid against the id
                        // array passed as a single parameter.
                        var delete = "DELETE FROM galmeliotransact_journalentries WHERE journalid = @journalid" + (savedIds.Count > 0 ? " AND NOT (journalentryid = ANY(@keep))" : "");
                        await _dbContext.ExecuteAsync(GetConnectionAsync(request), delete, Unibase.Data.Enums.InstructionType.Text,
                            new List<Parameter> { new Parameter("@journalid", obj.JournalId), new Parameter("@keep", savedIds.ToArray()) });
                    }
                    // The journal is read again after the commit, so the response reflects what
                    // was stored.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    var info = await GetJournalAsync(SelectRequest.FromRequest(request), obj.JournalId);
                    return ActionResponse<Journal>.CreateSuccessResponse("Voucher Saved Successfully", info.Result);
                }
                catch (Exception ex)
                {
                    // Any exception inside the block rolls back a locally started transaction. The
                    // caller receives a 417 error response rather than a thrown exception.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Journal>.CreateErrorResponse("417", ex.Message);
                }
            }
        }

        public async Task<ActionResponse<Journal>> SaveVoucherNewAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry)
        {
            // Behaves exactly as SaveVoucherAsync with the same arguments.
            return await SaveVoucherAsync(request, obj, JournalEntries, isVoucherEntry);
        }

        public async Task<ActionResponse<Journal>> UpdateJournalNumberAsync(ActionRequest request, Requests.Journal obj)
        {
            // Writes only journalno on the one journal row, then returns the journal as read
            // again.
            var update = new Update("galmeliotransact_journals").Value("journalno", obj.JournalNo).Where(Exp.Eq("journalid", obj.JournalId));
            var result = await _repository.ExecuteAsync(request, update);
            if (result.Status == ResponseStatus.Error)
                return ActionResponse<Journal>.CreateErrorResponse("417", result.Message);
            var info = await GetJournalAsync(SelectRequest.FromRequest(request), obj.JournalId);
            return ActionResponse<Journal>.CreateSuccessResponse("Journal Number Updated Successfully", info.Result);
        }

        public async Task<ActionResponse> VouchersAndReceiptSystemlockAsync(ActionRequest request, long JournalId, bool IsSystemLock)
        {
            // Sets issystemlock to the given flag, which either locks or unlocks. The repository's
            // response is returned as it is, and the journal is not read again.
            var update = new Update("galmeliotransact_journals").Value("issystemlock", IsSystemLock).Where(Exp.Eq("journalid", JournalId));
            return await _repository.ExecuteAsync(request, update);
        }

        /// <summary>
        /// The recurring settings of the journal (its galmeliotransact_recurjournals row), as a table.
        /// </summary>
        public async Task<SelectResponse> GetJournalRecuuringDetailsByIdAsync(SelectRequest sRequest, long JournalId)
        {
            // The row is matched on recurjournalid using the journal's id. All columns come back
            // as a raw DataTable rather than a typed object.
            var select = new Select("galmeliotransact_recurjournals").AllColumns().Where("recurjournalid", JournalId);
            var dt = await GetDataTableAsync(sRequest, select);
            return SelectResponse.CreateSuccessResponse("Success", dt);
        }

        /// <summary>
        /// Reconciles the entries: each entry (by JournalEntryId, else by journal and ledger) gets the
        /// reconcile number and date given.
        /// </summary>
        public async Task<ActionResponse<JournalEntry>> SaveReconcileAsync(ActionRequest request, List<Requests.JournalEntry> Reconcilelist)
        {
            // No transaction is opened here. An error returns at once, after the earlier entries
            // have already been written; an empty list succeeds without any update.
            foreach (var entry in Reconcilelist)
            {
                var update = new Update("galmeliotransact_journalentries").Value("reconcileno", entry.ReconcileNo).Value("reconciledate", entry.ReconcileDate);
                // Without a JournalEntryId, every line of that journal on that ledger gets the
                // same reconcile number and date.
                if (entry.JournalEntryId != 0) update.Where(Exp.Eq("journalentryid", entry.JournalEntryId));
                else update.Where(Exp.Eq("journalid", entry.JournalId) & Exp.Eq("ledgerid", entry.LedgerId));
                var result = await _repository.ExecuteAsync(request, update);
                if (result.Status == ResponseStatus.Error)
                    return ActionResponse<JournalEntry>.CreateErrorResponse("417", result.Message);
            }
            return ActionResponse<JournalEntry>.CreateSuccessResponse("Reconcile saved successfully.");
        }

        #endregion

        #region Allocations and voucher items

        /// <summary>
        /// Saves every allocation, then recomputes once the paid amount of each allocation they
        /// settle.
        /// </summary>
        public async Task<ActionResponse<JournalAlloc>> SaveJournalAllocationsNewAsync(ActionRequest request, List<Requests.JournalAlloc> jAllocs)
        {
            var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
            var result = ActionResponse<JournalAlloc>.CreateSuccessResponse("saved successfully");
            // Allocations are saved in order. The first failed save is returned at once, and the
            // paid-amount refresh below does not run.
            foreach (var alloc in jAllocs)
            {
                result = await SaveJournalAllocAsync(request, alloc);
                if (result.Status == ResponseStatus.Error) return result;
            }
            // Allocations with RefAllocId 0 are skipped and duplicates collapse to their first.
            // For RefAllocIds 7, 7 and 9, the refresh runs twice: once for 7, using the first
            // allocation's JournalId, and once for 9.
            foreach (var alloc in jAllocs.Where(a => a.RefAllocId != 0).GroupBy(a => a.RefAllocId).Select(g => g.First()))
                await paymentManager._RefreshPaidAmountAsync(request, alloc.RefAllocId, alloc.JournalId);
            return result;
        }

        /// <summary>
        /// The lines of the voucher (journal) VoucherId, of the contact when one is given; EntryType
        /// "debit"/"dr" or "credit"/"cr" keeps the lines on that side.
        /// </summary>
        public async Task<SelectResponse<List<VoucherItem>>> VoucherItemsAsync(SelectRequest srequest, long VoucherId, long ContactId, string EntryType)
        {
            // Every line of journal VoucherId is read, then filtered in memory.
            var entries = await GetJournalEntriesAsync(srequest, VoucherId);
            var items = new List<VoucherItem>();
            foreach (var entry in entries.Result ?? new List<JournalEntry>())
            {
                // A ContactId of 0 keeps the lines of every contact.
                if (ContactId != 0 && entry.ContactId != ContactId) continue;
                // EntryType is compared without regard to case. Null, empty or any other value
                // keeps both sides. A line with both Debit and Credit non-zero passes either
                // filter.
                var type = (EntryType ?? string.Empty).ToLower();
                if ((type == "debit" || type == "dr") && entry.Debit == 0) continue;
                if ((type == "credit" || type == "cr") && entry.Credit == 0) continue;
                // Any non-zero Debit makes the item Dr with the Debit as its Amount. Only a zero
                // Debit makes it Cr with the Credit as its Amount.
                items.Add(new VoucherItem
                {
                    JournalId = entry.JournalId,
                    JournalEntryId = entry.JournalEntryId,
                    ContactId = entry.ContactId,
                    LedgerId = entry.LedgerId,
                    LedgerName = entry.LedgerName,
                    Description = entry.Description,
                    Debit = entry.Debit,
                    Credit = entry.Credit,
                    Amount = entry.Debit != 0 ? entry.Debit : entry.Credit,
                    TransactonType = entry.Debit != 0 ? "Dr" : "Cr"
                });
            }
            // TotalRecords counts the filtered items, not all of the journal's lines.
            return new SelectResponse<List<VoucherItem>> { Result = items, TotalRecords = items.Count };
        }

        #endregion

        #region Journal types

        public async Task<SelectResponse<List<JournalType>>> GetJournalTypesAsync(SelectRequest request)
        {
            return await GetListAsync<JournalType>(request);
        }

        /// <summary>
        /// GetPaymentModeJournalTypeAsync passes the string form of a JournalTypes key here as the
        /// system name.
        /// </summary>
        public async Task<SelectResponse<JournalType>> GetJournalTypeBySystemNameAsync(SelectRequest request, string systemname)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalType.Property.SystemName.ToString(), systemname);
            request.Filter(exp);
            return await GetSingleAsync<JournalType>(request);
        }

        /// <summary>
        /// The UniqueId argument is matched against SystemName, through the method above.
        /// </summary>
        public async Task<SelectResponse<JournalType>> GetJournalTypesBySystemNameAsync(SelectRequest request, string UniqueId)
        {
            return await GetJournalTypeBySystemNameAsync(request, UniqueId);
        }

        public async Task<SelectResponse<JournalType>> GetJournalTypeByJournalTypeIdAsync(SelectRequest request, int journalTypeId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalType.Property.JournalTypeId.ToString(), journalTypeId);
            request.Filter(exp);
            return await GetSingleAsync<JournalType>(request);
        }

        /// <summary>
        /// The journal type of a payment mode on the receipt side (PaymentType.Receipt) or the
        /// payment side.
        /// </summary>
        public async Task<SelectResponse<JournalType>> GetPaymentModeJournalTypeAsync(SelectRequest srequest, int paymentModeId, int paymentTypeId)
        {
            // Any paymentTypeId other than Receipt selects the payment-side key.
            bool receipt = paymentTypeId == (int)PaymentType.Receipt;
            Unibase.Platform.Keys.UniqueKey key;
            // For example, mode Cheque with a receipt type picks JournalTypes.ChequeReceipt, and
            // that key's ToString is the system name looked up.
            switch ((PaymentMode)paymentModeId)
            {
                case PaymentMode.Cash: key = receipt ? JournalTypes.CashReceipt : JournalTypes.CashPayment; break;
                case PaymentMode.Cheque: key = receipt ? JournalTypes.ChequeReceipt : JournalTypes.ChequePayment; break;
                case PaymentMode.Online: key = receipt ? JournalTypes.OnlineReceipt : JournalTypes.OnlinePayment; break;
                case PaymentMode.Neft: key = receipt ? JournalTypes.NeftReceipt : JournalTypes.NeftPayment; break;
                case PaymentMode.Rtgs: key = receipt ? JournalTypes.RtgsReceipt : JournalTypes.RtgsPayment; break;
                case PaymentMode.FundTransfer: key = receipt ? JournalTypes.FundTransferReceipt : JournalTypes.FundTransferPayment; break;
                case PaymentMode.Adjustment: key = receipt ? JournalTypes.ReceiptAdjustment : JournalTypes.PaymentAdjustment; break;
                case PaymentMode.Upi: key = receipt ? JournalTypes.UPIReceipt : JournalTypes.UPIPayments; break;
                case PaymentMode.Cards: key = receipt ? JournalTypes.CardReceipt : JournalTypes.CardPayment; break;
                case PaymentMode.MultiplePayments: key = receipt ? JournalTypes.MultipleReceipts : JournalTypes.MultiplePayments; break;
                // A mode value outside the listed cases returns an error without querying.
                default: return SelectResponse<JournalType>.CreateErrorResponse("1", "Unknown payment mode " + paymentModeId);
            }
            return await GetJournalTypeBySystemNameAsync(srequest, key.ToString());
        }

        /// <summary>
        /// Writes every journal type of JournalTypes: a type whose system name is stored gets its name
        /// again, a missing one is added. The name is the key's, but for the types the payment settings
        /// tell apart by name, which get the names they compare.
        /// </summary>
        public async Task<ActionResponse> RefreshTypesAsync(ActionRequest request)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);
                var names = new Dictionary<string, string> { { "CashReceipt", "Cash Receipt" }, { "CashPayment", "Cash Payment" }, { "ReceiptAdjustment", "Adjustment Receipt" }, { "PaymentAdjustment", "Adjustment Payment" } };
                // Reflection reads every public static field of JournalTypes, so a key added there
                // is written on the next refresh without any change here.
                foreach (var field in typeof(JournalTypes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                {
                    var key = (Unibase.Platform.Keys.UniqueKey)field.GetValue(null);
                    // GetValueOrDefault falls back to the key's own Name. CashReceipt is stored as
                    // "Cash Receipt", while any key not in the dictionary is stored under its Name
                    // unchanged.
                    string name = names.GetValueOrDefault(key.Name, key.Name);
                    var select = new Select("galmeliotransact_journaltypes").Columns("journaltypeid").Where("systemname", key.ToString());
                    var dt = await GetDataTableAsync(srequest, select);
                    ActionResponse result;
                    // An existing row, matched on the key's string form, gets only its name
                    // rewritten; statusid is set only on insert.
                    if (dt.Rows.Count > 0)
                        result = await _repository.ExecuteAsync(request, new Update("galmeliotransact_journaltypes").Value("journaltypename", name).Where(Exp.Eq("systemname", key.ToString())));
                    else
                    {
                        // IsIdentity lets the database generate journaltypeid for the new row.
                        var options = new EntityOptions { IsNewEntity = true, IsIdentity = true, TableName = "galmeliotransact_journaltypes", PkColumn = "journaltypeid" };
                        result = await _repository.SaveAsync(request, options, new Dictionary<string, object> { { "journaltypename", name }, { "systemname", key.ToString() }, { "statusid", 1 } });
                    }
                    // The first failure rolls back a locally started transaction and stops, so no
                    // partial refresh is committed.
                    if (result.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("417", result.Message);
                    }
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("JournalTypes Refreshed Successfully");
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// The voucher print of journal Id: the first template of the vouchers template provider,
        /// filled with the journal's lines of the user's branch, once per copy item.
        /// </summary>
        public async Task<SelectResponse<PrintTemplate>> GetVouchersHtmlAsync(SelectRequest request, long Id)
        {
            var templateManager = DependencyConfig.Resolve<ITemplateManager>();
            // The string form of the Vouchers template provider key selects the templates, and
            // only the first one returned is used.
            var templates = await templateManager.GetTemplatesAsync(SelectRequest.FromRequest(request), Galmelio.Transact.TemplateProviders.Vouchers.ToString());
            var template = templates.Result?.FirstOrDefault();
            if (template == null)
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
            // branchId is 0 when the identity has no settings. Otherwise the user's branchid
            // setting is passed on with the journal id.
            long branchId = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting<long>("branchid"));
            var dt = await FetchJournalDetailsAsync(request, Id, branchId);
            // No rows, whether because the journal is missing or because none of its lines match
            // the branch, ends with "Voucher Not Found".
            if (dt.Rows.Count == 0)
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Voucher Not Found");
            var helper = new TemplateHelper(_dbContext);
            // The template text is URL-decoded before the journal rows are merged into it.
            var html = await ProcessTemplateAsync(request, helper, System.Web.HttpUtility.UrlDecode(template.TemplateText), dt);
            html = await GetMultiTemplateTextAsync(request, templateManager, template.TemplateId, html);
            // PkId carries the journal id, so the caller can tie the print back to its voucher.
            return SelectResponse<PrintTemplate>.CreateSuccessResponse("Success", new PrintTemplate { PrintHTML = html, PkId = Id });
        }

        #endregion
    }
}
