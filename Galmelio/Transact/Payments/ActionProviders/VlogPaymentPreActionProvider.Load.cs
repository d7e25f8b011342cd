/*
 * Prepares a payment or receipt form submission before it is saved. LoadAsync reads the incoming
 * field set, checks the payment entries and dues, resolves the journal type, party contact,
 * series, ledgers, stage and template through resolved managers, and writes the results back into
 * that same field set. The req object is both input and output: most fields are overwritten only
 * when their key already exists, and the changed object is returned as the form response. Requests
 * flagged IsIntegrationData get extra steps that resolve ledgers by name and contacts by CIN, and
 * that build dues and advance allocations. Requests flagged isintegration skip the series, ledger
 * and permission work and only receive a first stage.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Managers;
using GalmelioTransact_Enums = Galmelio.Transact.Payments.Enums;
using InfoJournalEntry = Galmelio.Transact.Accounting.Infos.JournalEntry;
using InfoJournalAlloc = Galmelio.Transact.Accounting.Infos.JournalAlloc;
using RequestJournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using RequestJournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class VlogPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Runs once per form load. providerObject supplies the field set and the default key, and
        /// request supplies the identity, the permission-check switch and the basis for every
        /// manager query.
        /// </summary>
        public override async Task<ActionResponse<FormActionResponse>> LoadAsync(FormActionProvider providerObject, Request request)
        {
            var id = providerObject.IdValue;
            var reqObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            // Passed through unchanged as the PkValue of the response.
            var defPKValue = providerObject.DefaultPKValue;

            try
            {
                var paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                var contactManager = DependencyConfig.Resolve<IContactManager>();
                var orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
                var stageManager = DependencyConfig.Resolve<IStageManager>();
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                var templateManager = DependencyConfig.Resolve<ITemplateManager>();
                var addressManager = DependencyConfig.Resolve<IAddressManager>();

                // The same voucher_request object goes to every manager call below, and the Filter
                // calls further down act on this shared object rather than on a copy made for one
                // call.
                var voucher_request = SelectRequest.FromRequest(request);
                var req = reqObject;
                long JournalId = 0;
                string journalNo = string.Empty;
                int paymentTypeId = 0;
                string ledgerType = string.Empty;
                long contactId = 0;
                long orgContactId = 0;
                string contactName = string.Empty;
                int paymentModeId = 0;
                int journalTypeId = 0;
                string journalTypeName = string.Empty;
                long appId = 0;
                // Starts at 1. The isintegration branch and the permission step for new journals
                // replace it, and the final value drives the first-stage lookup and the
                // paymentstatusid field.
                int appModuleTypeId = 1;
                List<InfoJournalEntry> PaymentEntries = new List<InfoJournalEntry>();
                long branchId = 0;
                long paymentAccountId = 0;
                // Id of the party's own ledger. The non-integration branch fills it from the
                // contact's ledger and uses it for the first and second ledger fields.
                long parenetLedgerId = 0;
                decimal totalPaymentAmount = 0;
                bool isPayment = false;
                // stageid must be present and numeric, because a null or non-numeric value throws
                // here and the catch at the end turns that into an error response.
                long stageId = Convert.ToInt64(req["stageid"].ToString());
                string chequeNo = string.Empty;
                DateTime cheqBankDate = DateTime.MinValue;
                long cheqBankId = 0;
                string cheqBankBranch = "";
                decimal walletAmount = 0;
                decimal additionalAmount = 0;
                // journalid and journalno are optional. A missing or zero journal id marks a new
                // journal, and that drives the branch, permission, refno and numbering logic
                // below.
                if (req.ContainsKey("journalid"))
                {
                    JournalId = Convert.ChangeType(req["journalid"].ToString(), typeof(long));
                }
                if (req.ContainsKey("journalno"))
                {
                    journalNo = Convert.ChangeType(req["journalno"].ToString(), typeof(string));
                }
                // Recorded in the field set so that later form steps can see whether this load is
                // for a new journal.
                req.Add("isNew", JournalId == 0 ? true : false);
                // A new journal takes its branch from the user's branchid identity setting, and 0
                // when the identity has no settings. An existing journal keeps the branchid
                // already stored in the form. A branch of 0 later blocks series lookup with
                // "Default branch is not configured."
                if (JournalId == 0)
                {
                    branchId = voucher_request.Identity.Settings == null ? (long)0 : Convert.ToInt64(voucher_request.Identity.GetSetting("branchid").SettingValue);
                }
                else
                {
                    branchId = Convert.ChangeType(req["branchid"].ToString(), typeof(long));
                }
                if (req.ContainsKey("paymenttypeid"))
                {
                    paymentTypeId = Convert.ChangeType(req["paymenttypeid"].ToString(), typeof(int));
                }
                // Enum.ToObject does not validate the number. Any paymenttypeid other than
                // Payment, including a missing one (0), is therefore handled as a receipt
                // throughout.
                PaymentType type = (PaymentType)Enum.ToObject(typeof(GalmelioTransact_Enums.PaymentType), paymentTypeId);
                // ledgerType is the key used later to find the installed payments or receipts app.
                // Its id becomes installedappid and selects the stage and template.
                if (paymentTypeId == (int)PaymentType.Payment)
                    ledgerType = "Galmelio_Extension_Transact_Payments_App_Payments";
                else
                    ledgerType = "Galmelio_Extension_Transact_Receipts_App_Receipts";
                if (type == PaymentType.Payment)
                    isPayment = true;
                else
                    isPayment = false;
                // PaymentEntries is required. Every later step reads its first entry, so an empty
                // or missing list throws further down and ends up in the catch.
                var paymentEntriesJson = req["PaymentEntries"].ToString();
                PaymentEntries = JsonHelper.DeserializeJson<List<InfoJournalEntry>>(paymentEntriesJson);
                if (PaymentEntries != null && PaymentEntries.Count > 0)
                {
                    // A cheque may only be the sole entry. Two entries where one is a cheque
                    // return error 417. With a single cheque entry, index 0 is that cheque, so its
                    // bank details are taken from PaymentEntries[0].
                    int indx = PaymentEntries.FindIndex(x => x.PaymentModeId == (int)PaymentMode.Cheque);
                    if (indx != -1)
                    {
                        if (PaymentEntries.Count > 1)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Multiple Payments are not allowed with Cheque");
                        }
                        chequeNo = PaymentEntries[0].ChequeNo;
                        cheqBankDate = PaymentEntries[0].ChequeDate;
                        cheqBankId = PaymentEntries[0].BankId;
                        cheqBankBranch = PaymentEntries[0].BankBranch;
                    }

                    // The totals come from the entries, not from the form. For example, entries of
                    // 100 and 250.50 give 350.50, which overwrites totalamount and paymentamount
                    // when those keys exist.
                    totalPaymentAmount = Convert.ToDecimal(PaymentEntries.Sum(l => l.PaymentAmount));

                    if (req.ContainsKey("totalamount"))
                        req["totalamount"] = totalPaymentAmount;
                    if (req.ContainsKey("paymentamount"))
                        req["paymentamount"] = totalPaymentAmount;
                    if (req.ContainsKey("chequeno"))
                        req["chequeno"] = chequeNo;
                }
                // The integration path resolves the payment account from the first entry's ledger
                // name. It replaces every entry's ledger id with it, then checks the entries and
                // dues and builds the advance allocation in Wallets.
                if (req.ContainsKey("IsIntegrationData"))
                {
                    // Declared dynamic, so .Result and .Result.LedgerId are bound at run time
                    // against whatever GetLedgerAsync returns.
                    dynamic LedgerResponse = 0;
                    var Ledgername = PaymentEntries.FirstOrDefault().LedgerName;
                    var LedgerId = PaymentEntries.FirstOrDefault().LedgerId;
                    var BankName = PaymentEntries.FirstOrDefault().BankName;
                    var BankId = PaymentEntries.FirstOrDefault().BankId;

                    // The lookup runs before the empty-name check. An empty name then returns
                    // "Please Enter LedgerName", and a name with no matching ledger returns
                    // "Please Enter Valid LedgerName".
                    LedgerResponse = await ledgerManager.GetLedgerAsync(voucher_request, Ledgername);
                    if (Ledgername == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter LedgerName");
                    }
                    if (LedgerResponse.Result != null)
                    {
                        // Every entry is pointed at the single ledger found by name, whatever
                        // ledger ids the caller sent.
                        foreach (var entry in PaymentEntries)
                        {
                            paymentAccountId = LedgerResponse.Result.LedgerId;
                            entry.LedgerId = paymentAccountId;
                        }
                    }
                    else if (LedgerResponse.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter Valid LedgerName");
                    }

                    // The same original JSON is parsed again into the request-side entry type, and
                    // each entry is given the resolved ledger id, because this list is the one
                    // written back to the form.
                    List<RequestJournalEntry> paymentEntryRequests = JsonHelper.DeserializeJson<List<RequestJournalEntry>>(paymentEntriesJson);
                    paymentEntryRequests.ForEach(x => x.LedgerId = paymentAccountId);
                    if (paymentEntryRequests.Count > 0)
                    {
                        int flag = 0;
                        // ValidatePaymentEntry replaces each entry and reports through ref
                        // parameters. flag values 1 to 4 map to the four messages below, and
                        // additionalAmount feeds the wallet calculation.
                        paymentEntryRequests = paymentEntryRequests.Select(x => ValidatePaymentEntry(x, paymentModeId, totalPaymentAmount, ref additionalAmount, ref flag)).ToList();
                        if (flag == 1)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ChequeNo required");
                        }
                        if (flag == 2)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BankName required");
                        }
                        if (flag == 3)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BranchName required");
                        }
                        if (flag == 4)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "PaymentAmount required");
                        }
                        // The checked entries replace the raw PaymentEntries JSON. The local
                        // PaymentEntries list used below is not rebuilt from them.
                        req["PaymentEntries"] = JsonSerializer.Serialize(paymentEntryRequests);

                        // Dues is required on this path. Each due must carry a RefNo, since an
                        // empty RefNo aborts with "Please Select Invoice Number".
                        var alloc_dues = req["Dues"].ToString();
                        List<RequestJournalAlloc> Dues = JsonHelper.DeserializeJson<List<RequestJournalAlloc>>(alloc_dues) as List<RequestJournalAlloc>;
                        foreach (var due in Dues)
                        {
                            // A due with a positive credit is linked to an allocation of the
                            // referenced journal. A due with zero credit causes every zero-credit
                            // due to be dropped from the serialized Dues.
                            if (due.RefNo != "" && due.Credit > 0)
                            {
                                var journalRes = await voucherManager.GetJournalAsync(voucher_request, due.RefNo);
                                // Only allocations with these two type ids are considered when
                                // choosing the reference allocation.
                                int[] allocTypeIds = { 3, 1 };
                                // The advance left over is additionalAmount minus this due's
                                // credit. For example, 500 minus 300 gives 200. The value is
                                // reassigned for each due, so the last due processed sets it.
                                walletAmount = additionalAmount - due.Credit;
                                if (journalRes.Result != null)
                                {
                                    var allocFilter = Exp.In(InfoJournalAlloc.Property.AllocTypeId.ToString(), allocTypeIds);
                                    // Filter is called on the shared voucher_request object, which
                                    // is also passed to each manager call that follows.
                                    voucher_request.Filter(allocFilter);
                                    var allocRes = await voucherManager.GetJournalAllocsAsync(voucher_request, journalRes.Result.JournalId);
                                    if (allocRes.Result != null && allocRes.Result.Count > 0)
                                    {
                                        // The first allocation returned becomes the due's
                                        // RefAllocId. When the journal or its allocations are not
                                        // found, RefAllocId keeps the value the caller sent.
                                        var refAllocId = allocRes.Result.FirstOrDefault().JournalAllocId;
                                        due.RefAllocId = refAllocId;
                                    }
                                }
                                // Dues is serialized again on every matching iteration, so the
                                // form ends up holding the list with all RefAllocId values set up
                                // to the current due.
                                req["Dues"] = JsonSerializer.Serialize(Dues);
                            }
                            else if (due.RefNo != "" && due.Credit == 0)
                            {
                                // This branch keeps only dues with a positive credit. The wallet
                                // amount then becomes additionalAmount minus the sum of those
                                // credits, for example 500 minus (200 + 100) = 200.
                                req["Dues"] = JsonSerializer.Serialize(Dues.Where(d => d.Credit > 0).ToList());
                                walletAmount = additionalAmount - Dues.Where(d => d.Credit > 0).Sum(d => d.Credit);
                            }
                            else if (due.RefNo == "")
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Select Invoice Number");
                            }
                            // Checked on each iteration over the whole lists. For example, dues
                            // crediting 600 against entries totalling 500 return error 417.
                            var paymentAmount = paymentEntryRequests.Sum(x => x.PaymentAmount);
                            var adjustedAmount = Dues.Sum(x => x.Credit);
                            if (adjustedAmount > paymentAmount)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "PaymentAmount is greater than adjustedamount");
                            }
                        }
                    }
                    // Wallets always receives exactly one Advance allocation, crediting
                    // walletAmount and referencing the journal number. Because this happens before
                    // that number is generated, RefNo may be empty for a new journal.
                    req["Wallets"] = "";
                    var wallets = new List<RequestJournalAlloc>();
                    wallets.Add(new RequestJournalAlloc()
                    {
                        JournalId = 0,
                        AllocType = JournalAllocType.Advance,
                        AllocTypeId = (int)JournalAllocType.Advance,
                        Credit = walletAmount,
                        Debit = 0,
                        RefNo = journalNo,
                        RefAllocId = 0,
                        JournalEntryId = 0,
                        Notes = "",
                        LedgerId = parenetLedgerId
                    });
                    req["Wallets"] = JsonSerializer.Serialize(wallets);
                }

                // The first entry supplies the payment account. These reads throw when
                // PaymentEntries is null or empty, and the catch turns that into an error
                // response.
                paymentAccountId = PaymentEntries.FirstOrDefault().LedgerId;
                // More than one entry gives payment mode 10, whatever modes the entries themselves
                // carry. A single entry keeps its own mode.
                if (PaymentEntries.Count > 1)
                {
                    paymentModeId = 10;
                }
                else
                {
                    paymentModeId = PaymentEntries[0].PaymentModeId;
                }
                if (req.ContainsKey("paymentmodeid"))
                    req["paymentmodeid"] = paymentModeId;
                if (req.ContainsKey("journal_paymentmodeid"))
                    req["journal_paymentmodeid"] = paymentModeId;
                // The reference date always comes from the first entry.
                if (req.ContainsKey("refdate"))
                    req["refdate"] = PaymentEntries[0].RefDate;

                // Mode and type together pick the journal type. Without a match the response names
                // the mode through its enum ToString.
                var journalTypeRes = await voucherManager.GetPaymentModeJournalTypeAsync(voucher_request, paymentModeId, paymentTypeId);
                if (journalTypeRes.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + ((PaymentMode)paymentModeId).ToString());
                }
                journalTypeId = journalTypeRes.Result.JournalTypeId;
                journalTypeName = journalTypeRes.Result.JournalTypeName;
                if (req.ContainsKey("journaltypeid"))
                    req["journaltypeid"] = journalTypeId;

                // On input, contactid holds an org-contact id, which is then replaced by the
                // organisation id. For example, contactid 55 for an org contact whose OrgId is 12
                // leaves payment_orgcontactid 55, and contactid and payment_contactid 12.
                if (req.ContainsKey("contactid"))
                {
                    orgContactId = Convert.ChangeType(req["contactid"].ToString(), typeof(long));
                }
                if (req.ContainsKey("payment_orgcontactid"))
                    req["payment_orgcontactid"] = orgContactId;

                if (orgContactId != 0)
                {
                    // When the org contact is not found, contactId stays 0 and 0 is written into
                    // contactid and payment_contactid.
                    var orgResp = await orgContactManager.GetOrgContactAsync(voucher_request, orgContactId);
                    if (orgResp.Result != null)
                    {
                        contactId = orgResp.Result.OrgId;
                        contactName = orgResp.Result.OrganizationName;
                    }
                    if (req.ContainsKey("contactid"))
                        req["contactid"] = contactId;
                    if (req.ContainsKey("payment_contactid"))
                        req["payment_contactid"] = contactId;
                }
                else if (req.ContainsKey("IsIntegrationData"))
                {
                    // Integration requests without an org contact identify the party by CIN. A
                    // contact id of 0 from the lookup returns "CIN required".
                    if (req.ContainsKey("cin"))
                    {
                        var cin = req["cin"].ToString();
                        var contactResp = await contactManager.GetContactByCINAsync(voucher_request, cin);
                        contactId = Convert.ToInt64(contactResp.Result.ContactId);
                        if (contactId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "CIN required");
                        }
                    }
                    else if (req.ContainsKey("SAPCode"))
                    {
                        var sapCode = req["SAPCode"].ToString();
                        if (sapCode == "")
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "SAPCode required");
                        }
                        contactId = 0;
                        if (contactId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter valid SAPCode");
                        }
                    }
                    if (req.ContainsKey("contactid"))
                        req["contactid"] = contactId;
                    if (req.ContainsKey("payment_contactid"))
                        req["payment_contactid"] = contactId;
                    // At this point contactid already holds the resolved contact id, so
                    // payment_orgcontactid receives that same id on this path.
                    if (req.ContainsKey("contactid"))
                    {
                        orgContactId = Convert.ChangeType(req["contactid"].ToString(), typeof(long));
                    }
                    if (req.ContainsKey("payment_orgcontactid"))
                        req["payment_orgcontactid"] = orgContactId;
                }

                // Fetching the Series, Template
                var installedAppResponse = await appManager.GetInstalledAppsAsync(voucher_request, ledgerType);
                // The first installed app for the ledger type supplies the app id. When the result
                // is null, appId stays 0, and the stage lookups and template selection below run
                // with that value.
                var installedApps = installedAppResponse.Result;
                if (installedApps != null)
                {
                    appId = installedApps.FirstOrDefault().InstalledAppId;
                }

                // Written without a key check, so installedappid is always present in the returned
                // form.
                req["installedappid"] = appId;

                // isintegration is a separate key from IsIntegrationData. This path only replaces
                // stageid and leaves series, ledgers, permissions, bank fields and journal
                // numbering untouched.
                if (req.ContainsKey("isintegration"))
                {
                    appModuleTypeId = 4; // Released
                    if (appId != 0)
                    {
                        var stageRes = await stageManager.GetFirstStageAsync(voucher_request, appId, appModuleTypeId);
                        if (stageRes.Result != null)
                        {
                            if (req.ContainsKey("stageid"))
                                req["stageid"] = stageRes.Result.StageId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Problem with assigning Stage");
                        }
                    }
                }
                else
                {
                    // Starts empty so that, when the series lookup is skipped for
                    // IsIntegrationData, the checks below see a null Result and fall back to the
                    // default series.
                    var seriesDetailResponse = new SelectResponse<PaymentSeriesSetting>();

                    // Outside integration data a branch is required, and the series setting is
                    // looked up by journal type and branch.
                    if (!req.ContainsKey("IsIntegrationData"))
                    {
                        if (branchId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Default branch is not configured.");
                        }
                        else
                        {
                            seriesDetailResponse = await paymentManager.GetSeriesSettingAsync(voucher_request, journalTypeId, branchId);
                        }
                    }

                    // seriesid must be present. A non-zero value skips all series resolution,
                    // including the expiry check.
                    var paymentSeriesId = Convert.ChangeType(req["seriesid"].ToString(), typeof(long));

                    if (paymentSeriesId == 0)
                    {
                        // With no branch series setting, the default series for the type and mode
                        // is read as JSON into a Voucher. An empty result or a SeriesId of 0
                        // returns the "Default Series ... is not found." error.
                        if ((seriesDetailResponse.Result == null) || (seriesDetailResponse.Result.SeriesId == 0))
                        {
                            var defSeriesResp = await paymentManager.GetDefaultPaymentSeriesAsync(voucher_request, paymentTypeId, paymentModeId);
                            var defSeries = defSeriesResp.Result;

                            if (string.IsNullOrEmpty(defSeries as string))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For " + type.ToString() + " is not found.");
                            }

                            Voucher set = JsonHelper.DeserializeJson<Voucher>(defSeries);
                            paymentSeriesId = set.SeriesId;

                            if (paymentSeriesId == 0)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For " + type.ToString() + " is not found.");
                            }
                        }
                        // Reached with 0 only when the branch setting exists with a non-zero
                        // SeriesId, which is then used.
                        if (paymentSeriesId == 0)
                        {
                            paymentSeriesId = seriesDetailResponse.Result.SeriesId;
                        }

                        if (req.ContainsKey("seriesid"))
                            req["seriesid"] = paymentSeriesId;
                        if (req.ContainsKey("journal_seriesid"))
                            req["journal_seriesid"] = paymentSeriesId;

                        // The series must have a format valid for today, otherwise the load fails
                        // with "Series is Expired".
                        var seriesFormatResp = await seriesManager.GetSeriesFormatAsync(voucher_request, paymentSeriesId, DateTime.Today);
                        if (seriesFormatResp.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series is Expired");
                        }
                    }

                    var contactName_ = contactName;

                    // Integration data names the party after the first entry's ledger. Otherwise
                    // the organisation name found earlier is used.
                    if (req.ContainsKey("IsIntegrationData"))
                    {
                        contactName_ = PaymentEntries.FirstOrDefault().LedgerName;
                    }

                    // An existing ledger for the contact supplies both the name and
                    // parenetLedgerId. Otherwise a ledger is fetched or created under Sundry
                    // Creditors for payments or Sundry Debtors for receipts.
                    var ledger_res = await ledgerManager.GetLedgerByContactIdAsync(voucher_request, contactId);
                    if (ledger_res.Result != null)
                    {
                        contactName_ = ledger_res.Result.LedgerName;
                        parenetLedgerId = ledger_res.Result.LedgerId;
                    }
                    else
                    {
                        string parentLedgerName = "Sundry Debtors";
                        if (type == PaymentType.Payment)
                        {
                            parentLedgerName = "Sundry Creditors";
                        }
                        var result1 = await ledgerManager.GetorCreateLedgerAsync(voucher_request, contactName_, parentLedgerName, "SAL", contactId);
                        parenetLedgerId = result1.Result.LedgerId;
                    }
                    if (req.ContainsKey("paymentaccountid"))
                        req["paymentaccountid"] = paymentAccountId;
                    // Only new journals with an installed app go through the permission check,
                    // limited to permission levels 2 and 5.
                    if (JournalId == 0 && appId != 0)
                    {
                        int[] appPermissionIds = { 2, 5 };
                        voucher_request.Filter(Exp.In(AppPermission.Property.PermissionLevelId.ToString(), appPermissionIds));
                        var appPermissionResponse = await appManager.GetAppPermissionsAsync(voucher_request, appId);
                        bool add = true;
                        // Each permission is checked by setting its id on voucher_request.
                        // View-only access at level 2 returns "Invalid Permission" unless
                        // request.DisablePermissionCheck is set, and view-only access at other
                        // levels clears add.
                        foreach (var permission in appPermissionResponse.Result)
                        {
                            voucher_request.AppPermissionId = permission.AppPermissionId;
                            var permissionResponse = await CheckPermissionAsync(voucher_request);
                            if (permission.PermissionLevelId == 2)
                            {
                                if (!request.DisablePermissionCheck)
                                {
                                    if (permissionResponse == PermissionLevel.ViewAccess)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Invalid Permission");
                                    }
                                }
                            }
                            else
                            {
                                if (permissionResponse == PermissionLevel.ViewAccess)
                                {
                                    add = false;
                                }
                            }
                        }
                        if (add)
                        {
                            // The module type depends only on the payment mode: modes 1 and 2 get
                            // 4, and every other mode gets 3.
                            if (paymentModeId == 1 || paymentModeId == 2)
                            {
                                appModuleTypeId = 4;
                            }
                            else
                            {
                                appModuleTypeId = 3;
                            }
                        }
                        if (!add)
                        {
                            if (paymentModeId == 1 || paymentModeId == 2)
                            {
                                appModuleTypeId = 4;
                            }
                            else
                            {
                                appModuleTypeId = 3;
                            }
                        }
                    }
                    // The first stage is assigned only when an app is installed and the incoming
                    // stageid was 0. paymentstatusid mirrors the module type, which stays 1 for
                    // existing journals.
                    if (appModuleTypeId != 0)
                    {
                        if (appId != 0 && stageId == 0)
                        {
                            var stageRes = await stageManager.GetFirstStageAsync(voucher_request, appId, appModuleTypeId);
                            if (stageRes.Result != null)
                            {
                                if (req.ContainsKey("stageid"))
                                    req["stageid"] = stageRes.Result.StageId;
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Problem with assigning Stage");
                            }
                        }
                        if (req.ContainsKey("paymentstatusid"))
                            req["paymentstatusid"] = appModuleTypeId;
                    }
                    // An empty or "0" refno takes the first non-empty entry RefNo in order. For an
                    // existing journal, refno is overwritten on every pass, so the last entry's
                    // RefNo wins.
                    if (req.ContainsKey("refno"))
                    {
                        var code = req["refno"].ToString();
                        for (int i = 0; i < PaymentEntries.Count; i++)
                        {
                            if (string.IsNullOrEmpty(code) || code == "0")
                            {
                                code = PaymentEntries[i].RefNo;
                                req["refno"] = code;
                            }
                            if (JournalId > 0)
                            {
                                code = PaymentEntries[i].RefNo;
                                req["refno"] = code;
                            }
                        }
                    }
                    // The bank fields come from the single cheque entry. Without a cheque they get
                    // an empty number and branch, bank id 0 and DateTime.MinValue.
                    if (req.ContainsKey("reconciledate"))
                        req["reconciledate"] = DateTime.MinValue;
                    if (req.ContainsKey("bankid"))
                        req["bankid"] = cheqBankId;
                    if (req.ContainsKey("bankrefdate"))
                        req["bankrefdate"] = cheqBankDate;
                    if (req.ContainsKey("bankrefno"))
                        req["bankrefno"] = chequeNo;
                    if (req.ContainsKey("bankbranch"))
                        req["bankbranch"] = cheqBankBranch;
                    if (req.ContainsKey("branchid"))
                        req["branchid"] = branchId;
                    if (req.ContainsKey("issystemgenerated"))
                        req["issystemgenerated"] = false;
                    if (req.ContainsKey("decimalpoints"))
                        req["decimalpoints"] = 0;
                    // The ledger order follows the direction: a payment puts the payment account
                    // first and the party ledger second, and a receipt reverses them.
                    if (req.ContainsKey("firstledgerid"))
                        req["firstledgerid"] = isPayment ? paymentAccountId : parenetLedgerId;
                    if (req.ContainsKey("secondledgerid"))
                        req["secondledgerid"] = isPayment ? parenetLedgerId : paymentAccountId;

                    // A missing or "0" journal number is replaced by a temporary number, and
                    // journalstatusid is set to 2.
                    if (string.IsNullOrEmpty(journalNo) || journalNo == "0")
                    {
                        // The '#' is not a format specifier, so it is copied literally, followed
                        // by the month, day, hour, minute, second and millisecond digits. The
                        // "code" step below relies on this leading '#'.
                        journalNo = DateTime.Now.ToString("#MMddHHmmssfff");
                        if (req.ContainsKey("journalstatusid"))
                            req["journalstatusid"] = 2;
                        if (req.ContainsKey("journalno"))
                            req["journalno"] = journalNo;
                        if (req.ContainsKey("tempjournalno"))
                            req["tempjournalno"] = journalNo;
                    }
                    // Wallets must be present here. Outside integration data it holds whatever the
                    // form sent.
                    var allocEntries = req["Wallets"].ToString();
                    var alloc_dues = req["Dues"].ToString();
                    if (!string.IsNullOrEmpty(alloc_dues))
                    {
                        var Dues = JsonHelper.DeserializeJson<List<RequestJournalAlloc>>(alloc_dues);

                        // The discounts of all dues are summed. For example, discounts of 5 and 10
                        // give a discountamount of 15.
                        decimal discountAmount = 0;
                        foreach (var item in Dues)
                            discountAmount += item.Discount;

                        if (req.ContainsKey("discountamount"))
                            req["discountamount"] = discountAmount;
                    }
                    // code is replaced only by a journal number starting with '#', which here
                    // means a generated temporary number.
                    if (req.ContainsKey("code") && journalNo.StartsWith("#"))
                    {
                        req["code"] = journalNo;
                    }
                    if (!string.IsNullOrEmpty(allocEntries))
                    {
                        var adjustedClassEntry = JsonHelper.DeserializeJson<List<RequestJournalAlloc>>(allocEntries) as List<RequestJournalAlloc>;
                        if (adjustedClassEntry.Count > 0)
                        {
                            // The advance amount is the Advance allocation's debit when that is
                            // non-zero, otherwise its credit. For example, debit 0 and credit 200
                            // give 200.
                            var advanceEntry = adjustedClassEntry.Find(x => x.AllocTypeId == (int)JournalAllocType.Advance);
                            if (advanceEntry != null)
                            {
                                if (req.ContainsKey("advanceamount"))
                                {
                                    if (advanceEntry.Debit != 0)
                                    {
                                        req["advanceamount"] = advanceEntry.Debit;
                                    }
                                    else
                                    {
                                        req["advanceamount"] = advanceEntry.Credit;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty allocation list sets advanceamount to 0 without a key
                            // check, so the field is added when it is missing.
                            req["advanceamount"] = 0;
                        }
                    }
                }

                // Fetching the Template
                if (req.ContainsKey("templateid") && (branchId != 0) && (!req.ContainsKey("IsIntegrationData")))
                {
                    var templateRes = await templateManager.GetTemplateSettingAsync(voucher_request, 0, branchId, appId);
                    var template_setting = templateRes.Result;

                    if (template_setting != null)
                    {
                        req["templateid"] = template_setting.TemplateId;
                    }
                }
                var response = new FormActionResponse();

                // The changed req itself is returned as the form object, so every write above is
                // what the caller receives.
                response.Obj = req as ExpandoObject;
                response.PkValue = defPKValue;

                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
            }
            catch (Exception ex)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
