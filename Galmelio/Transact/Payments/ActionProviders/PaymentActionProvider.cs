/*
 * Posts a payment or receipt as a journal voucher inside one transaction. It reads the journal and
 * payment parameters from the form request, checks each wallet and due allocation against the open
 * amount of the item it refers to, and builds a party entry, payment-mode entries and discount,
 * penalty and TDS lines. When an integration request carries coupon submissions, the matching
 * payout requests are updated before the voucher is saved. When a conversion rate other than 0 or
 * 1 is sent, a separate exchange journal linked by the payment journal's id is saved or updated,
 * or deleted when the difference comes to zero. Every lookup shares one select request built from
 * the action request, and the transaction is committed only at the end of the success path and
 * only when this call opened it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Payments.Enums;
using Unibase.Core.Helpers;
using Galmelio.Transact.Payments.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Galmelio.Transact.Wallets.Managers;
using Unibase.Platform.Helpers;
using Galmelio.Transact.Accounting.Entities;


namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Actions.Payments. All of its work is done in
    /// ExecuteAsync, and AppliedApps lists the same key.
    /// </summary>
    public class PaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        /// <summary>
        /// Declared with new, so it hides the base member. Code that holds a BaseFormActionProvider
        /// reference reads the base value, not this string.
        /// </summary>
        public new string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.PaymentActionProvider";

        public override string FormActionName => "Payments";

        public override string Description => "Payment ActionProvider";

        /// <summary>
        /// The same key is returned by AppliedApps at the end of the class.
        /// </summary>
        public override UniqueKey UniqueId => Actions.Payments;

        public override int ActionType => 2;

        /// <summary>
        /// Validation failures and caught exceptions come back as error responses rather than
        /// thrown exceptions. On success the request object is returned unchanged with
        /// DefaultPKValue as its key. Because the method is declared with new, a call through a
        /// BaseFormActionProvider reference runs the base method instead.
        /// </summary>
        public async new Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> DocParametersList = providerObject.DocParametersList;
            // Returned as PkValue in the success response at the end, whatever ids the saves
            // produce.
            long DefaultPKValue = providerObject.DefaultPKValue;

            // The transaction is disposed when the method exits. StartedLocal tells whether this
            // call opened the transaction and is therefore the one that commits or rolls back.
            using var requestTrans = await request.BeginTransactionAsync();
            try
            {
                // This single select request is passed to every lookup below, including the
                // journal-entry lookup that adds a filter to it.
                var srequest = SelectRequest.FromRequest(request);
                var voucherManager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
                var paymentManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();
                var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();

                // The request object is read as a dictionary. A missing key makes the indexer
                // throw KeyNotFoundException, which the catch turns into an error response.
                var dictObj = obj as IDictionary<string, object>;

                // DocParameters is held as an object and converted through dynamic, so a value
                // that is not a List<DocParameter> throws at run time and lands in the catch.
                List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];


                // RequestObj holds the form values: isNew, currency, operator, wallets, dues and
                // payment rows. The as cast gives null for any other type, and the next indexer
                // then throws.
                var requestObj = dictObj["RequestObj"] as System.Collections.Generic.IDictionary<string, object>;


                // The isNew text is parsed as a bool, so only values such as True or False are
                // accepted. Anything else throws a FormatException and ends in the catch.
                String isNew = Convert.ChangeType(requestObj["isNew"].ToString(), typeof(bool)).ToString();
                bool isNewPayment = Convert.ToBoolean(isNew);

                // Find returns null when no parameter has this doc type, and the following line
                // then throws. A journal parameter set is therefore required.
                var journalInfo = docParameters.Find(x => x.DocType == "galmeliotransact_journals");

                // The loose parameter dictionary is turned into a typed Journal by serializing it
                // to JSON and deserializing it again.
                string jData = System.Text.Json.JsonSerializer.Serialize<IDictionary<string, object>>((IDictionary<string, object>)journalInfo.Parameters);

                var journalReq = JsonHelper.DeserializeJson<Journal>(jData);

                // The payment parameter set is required in the same way. Its dictionary supplies
                // the payment id, mode, type and notes.
                var paymentInfo = docParameters.Find(x => x.DocType == "galmeliotransact_payments");

                long _Id = 0;
                object _paymentId = ((IDictionary<string, object>)paymentInfo.Parameters)["__Id"];
                if (_paymentId != "0")
                {
                    _Id = ((long)((IDictionary<string, object>)paymentInfo.Parameters)["__Id"]);
                }

                // A journal id of 0 means no saved journal yet. A non-zero id turns on the edit
                // paths below: loading the old entries, reusing the contact entry id and matching
                // entry ids.
                var journalId = journalReq.JournalId;
                long firstLedgerId = journalReq.FirstLedgerId;
                long secondLedgerId = journalReq.SecondLedgerId;
                long contactId = journalReq.ContactId;

                // Direct casts from object need the boxed value to be exactly long, or exactly int
                // for paymenttypeid. A boxed value of any other numeric type throws
                // InvalidCastException, unlike the Convert call used for paymentmodeid.
                long paymentId = (long)((IDictionary<string, object>)paymentInfo.Parameters)["paymentid"];
                int paymentModeId = Convert.ToInt32(((IDictionary<string, object>)paymentInfo.Parameters)["paymentmodeid"]);
                int paymentTypeId = (int)((IDictionary<string, object>)paymentInfo.Parameters)["paymenttypeid"];


                // Enum.ToObject reads the same raw value. Of all the types, only
                // PaymentType.Payment makes the party the debit side.
                PaymentType paymentType = (PaymentType)Enum.ToObject(typeof(PaymentType), ((IDictionary<string, object>)paymentInfo.Parameters)["paymenttypeid"]);

                string notes = ((IDictionary<string, object>)paymentInfo.Parameters)["notes"].ToString();

                bool isPartyDebit = false;
                bool IsNewEntity = false;

                // This app id is stamped on every allocation and journal entry of the payment
                // voucher. The exchange journal takes its app id from the default voucher series
                // instead.
                long installedAppId = journalReq.InstalledAppId;

                // Any payment type other than Payment leaves isPartyDebit false, so the party is
                // credited and the settling ledger debited.
                if (paymentType == PaymentType.Payment)
                    isPartyDebit = true;
                else
                    isPartyDebit = false;

                // For a Payment the party is the second ledger and the settling ledger is the
                // first; for a receipt they swap. All debit and credit sides below follow
                // isPartyDebit.
                long partyledgerid = isPartyDebit ? Convert.ToInt64(secondLedgerId) : Convert.ToInt64(firstLedgerId);
                long settingledgerid = isPartyDebit ? Convert.ToInt64(firstLedgerId) : Convert.ToInt64(secondLedgerId);

                // Conversion rate, currency and operator type are optional keys. A missing or
                // empty conversion rate leaves the rate at zero, which turns off all exchange
                // handling below.
                string converionrate__ = "";
                if (requestObj.ContainsKey("conversionrate"))
                {
                    converionrate__ = requestObj["conversionrate"].ToString();
                }


                decimal conversionRate = new();
                if (converionrate__ != "")
                {

                    // A value that is not a number throws a FormatException here, which the catch
                    // reports.
                    conversionRate = Convert.ToDecimal(requestObj["conversionrate"].ToString());
                }

                string currencyId_ = "";
                if (requestObj.ContainsKey("currencyid"))
                {
                    currencyId_ = requestObj["currencyid"].ToString();
                }

                // The operator type defaults to "*" when absent. It is stored on the exchange
                // journal and decides between multiply and divide for the payment-side difference.
                string _operatorType = "*";
                if (requestObj.ContainsKey("operatortype"))
                {
                    _operatorType = requestObj["operatortype"].ToString();
                }



                // The currency id stays 0 when absent. It is used only on the exchange journal
                // header.
                long currencyId = 0;
                if (currencyId_ != "")
                {
                    currencyId = Convert.ToInt64(requestObj["currencyid"].ToString());
                }

                // The branch defaults to 0 when the identity has no branchid setting. It is used
                // to look up the ledger for each payment mode's series.
                long branchid = (srequest.Identity.Settings != null && srequest.Identity.GetSetting("branchid") != null) ? Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue) : 0;



                // This list stays empty for a new payment, so the contact-id and entry-id matching
                // steps below are skipped.
                List<Galmelio.Transact.Accounting.Infos.JournalEntry> oldPaymentJEntries = new List<Galmelio.Transact.Accounting.Infos.JournalEntry>();

                if (journalId != 0)
                {



                    // Loads the existing entries of this journal. The filter is added to srequest
                    // itself, and srequest is then passed to every later lookup.
                    Exp exp = Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalEntry.Property.JournalId.ToString(), journalId);

                    srequest.Filter(exp);

                    var oldPaymentJEntriesAsync = await GetListAsync<Galmelio.Transact.Accounting.Infos.JournalEntry>(srequest);

                    oldPaymentJEntries = oldPaymentJEntriesAsync.Result;
                }




                // PaymentEntries is a JSON array of payment rows. Each row carries amount, mode,
                // ledger, reference and bank details, and the first row also carries the
                // adjustment ledgers.
                String data = requestObj["PaymentEntries"].ToString();


                List<Galmelio.Transact.Accounting.Infos.JournalEntry> journalEntryObj = new List<Galmelio.Transact.Accounting.Infos.JournalEntry>();

                // An empty array makes the jEntryObj[0] reads below throw
                // ArgumentOutOfRangeException, so at least one row is needed.
                List<Galmelio.Transact.Accounting.Infos.JournalEntry> jEntryObj = JsonHelper.DeserializeJson<List<Galmelio.Transact.Accounting.Infos.JournalEntry>>((string)data);


                foreach (var jeobj in jEntryObj)
                {
                    long journalentryid = jeobj.JournalEntryId;
                    long journalid = jeobj.JournalId;
                    decimal dbt = jeobj.PaymentAmount;
                }

                // Discount, penalty, TDS and exchange ledgers are read from the first payment row
                // only. Any that are zero are then filled from the account settings for this
                // payment type.
                long discountAccountId = jEntryObj[0].DiscountAccountId;
                long penalityAccountId = jEntryObj[0].PenalityAccountId;
                long tdsAccountId = jEntryObj[0].TDSAccountId;
                long foreignExchangeAccountId = jEntryObj[0].ForeingExchangeAccount;



                // The account settings for this payment type and branch supply the default
                // discount, penalty, TDS and foreign exchange ledgers.
                var accountSettings = await paymentManager.GetAccountSettingsByPaymentTypeAsync(srequest, (int)paymentType, branchid);
                // When no settings come back, any ledger that is still zero stays zero. A later
                // discount, penalty, TDS or exchange line then fails with a configuration error.
                if (accountSettings.Result != null)
                {
                    if (discountAccountId == 0)
                    {
                        var discountInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.Discount);
                        if (discountInfo != null)
                            discountAccountId = discountInfo.SettingLedgerId;
                    }
                    if (penalityAccountId == 0)
                    {
                        var penalityInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.Penality);
                        if (penalityInfo != null)
                            penalityAccountId = penalityInfo.SettingLedgerId;
                    }
                    if (tdsAccountId == 0)
                    {
                        var tdsInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.TDS);
                        if (tdsInfo != null)
                            tdsAccountId = tdsInfo.SettingLedgerId;
                    }

                    if (foreignExchangeAccountId == 0)
                    {
                        var foreignExchangeInfo = accountSettings.Result.Find(x => x.SettingTypeId == PaymentSettingType.ForeignExchange);
                        if (foreignExchangeInfo != null)
                            foreignExchangeAccountId = foreignExchangeInfo.SettingLedgerId;
                    }

                }


                // Reuses the id of the old entry for this contact, so the party line is updated
                // rather than added again. The id stays 0 on a new journal.
                long contactJournalEntryId = 0;
                if (journalId != 0 && oldPaymentJEntries.Count > 0)
                {
                    var oldjEntry = oldPaymentJEntries.Find(x => x.JournalId == journalId && x.ContactId == contactId);
                    if (oldjEntry != null)
                        contactJournalEntryId = oldjEntry.JournalEntryId;
                }


                decimal discountAmt = 0, penaltyAmt = 0, tdsAmt = 0, difff = 0;
                decimal totalwalletRateDifference = 0, totaldueRateDifference = 0, totalwalletamount = 0, totaldueamount = 0;
                var roundoff = srequest.Identity.GetSetting<int>("roundoff");
                // A roundoff setting of 0 is treated as 2.
                roundoff = (roundoff == 0) ? 2 : roundoff;
                #region Wallet Control Adjustments

                // Wallet and due allocations arrive as JSON strings. An empty string leaves the
                // matching list empty.
                List<JournalAlloc> dueJAllocObj = new List<JournalAlloc>();
                List<JournalAlloc> walletJAllocObj = new List<JournalAlloc>();

                // The key must exist and its value must not be null, since both the indexer and
                // ToString would throw. The same holds for Dues.
                String walletControlData = requestObj["Wallets"].ToString();

                if (!string.IsNullOrEmpty(walletControlData))
                    walletJAllocObj = JsonHelper.DeserializeJson<List<JournalAlloc>>((string)walletControlData);

                String dueControlData = requestObj["Dues"].ToString();

                if (!string.IsNullOrEmpty(dueControlData))
                    dueJAllocObj = JsonHelper.DeserializeJson<List<JournalAlloc>>((string)dueControlData);

                foreach (JournalAlloc alloc in walletJAllocObj)
                {
                    // Allocations with neither credit nor debit are skipped. Their discount and
                    // TDS are not counted and they are not checked against the open amount.
                    if (alloc.Credit == 0 && alloc.Debit == 0) continue;

                    // A positive discount is booked as discount and a negative one as penalty, by
                    // its absolute value. Example: -25 adds 25 to penalty.
                    if (alloc.Discount > 0)
                        discountAmt += alloc.Discount;
                    if (alloc.Discount < 0)
                        penaltyAmt += Math.Abs(alloc.Discount);
                    if (alloc.TDSAmount > 0)
                        tdsAmt += alloc.TDSAmount;

                    // Every allocation is tied to this journal and to the party ledger before it
                    // is saved with the party entry.
                    alloc.JournalId = journalId;
                    alloc.LedgerId = partyledgerid;
                    alloc.InstalledAppId = installedAppId;

                    //compare adjustmentamount with remainingamount
                    var allocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.RefAllocId);
                    decimal oldAdjustmentAmt = 0;
                    // Conversion is skipped when no rate is sent (zero) or the rate is 1. In those
                    // cases the rate-difference totals stay zero and no exchange journal is posted
                    // further down.
                    if (conversionRate > decimal.Zero && allocInfo.Result != null)
                    {
                        if (conversionRate != decimal.One)
                        {
                            string operatorType = allocInfo.Result.OperatorType;
                            decimal amount_conversionrate_invoice = allocInfo.Result.ConversionRate;
                            // The amount converted is the allocation's credit plus debit.
                            decimal amount_invoiceamount = alloc.Credit + alloc.Debit;

                            // The conversion uses the operator and rate stored on the referenced
                            // allocation, not the ones on this payment. An operator type outside
                            // "*", "/", null or empty matches no arm and throws, which lands in
                            // the catch and rolls back.
                            Func<decimal, decimal, decimal> op = (a, b) =>
                            {
                                return operatorType switch
                                {
                                    "*" => (a) * (b),
                                    "/" => (a) / (b),
                                    null or "" => ((a) * (b)),
                                };
                            };

                            // Example: credit 100 with a stored rate of 80 and operator "*" gives
                            // 8000. The rounded 8000 is added to totalwalletRateDifference, and
                            // the unconverted 100 is added to totalwalletamount.
                            var amount_cr = op(amount_invoiceamount, amount_conversionrate_invoice);
                            totalwalletamount += amount_invoiceamount;
                            // Each converted amount is rounded before it is added, so the total is
                            // a sum of rounded values, not a rounded sum.
                            totalwalletRateDifference = totalwalletRateDifference + RoundHelper.AwayFromZero(srequest, amount_cr);
                        }
                    }
                    // A non-zero JournalAllocId marks an allocation saved before. Its old debit,
                    // credit, discount and TDS are summed so they can be taken out of the
                    // already-adjusted total.
                    if (alloc.JournalAllocId != 0)
                    {
                        var oldallocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.JournalAllocId);
                        oldAdjustmentAmt = oldallocInfo.Result.Debit + oldallocInfo.Result.Credit + oldallocInfo.Result.DiscountAmount + oldallocInfo.Result.TDSAmount;
                    }
                    if (allocInfo.Result != null)
                    {
                        // Already-adjusted amount on the referenced allocation, excluding what
                        // this same allocation booked before. On an edit the old booking is
                        // subtracted, so re-saving an unchanged payment does not count it twice.
                        var adjAmount = allocInfo.Result.AdjustedAmount + allocInfo.Result.ClearanceAmount + allocInfo.Result.DiscountAmount - oldAdjustmentAmt;
                        // Discount and TDS count toward the new adjustment. Example: 900 paid, 50
                        // discount and 50 TDS together settle 1000.
                        var newAdjustmentAmt = (alloc.Debit + alloc.Credit + alloc.Discount + alloc.TDSAmount);

                        // The most that can be settled against the referenced item is its own
                        // credit plus debit.
                        var adjustableMaxAmt = allocInfo.Result.Credit + allocInfo.Result.Debit;

                        // A new allocation to an item whose adjusted amount already equals its full
                        // amount is still checked for over-adjustment.
                        if (allocInfo.Result.AdjustedAmount != adjustableMaxAmt || (alloc.JournalAllocId == 0 && adjAmount + newAdjustmentAmt > adjustableMaxAmt))
                        {
                            // Rejects the whole payment when prior plus new adjustment exceeds the
                            // open amount. Example: amount 1000, 600 already adjusted, 500 new
                            // gives 1100 > 1000, so it is rejected. The new amount includes
                            // discount and TDS, and a negative discount (penalty) lowers it.
                            if (adjAmount + newAdjustmentAmt > adjustableMaxAmt)
                            {
                                // Rollback happens here only if this call opened the transaction;
                                // an outer transaction is left to its owner.
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                // Example: with a maximum of 1000 and 600 already adjusted, the
                                // message ends "is 1000, and 600 is already adjusted". When
                                // nothing has been adjusted yet, the second part is left off.
                                string msg = "Invalid payment. Amount to be paid for " + allocInfo.Result.RefNo + " is " + adjustableMaxAmt;
                                if (adjAmount != 0)
                                {
                                    msg += ", and " + adjAmount + " is already adjusted";
                                }
                                // Code 417 marks validation failures here and in the ledger
                                // configuration checks further down.
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", msg);
                            }
                        }
                    }

                }

                #endregion

                #region Due Control Adjustments
                // Same rules as the wallet loop. Dues add to the due totals, which enter the
                // exchange difference with the opposite sign.
                foreach (JournalAlloc alloc in dueJAllocObj)
                {
                    if (alloc.Credit == 0 && alloc.Debit == 0) continue;

                    if (alloc.Discount > 0)
                        discountAmt += alloc.Discount;
                    if (alloc.Discount < 0)
                        penaltyAmt += Math.Abs(alloc.Discount);
                    if (alloc.TDSAmount > 0)
                        tdsAmt += alloc.TDSAmount;

                    alloc.JournalId = journalId;
                    alloc.LedgerId = partyledgerid;
                    alloc.InstalledAppId = installedAppId;

                    //compare adjustmentamount with remainingamount
                    var allocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.RefAllocId);
                    // Edit handling and the over-adjustment check follow the wallet loop. Only the
                    // totals that receive the converted amounts differ.
                    decimal oldAdjustmentAmt = 0;
                    if (conversionRate > decimal.Zero && allocInfo.Result != null)
                    {
                        if (conversionRate != decimal.One)
                        {
                            string operatorType = allocInfo.Result.OperatorType;
                            decimal amount_conversionrate_invoice = allocInfo.Result.ConversionRate;
                            decimal amount_invoiceamount = alloc.Credit + alloc.Debit;

                            Func<decimal, decimal, decimal> op = (a, b) =>
                            {
                                return operatorType switch
                                {
                                    "*" => (a) * (b),
                                    "/" => (a) / (b),
                                    null or "" => ((a) * (b)),
                                };
                            };

                            var amount_cr = op(amount_invoiceamount, amount_conversionrate_invoice);
                            // The unconverted due amounts gathered here become the dues side of
                            // the payment-side difference calculated below.
                            totaldueamount += amount_invoiceamount;
                            // The converted due total is later subtracted from the exchange
                            // difference, while the wallet total is added.
                            totaldueRateDifference = totaldueRateDifference + RoundHelper.AwayFromZero(srequest, amount_cr);
                        }
                    }
                    if (alloc.JournalAllocId != 0)
                    {
                        var oldallocInfo = await voucherManager.GetJournalAllocAsync(srequest, alloc.JournalAllocId);
                        oldAdjustmentAmt = oldallocInfo.Result.Debit + oldallocInfo.Result.Credit + oldallocInfo.Result.DiscountAmount + oldallocInfo.Result.TDSAmount;
                    }
                    if (allocInfo.Result != null)
                    {
                        var adjAmount = allocInfo.Result.AdjustedAmount + allocInfo.Result.ClearanceAmount + allocInfo.Result.DiscountAmount - oldAdjustmentAmt;
                        var newAdjustmentAmt = (alloc.Debit + alloc.Credit + alloc.Discount + alloc.TDSAmount);

                        var adjustableMaxAmt = allocInfo.Result.Credit + allocInfo.Result.Debit;

                        if (allocInfo.Result.AdjustedAmount != adjustableMaxAmt || (alloc.JournalAllocId == 0 && adjAmount + newAdjustmentAmt > adjustableMaxAmt))
                        {
                            if (adjAmount + newAdjustmentAmt > adjustableMaxAmt)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                string msg = "Invalid payment. Amount to be paid for " + allocInfo.Result.RefNo + " is " + adjustableMaxAmt;
                                if (adjAmount != 0)
                                {
                                    msg += ", and " + adjAmount + " is already adjusted";
                                }
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", msg);
                            }
                        }
                    }


                }
                #endregion



                #region Coupon submission


                // This is the same list instance as the wallet allocations, so adding dues and,
                // below, existing allocations also changes the wallet list.
                List<JournalAlloc> jAllocList = walletJAllocObj;

                // Dues are appended after the wallets, so the party entry's allocation list holds
                // wallets first and dues after them.
                if (dueJAllocObj.Count != 0)
                    jAllocList.AddRange(dueJAllocObj);



                // The integration path runs whenever the isintegration key is present. The key's
                // value is never read.
                if (requestObj.ContainsKey("isintegration"))
                {


                    // When an integration edits a payment, the journal's stored allocations are
                    // appended to the new ones before the coupon step and the save. Nothing in
                    // this method removes duplicates.
                    if (isNewPayment == false)
                    {
                        // The stored allocations of this journal are read so that they can be sent
                        // again with the new ones.
                        var allExistingAllocsAsync = await voucherManager.GetJournalAllocsAsync(srequest, journalId);

                        List<Galmelio.Transact.Accounting.Infos.JournalAlloc> allExistingAllocs = allExistingAllocsAsync.Result;
                        if (allExistingAllocs != null)
                        {

                            foreach (var x in allExistingAllocs)
                            {
                                // Each stored allocation is copied field by field into the
                                // form-side JournalAlloc type. The raw alloc type id is kept and
                                // also cast to JournalAllocType.
                                JournalAlloc oldAlloc = new JournalAlloc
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




                    // With no allocations at all, coupon submissions are ignored even if the
                    // request sends them.
                    if (jAllocList.Count != 0)
                    {


                        if (requestObj.ContainsKey("couponsubmission"))
                        {


                            var walletManager = Unibase.Dependency.DependencyConfig.Resolve<IWalletManager>();

                            var couponsubmissions = requestObj["couponsubmission"];
                            // refallocrefno must be present whenever couponsubmission is, because
                            // a missing key throws and the catch rolls back.
                            var refAllocNo = Convert.ChangeType(requestObj["refallocrefno"].ToString(), typeof(string)).ToString();
                            var couponSumbissionList = couponsubmissions.ToString();

                            // Each submission is read as SAP_PaymentActionProvider.CreditNote. Its
                            // reference, credit note number and payment transaction number are
                            // sent with the fixed type "Payment".
                            var deserializeCouponSubmissions = JsonHelper.DeserializeJson<List<SAP_PaymentActionProvider.CreditNote>>(couponSumbissionList);


                            foreach (var cs in deserializeCouponSubmissions)
                            {
                                // The first failing coupon payout returns an error without rolling
                                // back here. Payouts already updated in this loop stay within the
                                // still-open transaction.
                                ActionResponse couponInfo = await walletManager.UpdatePayoutRequestFromSPRAsync(request, cs.CSreferenceNumber, "Payment", cs.Credit_Note_No, cs.Payment_Txn_No);
                                if (couponInfo.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", couponInfo.Message);

                                }

                            }
                        }
                    }
                }

                #endregion


                // Entries are gathered here in build order and reversed once the party entry has
                // been added, so that the party entry comes first.
                List<JournalEntry> journalEntries = new List<JournalEntry>();

                decimal totalAmount = 0;

                // Single-mode payments post one entry for the first payment row. Multimode posts
                // one entry per row, and a row with no ledger gets one from the payment mode's
                // journal type and the branch series setting.
                if (paymentModeId != (int)PaymentMode.Multimode)
                {

                    decimal consumedamount = 0;
                    // consumedamount is always 0, so totalAmount is just the first row's
                    // PaymentAmount. Example: rows of 500 and 300 in single mode post 500, and the
                    // 300 row is ignored.
                    totalAmount = totalAmount + consumedamount + jEntryObj[0].PaymentAmount;
                    // Fallback settling ledger for a first row that has no ledger of its own: the
                    // first ledger for a Payment, the second for any other type.
                    long LedgerId = isPartyDebit ? Convert.ToInt64(firstLedgerId) : Convert.ToInt64(secondLedgerId);

                    // For a Payment the settling ledger is credited with the total; for any other
                    // type it is debited. The party entry added later takes the opposite side.
                    JournalEntry partyDebitJEntry = new JournalEntry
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
                        InstalledAppId = installedAppId
                    };

                    journalEntries.Add(partyDebitJEntry);
                }
                else
                {

                    // In multimode totalAmount sums every row. Example: 500 cash and 300 bank give
                    // 800, which the party entry then carries together with any adjustments.
                    foreach (var payment in jEntryObj)
                    {
                        decimal consumedamount = 0;
                        totalAmount = totalAmount + consumedamount + payment.PaymentAmount;


                        //default journalentries for cash,bank
                        int journalTypeId = 0;
                        var ledgerId = payment.LedgerId;


                        if (ledgerId == 0)
                        {
                            // The journal type comes from the row's payment mode together with the
                            // payment type. With no mapping found, the method returns an error
                            // naming the mode.
                            var journalTypeInfo = await voucherManager.GetPaymentModeJournalTypeAsync(srequest, payment.PaymentModeId, paymentTypeId);
                            if (journalTypeInfo.Result == null)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + (PaymentMode)(payment.PaymentModeId));
                            }
                            journalTypeId = journalTypeInfo.Result.JournalTypeId;

                            // The series setting for that journal type and the current branch
                            // supplies the default ledger for the row.
                            var seriessettingInfo = await paymentManager.GetSeriesSettingAsync(srequest, journalTypeId, branchid);
                            // A series setting ledger of zero leaves the ledger at zero, which is
                            // then reported as not configured.
                            if (seriessettingInfo.Result.LedgerId != 0)
                            {
                                ledgerId = seriessettingInfo.Result.LedgerId;
                            }

                            if (ledgerId == 0)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Account not configured for " + (PaymentMode)(payment.PaymentModeId));
                            }
                        }

                        // Multimode entries set ContactId to 0 and leave CanInclude unset, unlike
                        // the single-mode entry built above.
                        JournalEntry paymentEntry = new JournalEntry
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
                            LedgerId = ledgerId,
                            ContactId = 0,
                            JournalEntryId = payment.JournalEntryId,
                            JournalId = journalId,
                            InstalledAppId = installedAppId
                        };

                        journalEntries.Add(paymentEntry);
                    }
                }

                // The party entry carries payment total plus discount, penalty and TDS on the
                // opposite side. Example: 900 paid, 50 discount, 50 TDS gives 1000 against the
                // party. The separate discount, penalty and TDS lines below balance it.
                journalEntries.Add(new JournalEntry
                {
                    CanInclude = true,
                    Credit = isPartyDebit ? 0 : (totalAmount + discountAmt + penaltyAmt + tdsAmt),
                    Debit = isPartyDebit ? (totalAmount + discountAmt + penaltyAmt + tdsAmt) : 0,
                    JournalEntryId = contactJournalEntryId,
                    LedgerId = partyledgerid,
                    ChequeNo = "",
                    ChequeDate = DateTime.MinValue,
                    BankId = 0,
                    BankBranch = "",
                    JournalId = journalId,
                    ContactId = contactId,
                    JournalAllocations = jAllocList,
                    InstalledAppId = installedAppId

                });
                // The reverse puts the party entry first, ahead of the payment-mode entries.
                // Discount, penalty and TDS lines are added after it.
                journalEntries.Reverse();

                // A discount total that is zero or below adds no line. A missing discount ledger
                // returns 417 before any voucher is saved.
                if (discountAmt > 0)
                {
                    if (discountAccountId == 0)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config Discount Ledger");
                    // Discount, penalty and TDS lines sit on the same side as the payment-mode
                    // entries, so together with the party entry the voucher balances. Example: a
                    // Payment of 900 with 100 discount debits the party 1000 and credits 900 to
                    // the settling ledger and 100 to discount. PaymentSettingTypeId tags the line
                    // for the id matching below.
                    journalEntries.Add(new JournalEntry
                    {
                        CanInclude = true,
                        Credit = isPartyDebit ? discountAmt : 0,
                        Debit = isPartyDebit ? 0 : discountAmt,
                        JournalEntryId = 0,
                        LedgerId = discountAccountId,
                        JournalId = journalId,
                        PaymentSettingTypeId = (int)PaymentSettingType.Discount,

                        InstalledAppId = installedAppId
                    });
                }

                // A penalty comes only from negative allocation discounts. It is posted on the
                // same side as the discount line, and the party entry already includes it.
                if (penaltyAmt > 0)
                {
                    if (penalityAccountId == 0)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config Penality Ledger");
                    journalEntries.Add(new JournalEntry
                    {
                        CanInclude = true,
                        Credit = isPartyDebit ? penaltyAmt : 0,
                        Debit = isPartyDebit ? 0 : penaltyAmt,
                        JournalEntryId = 0,
                        LedgerId = penalityAccountId,
                        JournalId = journalId,
                        PaymentSettingTypeId = (int)PaymentSettingType.Penality,

                        InstalledAppId = installedAppId
                    });

                }

                // TDS comes only from positive allocation TDS amounts. It needs the TDS ledger
                // from the first row or from the account settings.
                if (tdsAmt > 0)
                {
                    if (tdsAccountId == 0)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config TDS Ledger");
                    journalEntries.Add(new JournalEntry
                    {
                        CanInclude = true,
                        Credit = isPartyDebit ? tdsAmt : 0,
                        Debit = isPartyDebit ? 0 : tdsAmt,
                        JournalEntryId = 0,
                        LedgerId = tdsAccountId,
                        JournalId = journalId,
                        PaymentSettingTypeId = (int)PaymentSettingType.TDS,

                        InstalledAppId = installedAppId
                    });

                }


                // The foreign exchange ledger is required only when a conversion rate other than 0
                // or 1 was sent. The check runs before the save, so a missing ledger saves no
                // voucher.
                if (conversionRate > decimal.Zero && conversionRate != decimal.One)
                {
                    if (foreignExchangeAccountId == 0)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Config Foreign Exchange Ledger");


                    // With a zero payment total, difff stays 0 and only the allocation totals
                    // shape the exchange difference.
                    if (totalAmount != decimal.Zero)
                    {
                        // Only "*" is kept as is; every other request value, including an empty
                        // string, becomes "/".
                        string operatorType = _operatorType == "*" ? "*" : "/";
                        Func<decimal, decimal, decimal> op = (amount_reciptmount, amount_conversionrate) =>
                        {
                            return operatorType switch
                            {
                                "*" => (amount_reciptmount) * (amount_conversionrate),
                                "/" => (amount_reciptmount) / (amount_conversionrate),
                                null or "" => ((amount_reciptmount) * (amount_conversionrate)),
                            };
                        };
                        // The payment-side difference uses dues minus wallets at the payment's own
                        // rate. Example: dues 100, wallets 40, rate 80 with "*" gives 4800. Any
                        // operator type other than "*" divides, so an unknown value acts as "/".
                        difff = op(totaldueamount - totalwalletamount, conversionRate);

                        difff = RoundHelper.AwayFromZero(srequest, difff);
                    }



                }


                // On an edit, entries keep their existing ids only when the ledger, setting type
                // and id all match an old entry. New lines with id 0 stay new.
                if (journalId != 0 && oldPaymentJEntries.Count > 0)
                {
                    foreach (JournalEntry jE in journalEntries)
                    {
                        var oldjEntry = oldPaymentJEntries.Find(x => x.JournalId == journalId && x.LedgerId == jE.LedgerId && x.PaymentSettingTypeId == jE.PaymentSettingTypeId && x.JournalEntryId == jE.JournalEntryId);
                        if (oldjEntry != null && jE.JournalEntryId != 0)
                        {
                            jE.JournalEntryId = oldjEntry.JournalEntryId;
                        }
                    }
                }

                // The payment voucher is saved with the header from the journal parameters and the
                // entries built above. The last argument is false here and true for the exchange
                // voucher.
                var paymentJInfo = await voucherManager.SaveVoucherAsync(request, journalReq, journalEntries,false);

                // A failed save returns the manager's message under code 417, and the exchange
                // step is not reached.
                if (paymentJInfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", paymentJInfo.Message);
                }

                // Exchange difference is the payment-side figure plus the wallet converted total
                // minus the due converted total. Example: difff 10, wallet 500, dues 480 gives 30.
                // It stays zero when neither wallet nor due allocations were converted, even if
                // difff is non-zero.
                decimal totalExchangeRateDifference = (totalwalletRateDifference != 0 || totaldueRateDifference != 0) ? difff + totalwalletRateDifference - totaldueRateDifference : 0;

                // Either posts or updates the exchange journal when the difference is non-zero,
                // or, in the branch that follows, deletes a linked one when the difference is
                // zero.
                if (conversionRate > decimal.Zero && conversionRate != decimal.One && totalExchangeRateDifference != 0)
                {
                    #region Conversion Rate Charges Posting
                    bool isConversionDebit = false;
                    long _journalid = 0;
                    long jSeriesId = 0;
                    string jSeriesNo = "";

                    long conversionRateJournalId = 0;
                    long conversionRateSeriesId = 0;
                    string conversionRateJournalNo = string.Empty;
                    string RefId = Convert.ToString(journalId);

                    List<JournalEntry> converionrateChargesJEntries = new List<JournalEntry>();

                    decimal conversionRateCredit = 0, conversionRateDebit = 0, partyconversionRateCredit = 0, partyconversionRateDebit = 0;
                     long voucherInstalledAppId = 0;
                    //gettting default voucher series

                    var defaultVoucherSeries = await voucherManager.GetDefaultVoucherSeriesAsync(srequest);

                    // The default series arrives as a JSON string. A null or empty result means no
                    // default voucher series is set up.
                    if (string.IsNullOrEmpty(defaultVoucherSeries.Result?.ToString()))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For Voucher is not found.");
                    }

                    // The series id and installed app id are taken from the default voucher
                    // series. The exchange journal uses this app id, not the payment's.
                    var defaultVoucherSeriesInfo = JsonHelper.DeserializeJson<Galmelio.Transact.Accounting.Requests.Voucher>(defaultVoucherSeries.Result);

                    jSeriesId = defaultVoucherSeriesInfo.SeriesId;
                    voucherInstalledAppId = defaultVoucherSeriesInfo.InstalledAppId;

                    if (jSeriesId == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For Voucher is not found.");
                    }


                    // Series code for the journalno column of the journals table, dated with the
                    // current time rather than the payment's journal date.
                    GenerateSeries generateSeries = new GenerateSeries
                    {
                        SeriesId = jSeriesId,
                        SeriesColumnName = "journalno",
                        TableName = "galmeliotransact_journals",
                        TransactionDate = DateTime.Now,
                    };
                    // A series code is generated even when an existing exchange journal is reused,
                    // and in that case the new code is not used.
                    var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);

                    if (seriesInfo.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                    }
                    // The generated code becomes the journal number only when no linked exchange
                    // journal exists yet.
                    jSeriesNo = seriesInfo.Result.SeriesCode;

                    // The exchange journal is found by RefId, which is this payment's journal id,
                    // so each payment has at most one linked exchange journal that is updated in
                    // place.
                    var conversionRateInfo = await voucherManager.GetJournalByRefIdAsync(srequest, RefId);
                    // An existing exchange journal keeps its own id, series and number. Otherwise
                    // the default series and the newly generated code are used.
                    if (conversionRateInfo.Result != null)
                    {
                        conversionRateJournalId = conversionRateInfo.Result.JournalId;
                        conversionRateSeriesId = conversionRateInfo.Result.SeriesId;
                        conversionRateJournalNo = conversionRateInfo.Result.JournalNo;

                    }
                    else
                    {
                        conversionRateSeriesId = jSeriesId;
                        conversionRateJournalNo = jSeriesNo;
                    }


                    // IsNewEntity is true only when no linked exchange journal was found.
                    if (conversionRateJournalId == 0)
                    {
                        IsNewEntity = true;
                    }
                    else
                    {
                        IsNewEntity = false;
                    }

                    // A positive difference credits the party and debits the exchange ledger; a
                    // negative one does the reverse. The amount is then stored as its absolute
                    // value.
                    isConversionDebit = (totalExchangeRateDifference > (decimal.Zero)) == true ? false : true;

                    totalExchangeRateDifference = totalExchangeRateDifference < (decimal.Zero) ? (decimal.MinusOne) * totalExchangeRateDifference : totalExchangeRateDifference;

                    if (isConversionDebit)
                    {

                        conversionRateCredit = totalExchangeRateDifference;
                        conversionRateDebit = decimal.Zero;
                        partyconversionRateCredit = decimal.Zero;
                        partyconversionRateDebit = totalExchangeRateDifference;

                    }
                    else
                    {
                        conversionRateCredit = decimal.Zero;
                        conversionRateDebit = totalExchangeRateDifference;
                        partyconversionRateCredit = totalExchangeRateDifference;
                        partyconversionRateDebit = decimal.Zero;

                    }

                    // The exchange journal header is linked to the payment through RefId and
                    // shares its date and reference. TotalAmount is the absolute difference. The
                    // first ledger is the exchange ledger when the party is debited and the party
                    // otherwise. The rate is fixed at 1, while the currency and operator type are
                    // copied from the request.
                    JournalEntity converionRateJournal = new JournalEntity()
                    {
                        __IsNewEntity = IsNewEntity,
                        __Id = conversionRateJournalId,
                        RefId = Convert.ToString(journalId + ""),
                        JournalDate = journalReq.JournalDate,
                        JournalTypeId = (int)JournalApplyType.Journal,
                        JournalNo = conversionRateJournalNo,
                        SeriesId = conversionRateSeriesId,
                        RefNo = journalReq.RefNo,
                        RefDate = journalReq.RefDate,
                        TotalAmount = totalExchangeRateDifference,
                        FirstLedgerId = isConversionDebit == true ? foreignExchangeAccountId : partyledgerid,
                        SecondLedgerId = isConversionDebit == true ? partyledgerid : foreignExchangeAccountId,
                        statusid = (int)Status.Active,
                        BranchId = journalReq.BranchId,
                        JournalStatusId = 2,
                        ContactId = contactId,

                        InstalledAppId = voucherInstalledAppId,

                        CurrencyId = currencyId,
                        ConversionRate = 1,
                        OperatorType = _operatorType,
                    };
                    // The header is saved straight through the repository. The returned entity
                    // supplies the id whenever no linked journal existed before.
                    var conversionRateJournalAsync = await BaseManager._repository.SaveAsync<JournalEntity>(request, converionRateJournal);
                    converionRateJournal = conversionRateJournalAsync.Result;




                    // A new payment always uses the id just saved. An edit reuses the found
                    // journal's id if one exists.
                    if (_Id == 0)
                    {
                        _journalid = converionRateJournal.__Id;
                    }
                    else
                    {
                        if (conversionRateJournalId == 0)
                        {
                            _journalid = converionRateJournal.__Id;
                        }
                        else
                        {
                            _journalid = conversionRateJournalId;
                        }
                    }


                    // The voucher request carries only the id, number, date and app id. The two
                    // entries below are saved against that journal.
                    Journal converionrateChargesJournalReq = new Journal
                    {
                        JournalId = _journalid,
                        JournalNo = conversionRateJournalNo,
                        JournalDate = converionRateJournal.JournalDate,
                        InstalledAppId = converionRateJournal.InstalledAppId,
                    };



                    // Party side of the exchange posting. Example: a difference of +30 credits the
                    // party 30 and debits the exchange ledger 30; a difference of -30 reverses
                    // both sides.
                    JournalEntry bankChargesJEDebit = new JournalEntry
                    {
                        JournalId = _journalid,
                        CanInclude = true,
                        Credit = partyconversionRateCredit,
                        Debit = partyconversionRateDebit,
                        LedgerId = partyledgerid,
                        ContactId = converionRateJournal.ContactId
                    };
                    converionrateChargesJEntries.Add(bankChargesJEDebit);

                    // Exchange ledger side, always equal and opposite to the party line, so the
                    // two-line journal balances.
                    JournalEntry bankChargesJECredit = new JournalEntry
                    {
                        JournalId = _journalid,
                        CanInclude = true,
                        Credit = conversionRateCredit,
                        Debit = conversionRateDebit,
                        LedgerId = foreignExchangeAccountId,
                        ContactId = 0
                    };
                    converionrateChargesJEntries.Add(bankChargesJECredit);

                    // The result of this save is not checked, so a failure here does not stop the
                    // commit.
                    var result = await voucherManager.SaveVoucherAsync(request, converionrateChargesJournalReq, converionrateChargesJEntries,true);


                    #endregion
                }
                else if (conversionRate > 0 && conversionRate != 1 && totalExchangeRateDifference == 0)
                {
                    // A conversion rate with a zero difference removes any exchange journal linked
                    // by RefId, so an edit that clears the difference leaves no exchange journal
                    // behind. The result of the delete is not checked.
                    var conversionRateInfo = await voucherManager.GetJournalByRefIdAsync(srequest, Convert.ToString(journalId));
                    if (conversionRateInfo.Result != null)
                    {
                        var result = await voucherManager.DeleteJournalAsync(request, conversionRateInfo.Result.JournalId);
                    }
                }

                // Commit happens only here, after the payment voucher and any exchange journal
                // have been handled, and only when this call opened the transaction.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
                // The response echoes the original request object and the default key value, not
                // any id produced by the saves.
                FormActionResponse returnresponse = new FormActionResponse();
                returnresponse.Obj = dictObj as ExpandoObject;
                returnresponse.PkValue = DefaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success.", returnresponse);
            }
            catch (Exception ex)
            {
                // Any exception, including bad casts of request values, rolls back the transaction
                // if this call started it and returns the message.
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();
                // Error code "1" marks failures from exceptions, as distinct from the 417
                // validation responses.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", ex.Message);
            }



        }

        /// <summary>
        /// Each get returns a new list that holds only the Actions.Payments key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.Payments };
            }

        }

    }
}
