/*
 * Posts a payment form as an accounting voucher inside one request transaction. It reads the
 * journal and payment parameters from the form's doc parameters, picks the party ledger from the
 * payment direction, and spreads the received total over the contact's pending dues, keeping any
 * remainder as an advance. Allocations sent by the form are merged in, and each one is checked
 * against the amount still open on the allocation it settles. It then builds the payment-mode
 * lines, a party line that carries the allocations, and discount, penalty and TDS lines, and saves
 * them as one voucher. Finally it may assign a series journal number, moves the linked order
 * adjustment to a new stage, and commits.
 */
using Galmelio.Transact.Payments;
using Galmelio.Transact.Payments.Infos;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Data.Expressions;
using Unibase.Platform.Keys;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Dependency;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Enums;
using System.Linq;
using Galmelio.Transact.Wallets.Managers;
using Galmelio.Transact.Accounting.Enums;
using Journal = Galmelio.Transact.Accounting.Requests.Journal;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using JournalEntryInfo = Galmelio.Transact.Accounting.Infos.JournalEntry;

namespace Galmelio.Transact.Payments.ActionProviders {
    /// <summary>
    /// Form action provider registered under Actions.VlogPayment and offered in the Payments app
    /// through AppliedApps; all of its work happens in ExecuteAsync.
    /// </summary>
    public class VlogPaymentActionProvider : BaseFormActionProvider, IFormActionProvider {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.VlogPaymentActionProvider";
        public string FormActionName => "VlogPayments";
        public string Description => "VlogPayment ActionProvider";
        public UniqueKey UniqueId => Actions.VlogPayment;
        public int ActionType => 2;
        /// <summary>
        /// Returns a success response holding the original request object and the default primary
        /// key, or an error response coded "417", "1" or "error"; any exception is caught below and
        /// returned with code "1".
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject) {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // Commit and rollback further down are guarded by StartedLocal, so they run only when
            // this scope reports that it began the transaction.
            using (var requestTrans = await request.BeginTransactionAsync()) {
                try {
                    // This select request is shared by every read below, including the
                    // journal-entry filter applied on edit.
                    var srequest = SelectRequest.FromRequest(request);
                    var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                    var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                    // The request object is read as a dictionary, so the keys DocParameters,
                    // RequestObj, isNew, PaymentEntries, Wallets, Dues, orderadjustmentid and
                    // adj_installedappid must be present; a missing key throws and the catch block
                    // returns it as an error.
                    IDictionary<string, dynamic> dictObj = obj;
                    List<DocParameter> docParameters = dictObj["DocParameters"];
                    IDictionary<string, dynamic> requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;
                    // Convert.ChangeType to Boolean accepts only "True" or "False", in any letter
                    // case, and throws on other text; the flag is used only in the integration
                    // branch below.
                    string isNew = Convert.ChangeType(requestObj["isNew"].ToString(), typeof(Boolean)).ToString();
                    bool isNewPayment=Convert.ToBoolean(isNew);
                    // The journal doc parameter is serialized to JSON and read back as a typed
                    // Journal request; if there is no journals entry, journalInfo is null and the
                    // access throws.
                    var journalInfo = docParameters.Find(x => x.DocType == "galmeliotransact_journals");
                    var jData = System.Text.Json.JsonSerializer.Serialize(journalInfo.Parameters);
                    var journalReq = JsonHelper.DeserializeJson<Journal>(jData);
                    var paymentInfo = docParameters.Find(x => x.DocType == "galmeliotransact_payments");

                    long journalId = journalReq.JournalId;
                    long firstLedgerId = journalReq.FirstLedgerId;
                    long secondLedgerId = journalReq.SecondLedgerId;
                    long contactId = journalReq.ContactId;
                    // A direct unboxing cast, so the stored value must already be a boxed long or
                    // an InvalidCastException is thrown.
                    long paymentId = (long)paymentInfo.Parameters["paymentid"];
                    int paymentModeId = Convert.ToInt32(paymentInfo.Parameters["paymentmodeid"]);
                    // Fixed value, used only for the payment-mode journal-type lookup in
                    // multiple-payment mode.
                    int paymentTypeId = 1;
                    // Enum.ToObject needs an integral value and yields a PaymentType even when the
                    // number matches no named member.
                    PaymentType paymentType = (PaymentType)Enum.ToObject(typeof(PaymentType), paymentInfo.Parameters["paymenttypeid"]);
                    int journaltypeid = journalReq.JournalTypeId;
                    string notes = "";
                    bool isPartyDebit = false;
                    long installedAppId  = journalReq.InstalledAppId;

                    // Only Outflow makes the party side the debit side of the journal; every other
                    // payment type treats the party as credited.
                    if (paymentType == PaymentType.Outflow)
                        isPartyDebit = true;
                    else
                        isPartyDebit = false;

                    // Example: with first ledger 10 and second ledger 20, an Outflow gives party
                    // ledger 20, and any other type gives party ledger 10.
                    long partyledgerid = isPartyDebit ? Convert.ToInt64(secondLedgerId) : Convert.ToInt64(firstLedgerId);
                    long settingledgerid = isPartyDebit ? Convert.ToInt64(firstLedgerId) : Convert.ToInt64(secondLedgerId);
                    // The branch id falls back to 0 when the identity has no settings, and it is
                    // used only for the series-setting ledger lookup.
                    long branchid = (srequest.Identity.Settings == null) ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);

                    List<JournalEntryInfo> oldPaymentJEntries= new List<JournalEntryInfo>();
                    // On edit (journalId nonzero) the journal's saved entries are loaded so that
                    // the rebuilt entries can carry their existing JournalEntryId values.
                    if (journalId != 0)
                    {
                        var exp = Exp.Eq(JournalEntryInfo.Property.JournalId.ToString(), journalId);
                        srequest.Filter(exp);
                        var oldPaymentJEntriesAsync = await GetListAsync<JournalEntryInfo>(srequest);
                        oldPaymentJEntries = oldPaymentJEntriesAsync.Result;
                    }
                    // PaymentEntries arrives as JSON text describing one or more payment lines; an
                    // empty list makes the index 0 reads below throw.
                    string data = Convert.ChangeType(requestObj["PaymentEntries"].ToString(), typeof(Object)).ToString();

                    List<JournalEntryInfo> journalEntryObj = new List<JournalEntryInfo>();
                    List<JournalEntryInfo> jEntryObj = JsonHelper.DeserializeJson<List<JournalEntryInfo>>(data);

                    // Nonzero discount, penalty and TDS ledgers on the first payment line win; a
                    // value of zero falls back to the account settings for this payment type.
                    long discountAccountId = jEntryObj[0].DiscountAccountId;
                    long penalityAccountId = jEntryObj[0].PenalityAccountId;
                    long tdsAccountId = jEntryObj[0].TDSAccountId;

                    long ledgerid = jEntryObj[0].LedgerId;
                    var accountSettings = await paymentManager.GetAccountSettingsByPaymentTypeAsync(srequest, (int)paymentType,0);
                    if (accountSettings.Result != null)
                    {
                        if (discountAccountId == 0)
                        {
                            var discountInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.Discount);
                            discountAccountId = discountInfo != null ? discountInfo.SettingLedgerId : 0;
                        }
                        if (penalityAccountId == 0)
                        {
                            var penalityInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.Penality);
                            penalityAccountId = penalityInfo != null ? penalityInfo.SettingLedgerId : 0;
                        }
                        if (tdsAccountId == 0)
                        {
                            var tdsInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.TDS);
                            tdsAccountId = tdsInfo != null ? tdsInfo.SettingLedgerId : 0;
                        }
                    }
                    // Id of the saved entry for this contact, so that on edit the party line
                    // reuses it.
                    long contactJournalEntryId = 0;
                    if (journalId != 0 && oldPaymentJEntries.Count > 0)
                    {
                        var oldjEntry = oldPaymentJEntries.Find(x => x.JournalId == journalId && x.ContactId == contactId);
                        contactJournalEntryId = oldjEntry != null ? oldjEntry.JournalEntryId : 0;
                    }

                    // Pending dues for the contact under this journal type, up to today's date in
                    // yyyy-MM-dd form.
                    var duesData = await paymentManager.GetPendingsAsync(srequest, contactId, 0, "", journaltypeid, 0, DateTime.Now.ToString("yyyy-MM-dd"), "Dues");
                    
                    var jAllocs = new List<JournalAlloc>();
                    // receiptamount starts at the journal total and is used up due by due.
                    decimal receiptamount = journalReq.TotalAmount;

                    if (duesData.Result.Count > 0)
                    {
                        foreach (var x in duesData.Result)
                        {
                            // Open balance is total minus adjusted minus clearance, and the amount
                            // applied is the smaller of that balance and what is left of the
                            // receipt. Example: a 1000 due with 300 adjusted and a receipt of 500
                            // gives balance 700 and an applied 500, which leaves a receipt of 0.
                            decimal Balance= x.JournalAlloc.TotalAmount - x.JournalAlloc.AdjustedAmount- x.JournalAlloc.ClearanceAmount;
                            decimal Adjustableamount=receiptamount>=Balance ? Balance:receiptamount;
                            // A zero amount still adds an allocation, and the loop goes on. It
                            // stops only when the amount turns negative, which happens when a due
                            // is over-adjusted or the receipt is negative.
                            if (Adjustableamount >= 0)
                            {
                                var Alloc = new JournalAlloc()
                                {
                                    JournalAllocId = x.JournalAlloc.JournalAllocId,
                                    AllocType = JournalAllocType.AdjustmentAlloc,
                                    AllocTypeId = (int)JournalAllocType.AdjustmentAlloc,
                                    JournalEntryId = x.JournalAlloc.JournalEntryId,
                                    Credit = Adjustableamount,
                                    Debit = 0,
                                    JournalId = x.JournalAlloc.JournalId,
                                    LedgerId = x.JournalAlloc.LedgerId,
                                    Notes = x.Notes,
                                    RefNo = x.RefNo,
                                    RefAllocId = x.JournalAlloc.RefAllocId,
                                    Discount = x.DiscountAmount,
                                    InstalledAppId=x.InstalledAppId
                                };
                                // Each applied amount is taken off the receipt, so later dues in
                                // the list order receive only what remains.
                                receiptamount -= Adjustableamount;
                                jAllocs.Add(Alloc);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                        // Any positive remainder becomes an advance allocation. Its ledger is
                        // replaced by the party ledger in the validation loop, because its credit
                        // is nonzero.
                        if (receiptamount > 0)
                        {
                            var AdvAlloc = new JournalAlloc()
                            {
                                JournalAllocId = 0,
                                JournalId = journalId,
                                LedgerId = journalReq.SecondLedgerId,
                                Credit = receiptamount,
                                Debit = 0,
                                AllocType = JournalAllocType.Advance,
                                AllocTypeId = (int)JournalAllocType.Advance,
                                RefAllocId = 0,
                                JournalEntryId=0,
                                InstalledAppId=journalReq.InstalledAppId
                            };
                            jAllocs.Add(AdvAlloc);
                        }

                    decimal discountAmt = 0;
                    decimal penaltyAmt = 0;
                    decimal tdsAmt = 0;

                    List<JournalAlloc> dueJAllocObj = new List<JournalAlloc>();
                    List<JournalAlloc> walletJAllocObj;
                    walletJAllocObj= new List<JournalAlloc>();
                    // Wallets and Dues each hold JSON text; an empty string keeps the empty list.
                    string walletControlData = Convert.ChangeType(requestObj["Wallets"].ToString(), typeof(Object)).ToString();
                    if (!string.IsNullOrEmpty(walletControlData))
                        walletJAllocObj = JsonHelper.DeserializeJson<List<JournalAlloc>>(walletControlData);
                    string dueControlData = Convert.ChangeType(requestObj["Dues"].ToString(), typeof(Object)).ToString();
                    if (!string.IsNullOrEmpty(dueControlData))
                        dueJAllocObj = JsonHelper.DeserializeJson<List<JournalAlloc>>(dueControlData);
                    // jAllocList is the same list object as jAllocs, so the form's due allocations
                    // are appended after the computed ones.
                    var jAllocList = jAllocs;
                    if(dueJAllocObj.Count!=0)
                    jAllocList.AddRange(dueJAllocObj);//View control allocations

                    // This loop totals the adjustments and checks every allocation that has an
                    // amount against the allocation it refers to.
                    foreach (var alloc in jAllocList)
                    {
                        // Zero lines are skipped here, including zero-amount dues from the loop
                        // above, but they stay in the list handed to the party entry.
                        if(alloc.Credit == 0 && alloc.Debit == 0)
                        {
                            continue;
                        }
                        // A positive Discount counts as discount, and a negative one counts as
                        // penalty by its absolute value. Example: Discount 20 adds 20 to
                        // discountAmt, while Discount -15 adds 15 to penaltyAmt.
                        if (alloc.Discount > 0)
                            discountAmt += alloc.Discount;
                        if (alloc.Discount < 0)
                            penaltyAmt += Math.Abs(alloc.Discount);
                        if (alloc.TDSAmount > 0)
                            tdsAmt += alloc.TDSAmount;

                        // Every allocation with an amount is rewritten to this journal, the party
                        // ledger and this app, whatever ledger it came with.
                        alloc.JournalId = journalId;
                        alloc.LedgerId = partyledgerid;
                        alloc.InstalledAppId = installedAppId;
                        // Loads the allocation being settled; when its Result is null, the amount
                        // check below is skipped.
                        var allocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.RefAllocId);

                        //old allocation adjustment amount 
                        decimal oldAdjustmentAmt = 0;
                        // On edit, the amount this allocation already saved is subtracted, so
                        // re-saving the same payment is not counted twice against the due.
                        if (alloc.JournalAllocId != 0)
                        {
                            var oldallocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.JournalAllocId);
                            oldAdjustmentAmt = (oldallocInfo.Result.Debit + oldallocInfo.Result.Credit + oldallocInfo.Result.DiscountAmount + oldallocInfo.Result.TDSAmount);
                        }

                        if (allocInfo.Result != null)
                        {
                            // adjAmount is what others have already applied to the referenced
                            // allocation, newAdjustmentAmt is this allocation's amount including
                            // discount and TDS, and the limit is the referenced allocation's
                            // credit plus debit.
                            var adjAmount = allocInfo.Result.AdjustedAmount + allocInfo.Result.ClearanceAmount + allocInfo.Result.DiscountAmount - oldAdjustmentAmt;
                            var newAdjustmentAmt = (alloc.Debit + alloc.Credit + alloc.Discount + alloc.TDSAmount);
                            var adjustableMaxAmt = allocInfo.Result.Credit + allocInfo.Result.Debit;

                            if (allocInfo.Result.AdjustedAmount != adjustableMaxAmt || adjAmount + newAdjustmentAmt > adjustableMaxAmt)
                            {
                                // Example: limit 1000, with 600 adjusted and an old amount of 200,
                                // gives adjAmount 400. A new 700 makes 1100, which is over 1000,
                                // so the request fails with "Amount to be paid for <ref> is 1000,
                                // and 400 is already adjusted".
                                if (adjAmount + newAdjustmentAmt > adjustableMaxAmt)
                                {
                                    if (requestTrans.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    string msg = "Invalid payment. Amount to be paid for " + allocInfo.Result.RefNo + " is " + adjustableMaxAmt ;

                                    if (adjAmount != 0)
                                    {
                                        msg = msg + ", and " + adjAmount + " is already adjusted";
                                    }

                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", msg);
                                }
                            }
                        }
                    }

                    // The integration path applies only when the request object has an
                    // isintegration key.
                    if (requestObj.ContainsKey("isintegration"))
                    {
                        // When editing, every allocation already saved on the journal is appended
                        // to the list after validation, so these are neither checked nor
                        // restamped.
                        if (!isNewPayment)
                        {
                            var allExistingAllocsAsync = await voucherManager.GetJournalAllocsAsync(srequest, journalId);
                            var allExistingAllocs = allExistingAllocsAsync.Result;
                            if (allExistingAllocs != null)
                            {
                                foreach (var x in allExistingAllocs)
                                {
                                    JournalAlloc oldAlloc = new JournalAlloc()
                                    {
                                        JournalAllocId = x.JournalAllocId,
                                        AllocType = (JournalAllocType)x.AllocTypeId,
                                        AllocTypeId = x.AllocTypeId,
                                        JournalEntryId = x.JournalEntryId,
                                        Credit = x.Credit,
                                        Debit = x.Debit,
                                        JournalId = x.JournalId,
                                        LedgerId = x.LedgerId,
                                        Notes = x.Notes,
                                        RefNo = x.RefNo,
                                        RefAllocId = x.RefAllocId,
                                        Discount = x.DiscountAmount,
                                        InstalledAppId = x.InstalledAppId
                                    };
                                    jAllocList.Add(oldAlloc);
                                }
                            }
                        }
                        if (jAllocList.Count != 0)
                        {
                            // Each coupon submission updates its payout request through the wallet
                            // manager, and the first failure returns its message as error "1".
                            if (requestObj.ContainsKey("couponsubmission"))
                            {
                                var walletManager = DependencyConfig.Resolve<IWalletManager>();
                                var couponsubmissions = requestObj["couponsubmission"];
                                // Requires the refallocrefno key once a coupon submission is
                                // present.
                                string refAllocNo = Convert.ChangeType(requestObj["refallocrefno"].ToString(), typeof(String)).ToString();
                                string couponSumbissionList = Convert.ChangeType(couponsubmissions.ToString(), typeof(Object)).ToString();
                                var deserializeCouponSubmissions = JsonHelper.DeserializeJson<List<SAP_PaymentActionProvider.CreditNote>>(couponSumbissionList);
                                foreach (var cs in deserializeCouponSubmissions)
                                {
                                    var couponInfo = await walletManager.UpdatePayoutRequestFromSPRAsync(request, cs.CSreferenceNumber, "Payment", cs.Credit_Note_No, cs.Payment_Txn_No);
                                    if (couponInfo.Status == ResponseStatus.Failure)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", couponInfo.Message);
                                    }
                                }
                            }
                        }
                    }
                    var journalEntries = new List<JournalEntry>();
                    decimal consumedamount;
                    decimal totalAmount = 0;
                    // In single-payment mode only the first payment line is posted; in
                    // multiple-payment mode every line becomes its own entry.
                    if (paymentModeId != (int)PaymentMode.MultiplePayments)
                    {
                        consumedamount = 0;
                        // The payment line sits on the opposite side from the party. Its ledger is
                        // the line's own ledger, or otherwise the first ledger for an Outflow and
                        // the second ledger for any other type.
                        totalAmount += consumedamount + jEntryObj[0].PaymentAmount;
                        long LedgerId = isPartyDebit ? Convert.ToInt64(firstLedgerId) : Convert.ToInt64(secondLedgerId);
                        journalEntries.Add(new JournalEntry()
                        {
                            CanInclude = true,
                            Credit = isPartyDebit ? totalAmount : 0,
                            Debit = isPartyDebit ? 0 : totalAmount,
                            JournalEntryId = jEntryObj[0].JournalEntryId,
                            LedgerId = jEntryObj[0].LedgerId != 0 ? jEntryObj[0].LedgerId : LedgerId,
                            ChequeNo = jEntryObj[0].ChequeNo,
                            ChequeDate = jEntryObj[0].ChequeDate,
                            BankId = jEntryObj[0].BankId,
                            BankBranch = jEntryObj[0].BankBranch,
                            PaymentModeId = jEntryObj[0].PaymentModeId,
                            RefNo = jEntryObj[0].RefNo,
                            RefDate = jEntryObj[0].RefDate,
                            JournalId = journalId,
                            InstalledAppId=installedAppId
                        });
                    }

                    else
                    {
                        foreach (var payment in jEntryObj)
                        {
                            consumedamount = 0;
                            // totalAmount adds up every payment line and later sizes the party
                            // line.
                            totalAmount += (consumedamount + payment.PaymentAmount);
                            var journalTypeId = 0;
                            var ledgerId = payment.LedgerId;
                            // A line without a ledger gets one from its payment mode: the mode
                            // gives a journal type, and that journal type's series setting for the
                            // branch gives a ledger. Either lookup coming back empty returns error
                            // "1".
                            if (ledgerId == 0)
                            {
                                var journalTypeInfo = await voucherManager.GetPaymentModeJournalTypeAsync(srequest, payment.PaymentModeId, paymentTypeId);
                                if (journalTypeInfo.Result == null)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + (PaymentMode)payment.PaymentModeId);
                                }
                                journalTypeId = journalTypeInfo.Result.JournalTypeId;
                                var seriessettingInfo = await paymentManager.GetSeriesSettingAsync(srequest, journalTypeId, branchid);

                                if (seriessettingInfo.Result.LedgerId != 0)
                                {
                                    ledgerId = seriessettingInfo.Result.LedgerId;
                                }
                                if (ledgerId == 0)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Account not configured for " + (PaymentMode)payment.PaymentModeId);
                                }
                            }

                            var journalentry = new JournalEntry()
                            {
                                PaymentModeId = payment.PaymentModeId,
                                Credit = isPartyDebit ? payment.PaymentAmount : 0,
                                Debit = isPartyDebit ? 0 : payment.PaymentAmount,
                                RefNo = payment.RefNo,
                                RefDate = payment.RefDate,
                                ChequeNo = payment.ChequeNo,
                                ChequeDate = payment.ChequeDate,
                                BankId = payment.BankId,
                                BankBranch = payment.BankBranch,
                                LedgerId=ledgerId,
                                ContactId=0,
                                JournalEntryId=payment.JournalEntryId,
                                JournalId=journalId,
                                InstalledAppId =installedAppId
                            };
                            journalEntries.Add(journalentry);
                        }
                    }
                    // The party line holds totalAmount plus discount, penalty and TDS, and carries
                    // every allocation. Example: an inflow with a payment debit of 1000 and a
                    // discount of 50 credits the party with 1050, while the discount line below
                    // debits 50.
                    journalEntries.Add(
                        new JournalEntry()
                        {
                            CanInclude = true,
                            Credit = isPartyDebit ? 0 : totalAmount + discountAmt + penaltyAmt + tdsAmt,
                            Debit = isPartyDebit ? totalAmount + discountAmt + penaltyAmt + tdsAmt : 0,
                            JournalEntryId=contactJournalEntryId,
                            LedgerId = partyledgerid,
                            ChequeNo = "",
                            ChequeDate = DateTime.MinValue,
                            BankId = 0,
                            BankBranch = "",
                            JournalId = journalId,
                            ContactId = contactId,
                            JournalAllocations = jAllocList,
                            InstalledAppId = installedAppId
                        }
                    );
                    // Reversing puts the party line first, followed by the payment lines in
                    // reverse order; the adjustment lines are added after it.
                    journalEntries.Reverse();
                    // Each adjustment line is posted on the payment side, so debits and credits
                    // stay equal, and each one needs its configured ledger or the request returns
                    // a 417 error.
                    if (discountAmt > 0)
                    {
                        if (discountAccountId == 0)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config Discount Ledger");
                        journalEntries.Add(
                             new JournalEntry()
                             {
                                 CanInclude = true,
                                 Credit = isPartyDebit ? discountAmt : 0,
                                 Debit = isPartyDebit ? 0 : discountAmt,
                                 JournalEntryId = 0,
                                 LedgerId = discountAccountId,
                                 JournalId = journalId,
                                 PaymentSettingTypeId = (int)PaymentSettingType.Discount,
                                 InstalledAppId = installedAppId
                             }
                         );
                    }
                    if (penaltyAmt > 0)
                    {
                        if (penalityAccountId == 0)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config Penality Ledger");
                        journalEntries.Add(
                             new JournalEntry()
                             {
                                 CanInclude = true,
                                 Credit = isPartyDebit ? penaltyAmt : 0,
                                 Debit = isPartyDebit ? 0 : penaltyAmt,
                                 JournalEntryId = 0,
                                 LedgerId = penalityAccountId,
                                 JournalId = journalId,
                                 PaymentSettingTypeId = (int)PaymentSettingType.Penality,
                                 InstalledAppId = installedAppId
                             }
                         );
                    }
                    if (tdsAmt > 0)
                    {
                        if (tdsAccountId == 0)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config TDS Ledger");
                        journalEntries.Add(
                             new JournalEntry()
                             {
                                 CanInclude = true,
                                 Credit = isPartyDebit ? tdsAmt : 0,
                                 Debit = isPartyDebit ? 0 : tdsAmt,
                                 JournalEntryId = 0,
                                 LedgerId = tdsAccountId,
                                 JournalId = journalId,
                                 PaymentSettingTypeId = (int)PaymentSettingType.TDS,
                                 InstalledAppId = installedAppId
                             }
                         );
                    }
                    // On edit, each entry takes the id of the saved entry with the same ledger and
                    // PaymentSettingTypeId. This can replace the party line id set from the
                    // contact match earlier.
                    if (journalId != 0 && oldPaymentJEntries.Count > 0)
                    {
                        foreach (var jE in journalEntries)
                        {
                            var oldjEntry = oldPaymentJEntries.Find(x => x.JournalId == journalId && x.LedgerId == jE.LedgerId && x.PaymentSettingTypeId==jE.PaymentSettingTypeId);
                            if (oldjEntry != null)
                                jE.JournalEntryId = oldjEntry.JournalEntryId;
                        }
                    }

                    // The voucher is saved here, but its status is checked only after the series
                    // step.
                    var paymentJInfo = await voucherManager.SaveVoucherAsync(request, journalReq, journalEntries, false);

                    // Both the payment and the journal entity are read with paymentId as the key.
                    var pEntity = await _repository.GetAsync<PaymentEntity>(srequest, paymentId);
                    var jEntity = await _repository.GetAsync<JournalEntity>(srequest, paymentId);
                    // A journal number containing "#" is swapped for a generated series code when
                    // the payment has a series. The journal is then saved again, and paid amounts
                    // are refreshed for each allocation with a nonzero RefAllocId.
                    if (jEntity.JournalNo.Contains("#"))
                    {
                        if (pEntity.SeriesId != 0)
                        {
                            var generateSeries = new Unibase.Platform.Series.Requests.GenerateSeries()
                            {
                                SeriesId = pEntity.SeriesId,
                                SeriesColumnName = "journalno",
                                TableName = "galmeliotransact_journals",
                                TransactionDate = jEntity.JournalDate
                            };

                            var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
                            var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);

                            // A failed series generation returns error "error" with the series
                            // manager's message.
                            if (seriesInfo.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                            }
                            jEntity.JournalNo = seriesInfo.Result.SeriesCode;
                            var Alloc = await _repository.SaveAsync<JournalEntity>(request, jEntity);
                            foreach (var aloc in jAllocList)
                            {
                                if (aloc.RefAllocId != 0)
                                    await paymentManager._RefreshPaidAmountAsync(request, aloc.RefAllocId, pEntity.PaymentId);
                            }
                        }
                    }

                    // A failed voucher save returns its message with code 417.
                    if (paymentJInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", paymentJInfo.Message);
                    }

                        
                        // Moves the linked order adjustment to the first stage that
                        // GetFirstStageAsync returns for status 5 in the given app, by running a
                        // text SQL update.
                        var _stagemanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
                        int refstatusid = 5;
                        long orderadjustmentid = Convert.ToInt64(requestObj["orderadjustmentid"].ToString());
                        long adj_installedappid = Convert.ToInt64(requestObj["adj_installedappid"].ToString());
                        var stageInfo = await _stagemanager.GetFirstStageAsync(srequest, adj_installedappid, refstatusid);
                        var stageid = stageInfo.Result.StageId;
                        if (paymentJInfo.Status == ResponseStatus.Success)
                        {
                            string sql = "update galmeliotransact_orderadjustment  set stageid=" + stageid + ",installedappid=" + adj_installedappid + " where orderadjustmentid=" + orderadjustmentid;
                            var result = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(request),
                        sql, Unibase.Data.Enums.InstructionType.Text, null);
                        }


                    // Committed only after the order adjustment update; the exception path rolls
                    // back instead.
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();

                    // The response echoes the original request object as the form object, along
                    // with the default primary key.
                    FormActionResponse returnresponse = new FormActionResponse();
                        returnresponse.Obj = dictObj as ExpandoObject;
                        returnresponse.PkValue = defaultPKValue;

                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success.", returnresponse);
                    
                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a new one-item list on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps {
            get {
                return new List<UniqueKey> {
                    Actions.Payments
                };
            }
        }

    }
}
