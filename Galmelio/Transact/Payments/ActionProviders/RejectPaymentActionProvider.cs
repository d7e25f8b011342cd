/*
 * Rejects a stored payment as a form action, inside one transaction opened on the incoming
 * request. It reads the posted form values, marks the payment rejected and moves it to its
 * rejected stage, deletes its journal allocations and refreshes the paid amounts those allocations
 * pointed to. When the payment is in cheque or credit card mode, a reversing journal and a
 * confirmed payment of the opposite type are built, reusing an earlier reversal when one already
 * references the journal. A nonzero bounce charge then adds a separate two-line charges journal.
 * Failures come back as error responses rather than exceptions, and success carries the payment id
 * as the key.
 */
namespace Galmelio.Transact.Payments.ActionProviders
{
    using Galmelio.Transact.Accounting;
    using Galmelio.Transact.Accounting.Entities;
    using Galmelio.Transact.Accounting.Enums;
    using Galmelio.Transact.Accounting.Managers;
    using Galmelio.Transact.Accounting.Requests;
    using Galmelio.Transact.Providers;
    using Galmelio.Transact.Payments.Entities;
    using Galmelio.Transact.Payments.Enums;
    using Galmelio.Transact.Payments.Managers;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using Unibase.Core.Helpers;
    using Unibase.Dependency;
    using Unibase.Platform.Apps;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Series;
    using Unibase.Platform.Series.Managers;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Series.Requests;
    using System.Threading.Tasks;
    using System.Data;
    using PaymentStatus = Galmelio.Transact.Payments.Enums.PaymentStatus;
    /// <summary>
    /// Identity properties are constant literals. ExecuteAsync does all the work and calls
    /// GetDataTableAsync unqualified; it is not declared here, so it comes from
    /// BaseFormActionProvider.
    /// </summary>
    public class RejectPaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Public Properties

        /// <summary>
        /// A fixed literal, not derived from this type, so moving or renaming the class leaves the
        /// reported name unchanged.
        /// </summary>
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.Payments.RejectPaymentActionProvider"; }
        }

        public string FormActionName
        {
            get { return "RejectPayment"; }
        }

        public string Description
        {
            get { return "ActionProvider"; }
        }

        /// <summary>
        /// Taken from the shared Actions key table, the same table AppliedApps draws its key from.
        /// </summary>
        public UniqueKey UniqueId
        {
            get { return Actions.RejectPayment; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns an error response at the first failed lookup, save or series step, so later
        /// steps only run when every earlier one succeeded. The catch at the end turns any thrown
        /// exception, such as a missing form key or bad number text, into an error response with
        /// the exception message.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var oldPKValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The disposable from BeginTransactionAsync is disposed on every exit from this block,
            // including the early error returns and the catch.
            using (await request.BeginTransactionAsync())
            {
                try
                {                  
                    // The select request shares request.Transaction, so reads made through
                    // srequest take part in the same transaction as the writes made through
                    // request.
                    var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                    var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                    var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                    var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                    var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    var appManager = DependencyConfig.Resolve<IAppManager>();
                    var stageManager = DependencyConfig.Resolve<IStageManager>();
                    // The request object is read as a string-keyed dictionary. A key missing from
                    // the posted form throws, and the catch turns that into an error response.
                    var dictObj = (IDictionary<string, object>)obj;                    
                    // Convert.ToString turns a null value into an empty string, and
                    // Convert.ToInt64 then throws on it. A payment id must therefore be present
                    // and numeric.
                    long paymentId = Convert.ToInt64(Convert.ToString(dictObj["paymentid"]));
                    int paymentModeId = Convert.ToInt32((Convert.ToString(dictObj["paymentmodeid"])));
                    // Convert.ToDateTime on a null object gives DateTime.MinValue rather than
                    // throwing. That value then flows into ToDepositDate, DecidedDate and the
                    // charges journal date.
                    DateTime paymentDate = Convert.ToDateTime(dictObj["decideddate"]);
                    decimal bounceCharges = 0;
                    // An empty debit field leaves the charges at zero, which skips the bounce
                    // charges journal at the end.
                    if (Convert.ToString(dictObj["debit"]) != "")
                    {                      
						bounceCharges = Convert.ToDecimal(Convert.ToString(dictObj["debit"]));
                    }
                    // An empty ledger field gives 0. That 0 then becomes the credit ledger of the
                    // charges journal if charges are present.
                    long bounceAccountId = Convert.ToString(dictObj["secondledgerid"]) != "" ? Convert.ToInt64(dictObj["secondledgerid"]) : 0;
                    // Convert.ToBoolean accepts only true/false text. An empty or null field
                    // throws into the catch.
                    bool isChequeBounce = Convert.ToBoolean(Convert.ToString(dictObj["issystemgenerated"]));
                    string rejectedDescription = Convert.ToString(dictObj["notes"]);
                    // The incoming default key is replaced, so the success response always carries
                    // the rejected payment's id.
                    defaultPKValue = paymentId;
                    var oldinfo = await paymentManager.GetPaymentAsync(srequest, paymentId);
                    long CurrencyId = 0;
                    // Currency falls back in order: the payment's own currency, then the
                    // identity's basecurrencyid setting, then 0. For example, a stored currency of
                    // 0 with basecurrencyid 3 gives 3. Without settings it gives 0. If the payment
                    // info is not found, CurrencyId stays 0.
                    if(oldinfo.Result != null)
                    {
                        CurrencyId = oldinfo.Result.CurrencyId;
                        CurrencyId = CurrencyId == 0 ? (request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting<long>("basecurrencyid"))) : CurrencyId;
                    }

                    // Both entities are loaded by paymentId, so this code relies on a payment and
                    // its journal sharing the same key.
                    var pEntity = await BaseManager._repository.GetAsync<PaymentEntity>(srequest, paymentId);
                    var jEntity = await BaseManager._repository.GetAsync<JournalEntity>(srequest, paymentId);
                    int paymentStatusId = (int)PaymentStatus.Rejected;
                    // The reversal takes the opposite type: a Receipt is reversed by a Payment,
                    // and any other type is reversed by a Receipt.
                    int reverseEntryPaymentTypeId = pEntity.PaymentTypeId == (int)PaymentType.Receipt ? (int)(PaymentType.Payment) : (int)(PaymentType.Receipt);
                    SelectResponse<Galmelio.Transact.Accounting.Infos.JournalEntry> JrEntry = new SelectResponse<Galmelio.Transact.Accounting.Infos.JournalEntry>();
                    // These journal entries of the payment supply the contact line for the
                    // nonadjustable allocation and the lines that get mirrored into the reversal.
                    var paymentJEntries = await paymentManager._GetPaymentsAsync(srequest, paymentId);
                    long stageId = 0;
                    long PaymentAccountId = pEntity.PaymentAccountId;
                    // Cheque payments go back to drafted and others to cleared. The change lives
                    // only on jEntity, and it reaches the store through the journal save inside
                    // the cheque reversal branch.
                    jEntity.JournalStatusId = (paymentModeId == (int)Galmelio.Transact.Payments.Enums.PaymentMode.Cheque) ? (int)(Galmelio.Transact.Accounting.Enums.JournalStatus.Drafted) : (int)(Galmelio.Transact.Accounting.Enums.JournalStatus.Cleared);
                    string appUniqueKey = "";
                    long revInstalledAppId = 0;
                    int reverseEntryJournalTypeId = 0;
                    // The numeric reversing type picks which installed app key the reversal
                    // journal and payment are filed under.
                    if (reverseEntryPaymentTypeId == 2)
                        appUniqueKey = "Galmelio_Extension_Transact_Payments_App_Payments";
                    else
                        appUniqueKey = "Galmelio_Extension_Transact_Receipts_App_Receipts";
                    // The branch comes from the identity's branchid setting. It is 0 when the
                    // identity has no settings, which stops the action with an error.
                    long branchid = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
                    if (branchid == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Default branch is not configured.");

                    }
                    // When installed apps are returned, the first one's id becomes the owning app
                    // of the reversal journal and the reversal payment.
                    var installedAppInfoAsync = await appManager.GetInstalledAppsAsync(srequest, appUniqueKey);
                    var installedAppInfo = installedAppInfoAsync.Result;
                    if (installedAppInfo != null)
                    {
                        revInstalledAppId = installedAppInfo.FirstOrDefault().InstalledAppId;
                    }
                    // The reversal's journal type depends on both the payment mode and the
                    // reversing payment type. There is no fallback, so a missing mapping ends the
                    // action.
                    var journalTypeInfo = await voucherManager.GetPaymentModeJournalTypeAsync(srequest, paymentModeId, reverseEntryPaymentTypeId);
                    if (journalTypeInfo.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + ((Galmelio.Transact.Payments.Enums.PaymentMode)paymentModeId).ToString());
                    }
                    reverseEntryJournalTypeId = journalTypeInfo.Result.JournalTypeId;



                    // The rejected stage is looked up in the payment's own installed app. With no
                    // such stage, the action returns a 417 error before anything is written.
                    var stageInfo = await stageManager.GetFirstStageAsync(srequest, pEntity.InstalledAppId, Convert.ToInt32(paymentStatusId));
                    if (stageInfo.Result != null)
                        stageId = stageInfo.Result.StageId;
                    else
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Stage for " + ((PaymentStatus)paymentStatusId).ToString() + "status Does Not Exist.");
                    // The stage is only reassigned when it differs, and never to 0.
                    if (pEntity.StageId != stageId)
                    {
                        if (stageId != 0)
                            pEntity.StageId = stageId;
                    }
                    // The decided date from the form is stored as the to-deposit date. Advance and
                    // consumed amounts are reset to zero, since the payment no longer settles
                    // anything.
                    pEntity.PaymentStatusId = (long)paymentStatusId;
                    pEntity.ToDepositDate = paymentDate;
                    pEntity.AdvanceAmount = pEntity.ConsumedAmount = 0;
                    pEntity.Notes = Convert.ToString(rejectedDescription);
                    pEntity.BounceCharges = bounceCharges;
                    // Every allocation of the payment is deleted. Those that referenced another
                    // allocation get that allocation's paid amount recomputed, and a failed
                    // refresh stops the action. This happens before the payment save below.
                    var jallocs = await voucherManager.GetJournalAllocsAsync(srequest, paymentId);
                    foreach (var jalloc in jallocs.Result)
                    {
                        await BaseManager._repository.DeleteAsync<JournalAllocEntity>(request, jalloc.JournalAllocId);
                        if(jalloc.RefAllocId!=0)
                        {
                            var Refreshresult = await paymentManager._RefreshPaidAmountAsync(request,jalloc.RefAllocId, paymentId);
                            if (Refreshresult.Status == ResponseStatus.Failed)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", Refreshresult.Message);
                            }
                        }
                    }
                    // The saved payment only stops the flow on an Error status.
                    var pEntityResult = await BaseManager._repository.SaveAsync<PaymentEntity>(request, pEntity);
                    if (pEntityResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", pEntityResult.Message);
                    }
                    // Cheque mode is compared alongside CreditCard. Even then, the
                    // reversal is built only when at least one journal entry is in Cheque mode.
                    if (paymentModeId == (int)PaymentMode.Cheque||paymentModeId == (int)Galmelio.Transact.Payments.Enums.PaymentMode.CreditCard)
                    {
                        // The reversal is built only when the payment's journal entries include a
                        // cheque-mode line.
                        var jEInfo = await voucherManager.GetJournalEntriesAsync(srequest, paymentId);
                        var isChequeEntry = jEInfo.Result.FindAll(x => x.PaymentModeId == (int)Galmelio.Transact.Payments.Enums.PaymentMode.Cheque);
                        if (isChequeEntry.Count > 0)
                        {
                            // The first entry with a nonzero contact anchors the nonadjustable
                            // allocation.
                            Galmelio.Transact.Accounting.Infos.JournalEntry customerJEntry = paymentJEntries.Result.Find(x => x.ContactId !=0);
                            // The amount side follows the original payment type. A Receipt with a
                            // total of 500 gives Credit 500 and Debit 0, a Payment gives Debit
                            // 500, and any other type leaves both at 0.
                            JournalAlloc advAllocReq = new JournalAlloc()
                            {
                                JournalAllocId = 0,
                                AllocType = JournalAllocType.Nonadjustable,
                                Credit = pEntity.PaymentTypeId == (int)PaymentType.Receipt ? jEntity.TotalAmount : 0,
                                Debit = pEntity.PaymentTypeId == (int)PaymentType.Payment ? jEntity.TotalAmount : 0,
                                JournalId = paymentId,
                                LedgerId = jEntity.SecondLedgerId,
                                Notes = jEntity.Notes,
                                RefNo = "",
                                JournalEntryId = customerJEntry.JournalEntryId
                            };
                            // Its saved allocation id is reused below as RefAllocId of the advance
                            // allocation on each contact line of the reversal.
                            var jallocResult = await voucherManager.SaveJournalAllocAsync(request, advAllocReq);
                            // The series setting is chosen by reversal journal type and branch.
                            // Its LedgerId also steers the ledger choice of the reversal below.
                            var settingInfo = await paymentManager.GetSeriesSettingAsync(srequest, reverseEntryJournalTypeId, branchid);
                            if (settingInfo.Result == null)
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Configure Series in Settings for '" + journalTypeInfo.Result.JournalTypeName + "'");
                            else
                            {
                                // The series code is generated for the journalno column of the
                                // journals table, dated at the original journal's date.
                                GenerateSeries generateSeries = new GenerateSeries()
                                {
                                    SeriesId = settingInfo.Result.SeriesId,
                                    SeriesColumnName = "journalno",
                                    TableName = "galmeliotransact_journals",
                                    TransactionDate = jEntity.JournalDate
                                };
                                var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);                                
                                if (seriesInfo.Status == ResponseStatus.Failed)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                                }
                                // This first code becomes the reversal's number, unless it is
                                // spent on renumbering the original journal below.
                                string reverseJournalNo = seriesInfo.Result.SeriesCode;
                                // confirm reject journal entry
                                long reverseJFirstLedger = jEntity.SecondLedgerId;
                                long reverseJSecondLedger = jEntity.FirstLedgerId;

								//update the reference payment journal no in jrenry in case of journal no saved with "#"

                                string journalno = jEntity.JournalNo;                              
                                // A number containing "#" is replaced by the code just generated.
                                // That code is then used up, so a second code is generated for the
                                // reversal. For example, "#5" becomes code A and the reversal gets
                                // code B. Without "#", the reversal takes code A.
                                if (jEntity.JournalNo.Contains("#"))
                                {
                                    jEntity.JournalNo = reverseJournalNo; 
                                }
                                // The journal gets the resolved currency only when it has none of
                                // its own.
                                jEntity.CurrencyId = jEntity.CurrencyId == 0 ? CurrencyId : jEntity.CurrencyId;
                                var jEntityResult = await BaseManager._repository.SaveAsync<JournalEntity>(request, jEntity);
                                if (jEntityResult.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", jEntityResult.Message);
                                }
                                if (journalno.Contains("#"))
                                {
                                    var nextSeriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                                    if (nextSeriesInfo.Status == ResponseStatus.Failed)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", nextSeriesInfo.Message);
                                    }
                                    reverseJournalNo = nextSeriesInfo.Result.SeriesCode;
                                }
                                // Ledger order depends on whether the series setting's ledger is
                                // already on the original journal. For a Payment reversal, a
                                // second ledger different from the setting's ledger keeps the
                                // original order. Otherwise the reversal's second ledger becomes
                                // the setting's ledger and the swapped first ledger stays.
                                if (jEntity.SecondLedgerId != settingInfo.Result.LedgerId && reverseEntryPaymentTypeId == (int)PaymentType.Payment)
                                {
                                    reverseJSecondLedger = jEntity.SecondLedgerId;
                                    reverseJFirstLedger = jEntity.FirstLedgerId;
                                }
                                else if (jEntity.SecondLedgerId == settingInfo.Result.LedgerId && reverseEntryPaymentTypeId == (int)PaymentType.Payment)
                                {
                                    reverseJSecondLedger = settingInfo.Result.LedgerId;
                                }
                                // This mirrors the check above for a Receipt reversal, keyed on
                                // the first ledger. Only one of the two pairs of checks can apply,
                                // because the reversing type is either Payment or Receipt.
                                if (jEntity.FirstLedgerId != settingInfo.Result.LedgerId && reverseEntryPaymentTypeId == (int)PaymentType.Receipt)
                                {
                                    reverseJFirstLedger = jEntity.FirstLedgerId;
                                    reverseJSecondLedger = jEntity.SecondLedgerId;
                                }
                                else if (jEntity.FirstLedgerId == settingInfo.Result.LedgerId && reverseEntryPaymentTypeId == (int)PaymentType.Receipt)
                                {
                                    reverseJFirstLedger = settingInfo.Result.LedgerId;
                                }
                                // The reversal payment's stage is looked up in the reversal app
                                // rather than the original payment's app.
                                var confirmedStageInfo = await stageManager.GetFirstStageAsync(srequest, revInstalledAppId, 4);
                                long confirmedStageId = confirmedStageInfo.Result.StageId;
                                // The lookup is by the journal's current number, after any
                                // renumbering above.
                                var journalInfo = await voucherManager.GetJournalAsync(srequest, jEntity.JournalNo);
                                long journalId = journalInfo.Result.JournalId;
								// The self-join pairs this journal with any journal whose refno
								// equals its number, which is how an existing reversal is found,
								// since the reversal's RefNo is set to the original number. The
								// left join still returns the journal's own row when no reversal
								// exists, with null ref columns.
								var jselect = new Select("galmeliotransact_journals")
							            .Columns("j.refno as refrefno, j.journalid as refjournalid, j.journalno as refjournalno, galmeliotransact_journals.journalid as jjournalid, galmeliotransact_journals.journalno as jjournalno,galmeliotransact_journals.refno as jrefno")
                                        .LeftOuterJoin("galmeliotransact_journals as j", Exp.EqColumns("galmeliotransact_journals.journalno","j.refno"))
                                        .Where(Exp.Eq("galmeliotransact_journals.journalid", journalId));
                                var jparam = jselect.GetParameters(SqlDialect.Default());
                                var journalData = await GetDataTableAsync(srequest, jselect, jparam);
                                string oldJournalNo = "";
                                bool newEntry = false;
                                string refNo = "";
                                long oldPaymentId = 0;
                                long oldJournalId = 0;
                                // Each row overwrites the result, so the last row decides. A null
                                // ref column converts to an empty string. A refno that is empty or
                                // "NA" means a new reversal with the fresh number. Any other refno
                                // means reusing that journal's number and id, so the save updates
                                // it instead of inserting.
                                if (journalData.Rows.Count > 0)
                                {
                                    for (int i = 0; i < journalData.Rows.Count; i++)
                                    {
                                        refNo = Convert.ToString(journalData.Rows[i]["refrefno"]);
                                        if (refNo != "" && refNo != "NA")
                                        {
                                            oldJournalNo = Convert.ToString(journalData.Rows[i]["refjournalno"]);
                                            newEntry = false;
                                            oldJournalId = Convert.ToInt64(journalData.Rows[i]["refjournalid"]);
                                        }
                                        else
                                        {
                                            newEntry = true;
                                            oldJournalNo = reverseJournalNo;
                                            oldJournalId = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // No row at all, such as when the journal id matched nothing,
                                    // also means a new reversal.
                                    newEntry = true;
                                    oldJournalNo = reverseJournalNo;
                                }
                                // The reversal is saved drafted and system generated. Its RefNo
                                // carries the original journal number, which is what the self-join
                                // above matches on a later rejection of the same journal.
                                var reverseJEntity = new JournalEntity
                                {
                                    __IsNewEntity = newEntry,
                                    __Id = oldJournalId,
                                    BankBranch = jEntity.BankBranch,
                                    BankId = jEntity.BankId,
                                    BankRefDate = jEntity.BankRefDate,
                                    BankRefNo = jEntity.BankRefNo,
                                    BranchId = jEntity.BranchId,
                                    ContactId = jEntity.ContactId,
                                    IsSystemGenerated = true,
                                    JournalDate = jEntity.JournalDate,
                                    JournalStatusId = (int)JournalStatus.Drafted,
                                    JournalTypeId = reverseEntryJournalTypeId,
                                    Notes = jEntity.Notes,
                                    PaymentModeId = paymentModeId,
                                    DecimalPoints = 0,
                                    RefId = "0",
                                    RefNo = jEntity.JournalNo,
                                    ReconcileNo = "0",
                                    SeriesId = settingInfo.Result.SeriesId,
                                    RefDate = jEntity.RefDate,
                                    TempJournalNo = "",
                                    TotalAmount = jEntity.TotalAmount,
                                    JournalNo = oldJournalNo,
                                    FirstLedgerId = reverseJFirstLedger,
                                    SecondLedgerId = reverseJSecondLedger,
                                    InstalledAppId = revInstalledAppId,
                                    ConversionRate = jEntity.ConversionRate == 0 ? 1 : jEntity.ConversionRate,
                                    CurrencyId = CurrencyId
                                };
                                var reverseJEntries = new List<JournalEntry>();
                                if (paymentJEntries.Result != null)
                                {
                                    foreach (var pJEntry in paymentJEntries.Result)
                                    {
                                        var reverseJAllocs = new List<JournalAlloc>();
                                        // Each original line is reloaded as an entity to read its
                                        // debit and credit, which are then mirrored.
                                        var jeEntity = await BaseManager._repository.GetAsync<JournalEntryEntity>(srequest, pJEntry.JournalEntryId);
                                        decimal debit = 0.00M, credit = 0.00M;
                                        // Sides are swapped. Debit 500 becomes credit 500. If a
                                        // line has both sides set, the credit check runs last and
                                        // wins: debit 200 with credit 50 gives debit 50 and credit
                                        // 0.
                                        if (jeEntity.Debit > 0.00M)
                                        {
                                            debit = 0.00M;
                                            credit = jeEntity.Debit;
                                        }
                                        if (jeEntity.Credit > 0.00M)
                                        {
                                            credit = 0.00M;
                                            debit = jeEntity.Credit;
                                        }
                                        // Contact lines get an advance allocation on the side
                                        // opposite the nonadjustable one. An original Receipt of
                                        // 500 gives Debit 500 here against Credit 500 there.
                                        // RefAllocId links the two allocations.
                                        if (jeEntity.ContactId != 0)
                                        {
                                            long ledgerid = 0;
                                            if (reverseEntryPaymentTypeId == (int)PaymentType.Receipt)
                                            {
                                                ledgerid = Convert.ToInt64(jEntity.SecondLedgerId);
                                            }
                                            else
                                            {
                                                ledgerid = Convert.ToInt64(jEntity.FirstLedgerId);
                                            }
                                            JournalAlloc allocReq = new JournalAlloc()
                                            {
                                                JournalAllocId = 0,
                                                AllocType = JournalAllocType.Advance,
                                                Credit = pEntity.PaymentTypeId == (int)PaymentType.Payment ? jEntity.TotalAmount : 0,
                                                Debit = pEntity.PaymentTypeId == (int)PaymentType.Receipt ? jEntity.TotalAmount : 0,
                                                JournalId = pEntity.PaymentId,
                                                LedgerId = ledgerid,
                                                Notes = jEntity.Notes,
                                                RefAllocId = jallocResult.Result.JournalAllocId,
                                                RefNo = ""
                                            };
                                            reverseJAllocs.Add(allocReq);
                                        }
                                        // Lines with a payment mode are moved onto the original
                                        // journal's ledger on the reversing side. Lines whose
                                        // payment mode is 0 keep their own ledger.
                                        long ledger = 0;
                                        if (reverseEntryPaymentTypeId == (int)PaymentType.Receipt)
                                        {
                                            ledger = Convert.ToInt64(jEntity.FirstLedgerId);
                                        }
                                        else
                                        {
                                            ledger = Convert.ToInt64(jEntity.SecondLedgerId);
                                        }
                                        var reverseJEntry = new JournalEntry()
                                        {
                                            JournalEntryId = 0,
                                            CanInclude = jeEntity.CanInclude,
                                            BankBranch = jeEntity.BankBranch,
                                            BankId = jeEntity.BankId,
                                            ChequeDate = jeEntity.ChequeDate,
                                            ChequeNo = jeEntity.ChequeNo,
                                            ContactId = jeEntity.ContactId,
                                            Description = jeEntity.Description,
                                            RefDate = jeEntity.RefDate,
                                            RefNo = jeEntity.RefNo,
                                            PaymentModeId = jeEntity.PaymentModeId,
                                            TaxGroupId = jeEntity.TaxGroupId,
                                            LedgerId = jeEntity.PaymentModeId == 0 ? jeEntity.LedgerId : ledger,
                                            Debit = debit,
                                            Credit = credit,
                                            JournalAllocations = reverseJAllocs
                                        };
                                        reverseJEntries.Add(reverseJEntry);
                                    }
                                }
                                // The saved entity replaces the local one so that its assigned
                                // __Id is available below.
                                var reverseJEntityAsync = await BaseManager._repository.SaveAsync<JournalEntity>(request, reverseJEntity);
                                reverseJEntity = reverseJEntityAsync.Result;
                                // The same rows are walked again, this time to pick the reversal
                                // payment's id. It is either the referenced journal's id or the
                                // new reversal journal's id, so the reversal payment shares its
                                // key with its journal, as the original payment does. With no rows
                                // it stays 0.
                                if (journalData.Rows.Count > 0)
                                {
                                    for (int i = 0; i < journalData.Rows.Count; i++)
                                    {
                                        refNo = Convert.ToString(journalData.Rows[i]["refrefno"]);
                                        if (refNo != "" && refNo != "NA")
                                        {
                                            oldJournalNo = Convert.ToString(journalData.Rows[i]["refjournalno"]);
                                            newEntry = false;
                                            oldPaymentId = Convert.ToInt64(journalData.Rows[i]["refjournalid"]);
                                        }
                                        else
                                        {
                                            newEntry = true;
                                            oldJournalNo = reverseJournalNo;
                                            oldPaymentId = reverseJEntity.__Id;
                                        }
                                    }
                                }
                                // The reversal payment is confirmed, has the opposite type and
                                // carries the full journal total. Contact, accounts, discount and
                                // dates are copied from the original payment's info.
                                var reversePaymentEntity = new PaymentEntity
                                {
                                    __IsNewEntity = newEntry,
                                    PaymentId = oldPaymentId,
                                    __Id = oldPaymentId,
                                    PaymentTypeId = reverseEntryPaymentTypeId,
                                    PaymentStatusId = (int)PaymentStatus.Confirmed,
                                    AdvanceAmount = 0,
                                    PaymentAmount = jEntity.TotalAmount,
                                    SeriesId = settingInfo.Result.SeriesId,
                                    StageId = confirmedStageId,
                                    OrgContactId = oldinfo.Result.OrgContactId,
                                    ContactId = oldinfo.Result.ContactId,
                                    Notes = jEntity.Notes,
                                    PaymentModeId = paymentModeId,
                                    InstalledAppId = revInstalledAppId,
                                    PaymentAccountId = oldinfo.Result.PaymentAccountId,
                                    DiscountAmount = oldinfo.Result.DiscountAmount,
                                    DiscountAccountId = oldinfo.Result.DiscountAccountId,
                                    DecidedBy = oldinfo.Result.DecidedBy,
                                    DecidedDate = paymentDate,
                                    ToDepositDate = oldinfo.Result.ToDepositDate,
                                    DepositedDate = oldinfo.Result.DepositedDate,
                                    TemplateId = oldinfo.Result.TemplateId,
                                    LobId = oldinfo.Result.LobId
                                };
                                var reversePaymentEntityAsync = await BaseManager._repository.SaveAsync<PaymentEntity>(request, reversePaymentEntity);
                                reversePaymentEntity = reversePaymentEntityAsync.Result;
                                // The mirrored lines are only saved when the reversal journal
                                // received a nonzero id. A failed voucher save returns 417.
                                if (reverseJEntity.__Id != 0)
                                {
                                    var journalReq = new Journal();
                                    journalReq.JournalId = reverseJEntity.__Id;
                                    journalReq.JournalNo = reverseJEntity.JournalNo;
                                    var result = await voucherManager.SaveVoucherAsync(request, journalReq, reverseJEntries,false);
                                    if (result.Status == ResponseStatus.Failed)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message);
                                    }
                                }
                            }
                        }
                    }
                    // Any nonzero charge, including a negative one, produces the charges journal.
                    if (bounceCharges != 0.00m)
                    {
                        long jSeriesId = 0;
                        string jSeriesNo = "";
                        // The default voucher series comes back as text and is deserialized into a
                        // Voucher. Empty text or a series id of 0 both give the same error.
                        var defaultVoucherSeries = await voucherManager.GetDefaultVoucherSeriesAsync(srequest);
                        if (string.IsNullOrEmpty(defaultVoucherSeries.Result?.ToString()))
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For Voucher is not found.");
                        }

                        var defaultVoucherSeriesInfo = JsonHelper.DeserializeJson<Voucher>(defaultVoucherSeries.Result);
                        jSeriesId = defaultVoucherSeriesInfo.SeriesId;

                        if (jSeriesId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For Voucher is not found.");
                        }

                        // Unlike the reversal, the charges journal number is dated at the current
                        // time, not at the journal date.
                        GenerateSeries generateSeries = new GenerateSeries()
                        {
                            SeriesId = jSeriesId,
                            SeriesColumnName = "journalno",
                            TableName = "galmeliotransact_journals",
                            TransactionDate = DateTime.Now
                        };
                        var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                        if (seriesInfo.Status == ResponseStatus.Failed)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                        }
                        jSeriesNo = seriesInfo.Result.SeriesCode;

                        // The debit side of the charges is the ledger tied to the payment's
                        // contact.
                        var bankFirstLedgerId = await ledgerManager.GetLedgerByContactIdAsync(srequest, oldinfo.Result.ContactId);

                        // The charges journal is new, drafted and references the original journal
                        // number. It debits the contact's ledger and credits the bounce account
                        // taken from the form.
                        var bankChargesJournal = new JournalEntity
                        {
                            __IsNewEntity = true,
                            JournalDate = paymentDate,
                            JournalTypeId = reverseEntryJournalTypeId,
                            RefNo = jEntity.JournalNo,
                            RefDate = oldinfo.Result.PaymentDate,
                            JournalNo = jSeriesNo,
                            SeriesId = jSeriesId,
                            TotalAmount = bounceCharges,
                            FirstLedgerId = bankFirstLedgerId.Result.LedgerId,
                            SecondLedgerId = Convert.ToInt64(bounceAccountId),
                            BranchId = oldinfo.Result.BranchId,
                            JournalStatusId = (int)JournalStatus.Drafted,
                            ContactId = oldinfo.Result.ContactId,
                            BankId = oldinfo.Result.BankId,
                            BankBranch = oldinfo.Result.BankBranch,
                            BankRefDate = oldinfo.Result.BankRefDate,
                            BankRefNo = oldinfo.Result.BankRefNo,
                            CurrencyId = CurrencyId,
                            ConversionRate = oldinfo.Result.ConversionRate == 0 ? 1 : oldinfo.Result.ConversionRate,
                            Notes = "Being Cheque of " + oldinfo.Result.ContactName + "of " + oldinfo.Result.ChequeNo + " dishonoured and Bank Charges ",
                        };

                        // The journal is saved first so that its assigned __Id can be put on the
                        // lines and the allocation.
                        var bankChargesJournalAsync = await BaseManager._repository.SaveAsync<JournalEntity>(request, bankChargesJournal);
                        bankChargesJournal = bankChargesJournalAsync.Result;

                        var bankChargesJournalReq = new Journal()
                        {
                            JournalId = bankChargesJournal.__Id,
                            JournalNo = bankChargesJournal.JournalNo,
                            JournalDate = bankChargesJournal.JournalDate,
                            Notes = bankChargesJournal.Notes,
                            InstalledAppId = bankChargesJournal.InstalledAppId
                        };

                        // A nonadjustable allocation of the charge on the contact's ledger is
                        // attached to the credit line.
                        var jalloc = new JournalAlloc()
                        {
                            AllocType = JournalAllocType.Nonadjustable,
                            AllocTypeId = (int)JournalAllocType.Nonadjustable,
                            JournalId = bankChargesJournal.__Id,
                            RefAllocId = 0,
                            LedgerId = bankChargesJournal.FirstLedgerId,
                            Notes = "",
                            Credit = 0,
                            Debit = bounceCharges,
                        };

                        List<JournalAlloc> jAllocList = new List<JournalAlloc>();
                        jAllocList.Add(jalloc);

                        var bankChargesJEntries = new List<JournalEntry>();
                        // The two lines balance each other. A charge of 150 gives debit 150 on the
                        // contact's ledger and credit 150 on the bounce account.
                        var bankChargesJEDebit = new JournalEntry
                        {
                            JournalId = bankChargesJournal.__Id,
                            CanInclude = true,
                            Credit = 0,
                            Debit = bounceCharges,
                            Description = bankChargesJournal.Notes,
                            LedgerId = bankChargesJournal.FirstLedgerId,
                            ContactId = bankChargesJournal.ContactId
                        };
                        bankChargesJEntries.Add(bankChargesJEDebit);

                        var bankChargesJECredit = new JournalEntry
                        {
                            JournalId = bankChargesJournal.__Id,
                            CanInclude = true,
                            Credit = bounceCharges,
                            Debit = 0,
                            Description = bankChargesJournal.Notes,
                            LedgerId = bankChargesJournal.SecondLedgerId,
                            JournalAllocations = jAllocList,
                            ContactId = bankChargesJournal.ContactId
                        };
                        bankChargesJEntries.Add(bankChargesJECredit);


                        // A failed save of the charges voucher returns 417.
                        var result = await voucherManager.SaveVoucherAsync(request, bankChargesJournalReq, bankChargesJEntries,false);
                        if (result.Status == ResponseStatus.Failed)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message);
                        }
                    }
                    // Obj is left null, and only the payment key is returned to the form.
                    var returnresponse = new FormActionResponse();
                    returnresponse.Obj = null;
                    returnresponse.PkValue = defaultPKValue;

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success.", returnresponse);
                }
                catch (Exception ex)
                {
                    // Every exception thrown inside the transaction block ends here and is
                    // reported with its message and an "error" code.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", ex.Message);
                }
            }                
        }
        /// <summary>
        /// A new single-item list is built on each read, so callers cannot change a shared
        /// instance.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.Payments }; }
        }
        #endregion
    }
}
