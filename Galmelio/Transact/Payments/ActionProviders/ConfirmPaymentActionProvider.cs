/*
 * Confirms a payment inside one database transaction. It reads the form's request object, moves
 * the payment to the Confirmed status and its first stage, then numbers and re-points the linked
 * journal. Next it updates the journal entries from the submitted DecidePayment, refreshes paid
 * amounts on referenced allocations, and saves the payment last. The payment and its journal are
 * loaded with the same id. A failing step returns an error response at once, and any thrown
 * exception becomes an error response in the outer catch.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Payments.Entities;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Requests;
using System.Data.Common;
using Unibase.Core.Helpers;
using Galmelio.Transact.Payments.Requests;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public class ConfirmPaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.ConfirmPaymentActionProvider";
        public string FormActionName => "ConfirmPayment";
        public string Description => "ConfirmPayment ActionProvider";
        public UniqueKey UniqueId => Actions.ConfirmPayment;
        public int ActionType { get { return 2; } }

        /// <summary>
        /// Runs the whole confirmation. Reads go through srequest, which is built on the same
        /// request.Transaction as the saves.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // Every return, success or error, leaves through this using block, which disposes the
            // object returned by BeginTransactionAsync.
            using (await request.BeginTransactionAsync())
            {
                try
                {
                    var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                    var voucherManager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
                    var stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
                    var paymentmanager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();
                    var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();


                    IDictionary<string, object> dictObj = obj;
                    // The fields below come from the nested RequestObj dictionary, not from the
                    // top-level object.
                    IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

                    // paymentid is read as text and parsed to long, and it keys both the payment
                    // and the journal loaded below.
                    var paymentId = (long)Convert.ChangeType(requestObj["paymentid"].ToString(), typeof(long));
                    var decidedDate = Convert.ChangeType(requestObj["decideddate"].ToString(), typeof(string)).ToString();
                    var notes = requestObj["notes"].ToString();
                    // ConfirmPayment holds a JSON DecidePayment whose Payments list carries the
                    // chosen ledgers, their debit and credit amounts, and journal entry ids.
                    var confirmPaymentJson = requestObj["ConfirmPayment"].ToString();

                    var confirmPaymentObj = JsonHelper.DeserializeJson<DecidePayment>(confirmPaymentJson);

                    var paymentStatusId = (int)PaymentStatus.Confirmed;

                    var pEntity = await _repository.GetAsync<PaymentEntity>(srequest, paymentId);

                    var jEntity = await _repository.GetAsync<JournalEntity>(srequest, paymentId);

                    long stageId = 0;

                    bool isPartyDebit;

                    pEntity.PaymentStatusId = paymentStatusId;

                    // Looks up the first stage set for the Confirmed status in the payment's
                    // installed app. With no stage the action stops before anything is saved.
                    var stageInfo = await stageManager.GetFirstStageAsync(srequest, pEntity.InstalledAppId, paymentStatusId);
                    if (stageInfo.Result != null)
                        stageId = stageInfo.Result.StageId;
                    else
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Stage for " + PaymentStatus.Paid.ToString() + "status Does Not Exist.");

                    // A stage id of 0 leaves the payment's current stage unchanged.
                    if ((pEntity.StageId != stageId) && (stageId != 0))
                        pEntity.StageId = stageId;

                    // A '#' in the journal number means no series number has been issued yet. One
                    // is generated from the payment's series against the journalno column, dated
                    // by the journal date. With SeriesId 0 the placeholder number is kept.
                    if (jEntity.JournalNo.Contains("#"))
                    {
                        if (pEntity.SeriesId != 0)
                        {
                            var generateSeries = new GenerateSeries()
                            {
                                SeriesId = pEntity.SeriesId,
                                SeriesColumnName = "journalno",
                                TableName = "galmeliotransact_journals",
                                TransactionDate = jEntity.JournalDate
                            };
                            var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                            if (seriesInfo.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                            }
                            jEntity.JournalNo = seriesInfo.Result.SeriesCode;
                        }
                    }

                    // Receipts treat the party as the debit side, and every other payment type as
                    // the credit side.
                    if (((PaymentType)pEntity.PaymentTypeId) == PaymentType.Receipt)
                        isPartyDebit = true;
                    else
                        isPartyDebit = false;

                    // Example: a Receipt with FirstLedgerId 10, SecondLedgerId 20 and Payments
                    // [{LedgerId 5, Debit 100}, {LedgerId 7, Credit 100}] gives partyLedgerId 20
                    // and creditLedger 7, so paymentAccountId is 7. The lines below then set
                    // FirstLedgerId 7 and SecondLedgerId 20. For other types the party comes from
                    // FirstLedgerId and the account is the highest-debit ledger.
                    var partyLedgerId = isPartyDebit ? Convert.ToInt64(jEntity.SecondLedgerId) : Convert.ToInt64(jEntity.FirstLedgerId);
                    // OrderByDescending is stable, so among rows with equal Debit or Credit the
                    // first in list order wins.
                    var debitLedger = confirmPaymentObj.Payments.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                    var creditLedger = confirmPaymentObj.Payments.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;
                    var paymentAccountId = isPartyDebit ? creditLedger : debitLedger;

                    jEntity.JournalStatusId = (int)JournalStatus.Confirmed;
                    jEntity.FirstLedgerId = isPartyDebit ? paymentAccountId : partyLedgerId;
                    jEntity.RefNo = confirmPaymentObj.RefNo;
                    jEntity.SecondLedgerId = isPartyDebit ? partyLedgerId : paymentAccountId;
                    jEntity.RefDate = Convert.ToDateTime(confirmPaymentObj.RefDate);
                    pEntity.PaymentAccountId = paymentAccountId;
                    // The journal is saved before its entries, so an error here returns before any
                    // entry is touched.
                    var jEntityResult = await _repository.SaveAsync<JournalEntity>(request, jEntity);
                    if (jEntityResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", jEntityResult.Message);
                    }

                    // Outside the multiple-payments mode only the first Payments row is applied. A
                    // JournalEntryId of 0 there is reported as no account selected.
                    if (!(pEntity.PaymentModeId == (int)PaymentMode.MultiplePayments))
                    {
                        var JEntryId = confirmPaymentObj.Payments[0].JournalEntryId;
                        if(JEntryId != 0)
                        {
                            var jeEntity = await _repository.GetAsync<JournalEntryEntity>(srequest,JEntryId);
                            jeEntity.LedgerId = confirmPaymentObj.Payments[0].LedgerId;
                            jeEntity.RefDate = Convert.ToDateTime(confirmPaymentObj.RefDate);
                            jeEntity.RefNo = confirmPaymentObj.RefNo;
                            var jeEntityUpdated = await _repository.SaveAsync<JournalEntryEntity>(request, jeEntity);
                            if (jeEntityUpdated.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", jeEntityUpdated.Message);
                            }
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Account not selected.");
                        }
                    }
                    else
                    {
                        // Rows are saved one by one. A LedgerId of 0 on a later row returns an
                        // error after earlier rows were already saved in this transaction.
                        foreach(JournalEntry payment in confirmPaymentObj.Payments)
                        {
                                if(payment.LedgerId == 0)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Account not selected.");
                                }
                                else
                                {
                                    var jeEntity = await _repository.GetAsync<JournalEntryEntity>(srequest, payment.JournalEntryId);
                                    jeEntity.LedgerId = payment.LedgerId;
                                    jeEntity.RefDate = Convert.ToDateTime(payment.RefDate);
                                    jeEntity.RefNo = payment.RefNo;
                                    var jeEntityUpdated = await _repository.SaveAsync<JournalEntryEntity>(request, jeEntity);
                                    if (jeEntityUpdated.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", jeEntityUpdated.Message);
                                    }
                                }
                        }
                    }

                    // This payment's allocations are loaded to refresh the documents they point to
                    // and to give placeholder references the final journal number.
                    var paymentItems = await voucherManager.GetJournalAllocsAsync(srequest, paymentId);

                    foreach (var paymentItem in paymentItems.Result)
                    {
                        // Only allocations pointing to another allocation (RefAllocId non-zero and
                        // different from their own id) have that target's paid amount recomputed
                        // for this payment.
                        if (paymentItem.JournalAllocId != paymentItem.RefAllocId)
                        {
                            if (paymentItem.RefAllocId != 0)
                            {
                                var Refreshresult = await paymentmanager._RefreshPaidAmountAsync(request, paymentItem.RefAllocId, paymentId);
                                if (Refreshresult.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", Refreshresult.Message);
                                }
                            }

                        }
                        if (paymentItem.RefNo != null)
                        {
                            // A '#' in an allocation's RefNo is replaced with the journal number,
                            // which by now is the generated series code when one was issued above.
                            if (paymentItem.RefNo.Contains("#"))
                            {
                                var jAllocEntity = await _repository.GetAsync<JournalAllocEntity>(srequest, paymentItem.JournalAllocId);
                                jAllocEntity.RefNo = jEntity.JournalNo;
                                var jAlloc = await _repository.SaveAsync<JournalAllocEntity>(request, jAllocEntity);
                                if (jAlloc.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", jAlloc.Message);
                                }
                                jAllocEntity = jAlloc.Result;
                            }
                        }

                    }
                    
                    // The payment is saved last, after journal, entries and allocations, with the
                    // decided date parsed from the form text.
                    pEntity.DecidedDate = Convert.ToDateTime(decidedDate);
                    pEntity.Notes = notes;
                    var pEntityResult = await _repository.SaveAsync<PaymentEntity>(request, pEntity);
                    if (pEntityResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", pEntityResult.Message);
                    }

                    var returnresponse = new FormActionResponse();
                    // The caller gets back the submitted object together with the provider's
                    // default primary key value.
                    returnresponse.Obj = dictObj as ExpandoObject;
                    returnresponse.PkValue = defaultPKValue;

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success.", returnresponse);

                }
                catch (Exception ex)
                {
                    // Any exception, including parse or lookup failures above, becomes an error
                    // response carrying its message.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", ex.Message);
                }
            }
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Payments };
    }
}
