/*
 * Prepares a submitted payment or receipt form before it is saved. Execute reads the form's field
 * dictionary, checks it, and fills or overwrites many of its keys using lookups through the
 * ledger, voucher, contact, app, stage, series, payment and template managers. It then returns the
 * same dictionary as the success payload. Submissions carrying an "IsIntegrationData" key also get
 * their entry ledgers, dues and a single wallet allocation rebuilt from the payment entries. Each
 * failed check returns an error response straight away. Any exception is caught and becomes an
 * error response carrying its message.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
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
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class PaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as PaymentPreActionProvider.OtherVersion.cs gives them (that file stays out:
        // its ExecuteAsync is written against another form of the form-action base and of the managers).
        public string ControllerClass => $"Galmelio.Transact.Providers.ActionProviders.Payments.PaymentPreActionProvider";
        public string FormActionName => "Paymentspre";
        public string Description => "Payment Pre ActionProvider";
        public UniqueKey UniqueId => Actions.PaymentsPreAction;
        public int ActionType => 1;
        /// <summary>
        /// The expression body builds a new list on every read, so a caller that changes the
        /// returned list does not change what later reads return.
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Actions.Payments };

        /// <summary>
        /// Runs the checks and lookups in a fixed order: entries, integration ledgers and dues,
        /// payment mode, contact, installed app, then either the integration stage or the series,
        /// ledger, permission, status and field block. The template lookup comes last. The request
        /// dictionary is changed in place, and the first failed check ends the call.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> Execute(FormActionRequest providerObject, Request request)
        {
            var pkValue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var parameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            try
            {
                // The managers are resolved from the dependency container on every call rather
                // than held in fields.
                IPaymentManager _paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                IVoucherManager _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                IContactManager _contactManager = DependencyConfig.Resolve<IContactManager>();
                IOrgContactManager _orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
                IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
                IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
                ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                ITemplateManager _templateManager = DependencyConfig.Resolve<ITemplateManager>();
                IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
                // This one selectRequest object is passed to every lookup below. The Filter calls
                // and the AppPermissionId assignment made later are set on this same object, so
                // later calls receive it with those settings.
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                // The form data is handled as a string-keyed dictionary. If requestObject is not
                // one, the cast throws and the catch block turns that into an error response.
                IDictionary<string, dynamic> exObj = (IDictionary<string, dynamic>)requestObject;
                long journalId = 0;
                string code = string.Empty;
                int paymentTypeValue = 0;
                string paymentseriesname = string.Empty;
                long contactId = 0;
                long orgContactId = 0;
                string contactName = string.Empty;
                int paymentModeId = 0;
                int paymentTypeId = 0;
                string paymentTypeName = string.Empty;
                long installedAppId = 0;
                // Starts at 1. It changes only on the "isintegration" path or during the
                // permission check for new journals with an installed app.
                int paymentStatusId = 1;
                List<Accounting.Infos.JournalEntry> paymentLineEntryList = new List<Accounting.Infos.JournalEntry>();
                long userBranchId = 0;
                long ledgerId = 0;
                long paymentledgerid = 0;
                decimal totalPaymentAmount = 0;
                long discountAccountId = 0;
                long ForeingExchangeAccount = 0;
                bool isOnlyTDSPmt = false;
                // Read without a ContainsKey guard, so a form without "stageid" fails into the
                // catch block. A nonzero value here later skips the first-stage lookup.
                long stageId = Convert.ToInt64(exObj["stageid"].ToString());
                string chequeNo = "";
                // These bank fields keep their defaults unless a cheque line is found, and those
                // defaults are what the bank fields receive later.
                DateTime chequeDate = DateTime.MinValue;
                long BankId = 0;
                string bankBranch = "";
                decimal walletAmount = 0;
                decimal additionalAmount = 0;

                if (exObj.ContainsKey("journalid"))
                {
                    journalId = Convert.ChangeType(exObj["journalid"].ToString(), typeof(long));
                }
                if (exObj.ContainsKey("journalno"))
                {
                    code = Convert.ChangeType(exObj["journalno"].ToString(), typeof(string));
                }
                // Uses Add rather than the indexer, so a submission that already has an "isNew"
                // key throws. That exception ends in the error response.
                if (journalId == 0)
                    exObj.Add("isNew", true);
                else
                    exObj.Add("isNew", false);
                // A new journal takes its branch from the user's "branchid" setting, or 0 when the
                // identity has no settings. An existing journal keeps the branch it was submitted
                // with. A zero branch is rejected later for ordinary submissions.
                if (journalId == 0)
                    userBranchId = selectRequest.Identity.Settings == null ? 0 : System.Convert.ToInt64(selectRequest.Identity.GetSetting("branchid").SettingValue);
                else
                    userBranchId = Convert.ChangeType(exObj["branchid"].ToString(), typeof(long));
                if (exObj.ContainsKey("paymenttypeid"))
                    paymentTypeValue = Convert.ChangeType(exObj["paymenttypeid"].ToString(), typeof(int));
                // Casting an int to the enum always succeeds, even for values with no named
                // member, so only the comparisons below decide behaviour.
                var PaymentType = (Enums.PaymentType)Enum.ToObject(typeof(Enums.PaymentType), paymentTypeValue);
                // A payment type value of 2 selects the payments series app name; every other
                // value selects the receipts one. The name is used later to find the installed
                // app.
                if (paymentTypeValue == 2)
                    paymentseriesname = "Galmelio_Extension_Transact_Payments_App_Payments";
                else
                    paymentseriesname = "Galmelio_Extension_Transact_Receipts_App_Receipts";
                // True exactly when the type is Payment. It decides which ledger goes into
                // "firstledgerid" and which into "secondledgerid".
                if (PaymentType == Enums.PaymentType.Payment)
                    isOnlyTDSPmt = true;
                else
                    isOnlyTDSPmt = false;

                // "PaymentEntries" must be present and hold a JSON array of entry lines; it drives
                // almost everything that follows.
                var paymentString = exObj["PaymentEntries"].ToString();
                paymentLineEntryList = JsonHelper.DeserializeJson<List<Accounting.Infos.JournalEntry>>(paymentString);
                if (paymentLineEntryList != null && paymentLineEntryList.Count > 0)
                {
                    // A cheque line must be the only line. Because of that, the bank details
                    // copied from index 0 below are the cheque line's own.
                    int index = paymentLineEntryList.FindIndex(x => x.PaymentModeId == (int)Enums.PaymentMode.Cheque);
                    if (index != -1)
                    {
                        if (paymentLineEntryList.Count > 1)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Multiple Payments are not allowed with Cheque");
                        }
                        chequeNo = paymentLineEntryList[0].ChequeNo;
                        chequeDate = paymentLineEntryList[0].ChequeDate;
                        BankId = paymentLineEntryList[0].BankId;
                        bankBranch = paymentLineEntryList[0].BankBranch;
                    }
                    // For example, lines of 500 and 250 give a total of 750, which is written to
                    // "totalamount" and "paymentamount".
                    totalPaymentAmount = Convert.ToDecimal(paymentLineEntryList.Sum(l => l.PaymentAmount));
                    // The discount and foreign exchange accounts come from the first line only.
                    // They are written out later, but only when a discount or a positive rate is
                    // present.
                    discountAccountId = paymentLineEntryList[0].DiscountAccountId;
                    ForeingExchangeAccount = paymentLineEntryList[0].ForeingExchangeAccount;

                    // Like most writes in this method, these only overwrite keys the form already
                    // sent; the ContainsKey guards keep the provider from adding new fields.
                    if (exObj.ContainsKey("totalamount"))
                        exObj["totalamount"] = totalPaymentAmount;
                    if (exObj.ContainsKey("paymentamount"))
                        exObj["paymentamount"] = totalPaymentAmount;
                    if (exObj.ContainsKey("chequeno"))
                        exObj["chequeno"] = chequeNo;
                }

                if (exObj.ContainsKey("IsIntegrationData"))
                {
                    // The ledger name comes from the first entry. An empty or unparsed entry list
                    // makes FirstOrDefault yield null, which ends in the catch block.
                    string entryLedgerName = paymentLineEntryList.FirstOrDefault().LedgerName;
                    dynamic ledgerLookupResponse = await _ledgerManager.GetLedgerAsync(selectRequest, entryLedgerName);
                    if (entryLedgerName == "")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter LedgerName");
                    }
                    // Every entry gets the single ledger id found for the first entry's name,
                    // whatever ledger names the other entries carry.
                    if (ledgerLookupResponse.Result != null)
                    {
                        foreach (var entry in paymentLineEntryList)
                        {
                            ledgerId = ledgerLookupResponse.Result.LedgerId;
                            entry.LedgerId = ledgerId;
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter Valid LedgerName");
                    }

                    // The same JSON is parsed again into the request entry type, so these objects
                    // do not include the ledger ids set just above on the other list.
                    List<Accounting.Requests.JournalEntry> journalEntries = JsonHelper.DeserializeJson<List<Accounting.Requests.JournalEntry>>(paymentString);
                    if (journalEntries.Count > 0)
                    {
                        int flag = 0;
                        // ToList forces the lazy Select to run over every entry before the flag is
                        // read. The flag value left after all entries maps to one of the four
                        // messages below; 0 passes.
                        journalEntries = journalEntries.Select(entry => ValidatePaymentEntry(entry, ref additionalAmount, ref flag)).ToList();
                        if (flag == 1)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ChequeNo required");
                        if (flag == 2)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BankName required");
                        if (flag == 3)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BranchName required");
                        if (flag == 4)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "PaymentAmount required");
                        // The validated entries replace the submitted "PaymentEntries" JSON.
                        exObj["PaymentEntries"] = JsonSerializer.Serialize(journalEntries);

                        var duesString = exObj["Dues"].ToString();
                        List<Accounting.Requests.JournalAlloc> dues = JsonHelper.DeserializeJson<List<Accounting.Requests.JournalAlloc>>(duesString) as List<Accounting.Requests.JournalAlloc>;
                        // Each due is handled according to whether it has a reference number and a
                        // credit. A due with an empty reference number stops the whole request
                        // with an error.
                        foreach (var due in dues)
                        {
                            if (due.RefNo != "" && due.Credit > 0)
                            {
                                var journalResponse = await _voucherManager.GetJournalAsync(selectRequest, due.RefNo);
                                // Allocation type 3 is the wallet type id used for the allocation
                                // built below. Only allocations of types 3 and 1 are looked up on
                                // the referenced journal.
                                var allocTypes = new int[] { 3, 1 };
                                // The wallet amount is whatever the validated entries added beyond
                                // the credits of all referenced dues. For example, an additional
                                // amount of 1000 against credits of 600 leaves 400 for the wallet.
                                walletAmount = additionalAmount - dues.Where(d => d.RefNo != "" && d.Credit > 0).Sum(d => d.Credit);
                                if (journalResponse.Result != null)
                                {
                                    var filter = Exp.In(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), allocTypes);
                                    selectRequest.Filter(filter);
                                    // The first matching allocation of the referenced journal
                                    // becomes this due's RefAllocId. If the journal or its
                                    // allocations are not found, RefAllocId stays as submitted.
                                    var response = await _voucherManager.GetJournalAllocsAsync(selectRequest, journalResponse.Result.JournalId);
                                    if (response.Result != null && response.Result.Count > 0)
                                    {
                                        var alId = response.Result.FirstOrDefault().JournalAllocId;
                                        due.RefAllocId = alId;
                                    }
                                }
                                // Dues are re-serialized after each credited due, so the stored
                                // JSON carries every RefAllocId filled in so far.
                                exObj["Dues"] = JsonSerializer.Serialize(dues);
                            }
                            else if (due.RefNo != "" && due.Credit == 0)
                            {
                                // When a due has a reference but no credit, nothing is allocated
                                // for it. Dues is cleared only when no due carries a credit, and
                                // the wallet gets what is left after the credited dues.
                                if (!dues.Any(d => d.RefNo != "" && d.Credit > 0))
                                    exObj["Dues"] = "[]";
                                walletAmount = additionalAmount - dues.Where(d => d.RefNo != "" && d.Credit > 0).Sum(d => d.Credit);
                            }
                            else if (due.RefNo == "")
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Select Invoice Number");
                            }
                            // Compares the first due's credit with the first entry's amount, and
                            // repeats this on every pass. For example, a credit of 800 against a
                            // payment of 500 returns the error.
                            decimal firstPaymentAmount = journalEntries[0].PaymentAmount;
                            decimal adjustedAmount = dues.FirstOrDefault().Credit;
                            if (adjustedAmount > firstPaymentAmount)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "PaymentAmount is greater than adjustedamount");
                            }
                        }
                    }

                    // Replaces any submitted wallets with exactly one wallet allocation. It
                    // carries walletAmount as its credit and the journal number as its RefNo. When
                    // no due changed walletAmount, the credit is 0.
                    exObj["Wallets"] = "";
                    List<Accounting.Requests.JournalAlloc> listJournalAllocs = new List<Accounting.Requests.JournalAlloc>();
                    listJournalAllocs.Add(new Accounting.Requests.JournalAlloc
                    {
                        JournalId = 0,
                        AllocType = Accounting.Enums.JournalAllocType.Wallet,
                        AllocTypeId = 3,
                        Credit = walletAmount,
                        Debit = 0,
                        RefNo = code,
                        RefAllocId = 0,
                        JournalEntryId = 0,
                        Notes = "",
                        LedgerId = paymentledgerid
                    });
                    exObj["Wallets"] = JsonSerializer.Serialize(listJournalAllocs);
                }

                // The first line's ledger is the payment account. It is used for
                // "paymentaccountid" and for one side of the first/second ledger pair.
                ledgerId = paymentLineEntryList.FirstOrDefault().LedgerId;
                // Two or more lines switch the mode to MultiplePayments whatever their own modes
                // are; a single line keeps its own mode.
                if (paymentLineEntryList.Count > 1)
                    paymentModeId = (int)Enums.PaymentMode.MultiplePayments;
                else
                    paymentModeId = paymentLineEntryList[0].PaymentModeId;
                if (exObj.ContainsKey("paymentmodeid"))
                    exObj["paymentmodeid"] = paymentModeId;
                if (exObj.ContainsKey("journal_paymentmodeid"))
                    exObj["journal_paymentmodeid"] = paymentModeId;
                if (exObj.ContainsKey("refdate"))
                    exObj["refdate"] = paymentLineEntryList[0].JournalDate;
                // The journal type depends on both the payment mode and the payment type value.
                // Its id goes into "journaltypeid", and it selects the series setting further
                // down.
                var journalTypeResponse = await _voucherManager.GetPaymentModeJournalTypeAsync(selectRequest, paymentModeId, paymentTypeValue);
                if (journalTypeResponse.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + ((Enums.PaymentMode)paymentModeId).ToString());
                }
                paymentTypeId = journalTypeResponse.Result.JournalTypeId;
                paymentTypeName = journalTypeResponse.Result.JournalTypeName;
                if (exObj.ContainsKey("journaltypeid"))
                    exObj["journaltypeid"] = paymentTypeId;

                // The submitted "contactid" holds an org contact id. It is replaced by the OrgId
                // of that org contact, or by 0 when the lookup finds nothing.
                if (exObj.ContainsKey("contactid"))
                    orgContactId = Convert.ChangeType(exObj["contactid"].ToString(), typeof(long));
                if (exObj.ContainsKey("payment_orgcontactid"))
                    exObj["payment_orgcontactid"] = orgContactId;
                if (orgContactId != 0)
                {
                    var orgContactResponse = await _orgContactManager.GetOrgContactAsync(selectRequest, orgContactId);
                    if (orgContactResponse.Result != null)
                    {
                        contactId = orgContactResponse.Result.OrgId;
                        contactName = orgContactResponse.Result.OrganizationName;
                    }
                    if (exObj.ContainsKey("contactid"))
                        exObj["contactid"] = contactId;
                    if (exObj.ContainsKey("payment_contactid"))
                        exObj["payment_contactid"] = contactId;
                }
                else if (exObj.ContainsKey("IsIntegrationData"))
                {
                    // Integration data without an org contact resolves the contact by CIN. A CIN
                    // that maps to contact id 0 is rejected.
                    if (exObj.ContainsKey("cin"))
                    {
                        var cin = exObj["cin"].ToString();
                        var contactInfo = await _contactManager.GetContactByCINAsync(selectRequest, cin);
                        contactId = Convert.ToInt64(contactInfo.Result.ContactId);
                        if (contactId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "CIN required");
                        }
                    }
                    else if (exObj.ContainsKey("SAPCode"))
                    {
                        var sapCode = exObj["SAPCode"].ToString();
                        if (sapCode == "")
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "SAPCode required");
                        // contactId has not been set on this path, so a non-empty SAPCode returns
                        // the valid-SAPCode error.
                        if (contactId == 0)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Enter valid SAPCode");
                    }
                    if (exObj.ContainsKey("contactid"))
                        exObj["contactid"] = contactId;
                    if (exObj.ContainsKey("payment_contactid"))
                        exObj["payment_contactid"] = contactId;
                    // "contactid" was just set to contactId, so reading it back makes the org
                    // contact field equal to the contact id.
                    if (exObj.ContainsKey("contactid"))
                        orgContactId = Convert.ChangeType(exObj["contactid"].ToString(), typeof(long));
                    if (exObj.ContainsKey("payment_orgcontactid"))
                        exObj["payment_orgcontactid"] = orgContactId;
                }

                // The series name chosen from the payment type selects the installed app. Only the
                // first returned app's id is used, and it stays 0 when the result is null.
                var installedAppsResponse = await _appManager.GetInstalledAppsAsync(selectRequest, paymentseriesname);
                var installedApps = installedAppsResponse.Result;
                if (installedApps != null)
                    installedAppId = installedApps.FirstOrDefault().InstalledAppId;

                // The lowercase "isintegration" key is separate from "IsIntegrationData". It fixes
                // the status at 4, takes that status's first stage, and skips the series, ledger,
                // permission and field block below.
                if (exObj.ContainsKey("isintegration"))
                {
                    paymentStatusId = 4;
                    if (installedAppId != 0)
                    {
                        var integrationStageResponse = await _stageManager.GetFirstStageAsync(selectRequest, installedAppId, paymentStatusId);
                        if (integrationStageResponse.Result != null)
                        {
                            if (exObj.ContainsKey("stageid"))
                                exObj["stageid"] = integrationStageResponse.Result.StageId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Problem with assigning Stage");
                        }
                    }
                }
                else
                {
                    var seriesSettingResponse = new SelectResponse<PaymentSeriesSetting>();
                    // The branch series setting is fetched only for non-integration data, and
                    // those submissions need a nonzero branch.
                    if (!exObj.ContainsKey("IsIntegrationData"))
                    {
                        if (userBranchId == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Default branch is not configured.");
                        }
                        seriesSettingResponse = await _paymentManager.GetSeriesSettingAsync(selectRequest, paymentTypeId, userBranchId);
                    }
                    // "seriesid" must be present. The submitted value is replaced by the default
                    // series for this payment type and mode.
                    var seriesId = Convert.ChangeType(exObj["seriesid"].ToString(), typeof(long));
                    var paymentResponse = await _paymentManager.GetDefaultPaymentSeriesAsync(selectRequest, paymentTypeValue, paymentModeId);
                    var seriesformatresult = await _paymentManager.GetJournalTypeAsync(selectRequest, paymentModeId, paymentTypeValue);
                    // The default series arrives as a JSON string; an empty one means no default
                    // is set up. The error message names the journal type found for the same mode
                    // and type.
                    if (String.IsNullOrEmpty(paymentResponse.Result as string))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For " + seriesformatresult.Result.JournalTypeName + " is not found.");
                    }
                    Accounting.Requests.Voucher defaultSeries = JsonHelper.DeserializeJson<Accounting.Requests.Voucher>(paymentResponse.Result);
                    seriesId = defaultSeries.SeriesId;
                    if (seriesId == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Default Series For " + seriesformatresult.Result.JournalTypeName + " is not found.");
                    }
                    if (seriesId == 0)
                    {
                        seriesId = seriesSettingResponse.Result.SeriesId;
                    }

                    // A rate of "0" is stored back as "1". The reads below use the
                    // "conversionrate" key directly, so a form without that key ends in the catch
                    // block.
                    string conversionratevalue = "1";
                    if (exObj.ContainsKey("conversionrate"))
                    {
                        var conversionrate = exObj["conversionrate"].ToString();
                        if (conversionrate == "0")
                            exObj["conversionrate"] = conversionratevalue;
                        else
                            conversionratevalue = exObj["conversionrate"].ToString();
                    }
                    // A rate that is not a decimal number throws here, before any series, ledger
                    // or status field is written.
                    if (conversionratevalue != "")
                    {
                        var conversionRateValue = Convert.ToDecimal(exObj["conversionrate"].ToString());
                        decimal conversionRateDecimal = decimal.Parse(exObj["conversionrate"].ToString());
                    }
                    if (exObj.ContainsKey("seriesid"))
                        exObj["seriesid"] = seriesId;
                    if (exObj.ContainsKey("journal_seriesid"))
                        exObj["journal_seriesid"] = seriesId;

                    // The series must have a format valid for today's date; no format is reported
                    // as an expired series.
                    var SeriesFormatResponse = await _seriesManager.GetSeriesFormatAsync(selectRequest, seriesId, DateTime.Today);
                    if (SeriesFormatResponse.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series is Expired");
                    }

                    // The party ledger name starts as the org name, or the first entry's ledger
                    // name for integration data. It matters only when no ledger exists yet for the
                    // contact.
                    string LedgerName = contactName;
                    if (exObj.ContainsKey("IsIntegrationData"))
                    {
                        LedgerName = paymentLineEntryList.FirstOrDefault().LedgerName;
                    }
                    var ledgerResponse = await _ledgerManager.GetLedgerByContactIdAsync(selectRequest, contactId);
                    if (ledgerResponse.Result != null)
                    {
                        LedgerName = ledgerResponse.Result.LedgerName;
                        paymentledgerid = ledgerResponse.Result.LedgerId;
                    }
                    else
                    {
                        // A ledger is found or created under the debtor group for receipts and the
                        // creditor group for payments, named as chosen above.
                        var seriename = "Sundry Debtors";
                        if (PaymentType == Enums.PaymentType.Payment)
                        {
                            seriename = "Sundry Creditors";
                        }
                        var ledgerinfo = await _ledgerManager.GetorCreateLedgerAsync(selectRequest, LedgerName, seriename, "SAL", contactId);
                        paymentledgerid = ledgerinfo.Result.LedgerId;
                    }
                    if (exObj.ContainsKey("paymentaccountid"))
                        exObj["paymentaccountid"] = ledgerId;

                    // Runs only for new journals with an installed app. It filters the app's
                    // permissions to levels 2 and 5 and checks each one through
                    // CheckPermissionAsync.
                    if (journalId == 0 && installedAppId != 0)
                    {
                        var permissionLevels = new int[] { 2, 5 };
                        var permissionFilter = Exp.In(AppPermission.Property.PermissionLevelId.ToString(), permissionLevels);
                        selectRequest.Filter(permissionFilter);
                        var appPermissionsResponse = await _appManager.GetAppPermissionsAsync(selectRequest, installedAppId);
                        bool hasPermission = true;
                        foreach (var appPermission in appPermissionsResponse.Result)
                        {
                            // AppPermissionId is left on the shared selectRequest after the loop,
                            // holding the last permission checked.
                            selectRequest.AppPermissionId = appPermission.AppPermissionId;
                            var permissionLevel = await CheckPermissionAsync(selectRequest);
                            if (appPermission.PermissionLevelId == 2)
                            {
                                // A denied level-2 permission stops the request unless the caller
                                // disabled permission checks. A denied permission of any other
                                // level only clears hasPermission.
                                if (!request.DisablePermissionCheck)
                                {
                                    if (permissionLevel == PermissionLevel.Denied)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Invalid Permission");
                                    }
                                }
                            }
                            else
                            {
                                if (permissionLevel == PermissionLevel.Denied)
                                {
                                    hasPermission = false;
                                }
                            }
                        }
                        // Payment modes 1 and 2 get status 2 when all permissions pass and status
                        // 1 otherwise. Every other mode gets status 3 in both cases.
                        if (hasPermission)
                        {
                            if (paymentModeId == 1 || paymentModeId == 2)
                                paymentStatusId = 2;
                            else
                                paymentStatusId = 3;
                        }
                        if (!hasPermission)
                        {
                            if (paymentModeId == 1 || paymentModeId == 2)
                                paymentStatusId = 1;
                            else
                                paymentStatusId = 3;
                        }
                    }

                    if (paymentStatusId != 0)
                    {
                        // A stage is assigned from the status only when the form came in with
                        // stage 0. A failed stage lookup stops the request.
                        if (installedAppId != 0 && stageId == 0)
                        {
                            var stageResponse = await _stageManager.GetFirstStageAsync(selectRequest, installedAppId, paymentStatusId);
                            if (stageResponse.Result != null)
                            {
                                if (exObj.ContainsKey("stageid"))
                                    exObj["stageid"] = stageResponse.Result.StageId;
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Problem with assigning Stage");
                            }
                        }
                        if (exObj.ContainsKey("paymentstatusid"))
                            exObj["paymentstatusid"] = paymentStatusId;
                    }

                    // A new journal with an empty or "0" refno takes entry RefNo values until it
                    // has a non-empty one. An existing journal takes each entry's RefNo in turn,
                    // so the last entry's value wins.
                    if (exObj.ContainsKey("refno"))
                    {
                        var referenceno = exObj["refno"].ToString();
                        for (int i = 0; i < paymentLineEntryList.Count; i++)
                        {
                            if (String.IsNullOrEmpty(referenceno) || referenceno == "0")
                            {
                                referenceno = paymentLineEntryList[i].RefNo;
                                exObj["refno"] = referenceno;
                            }
                            if (journalId > 0)
                            {
                                referenceno = paymentLineEntryList[i].RefNo;
                                exObj["refno"] = referenceno;
                            }
                        }
                    }

                    // The bank fields hold the cheque line's details, or the defaults set at the
                    // top when there is no cheque line.
                    if (exObj.ContainsKey("reconciledate"))
                        exObj["reconciledate"] = DateTime.MinValue;
                    if (exObj.ContainsKey("bankid"))
                        exObj["bankid"] = BankId;
                    if (exObj.ContainsKey("bankrefdate"))
                        exObj["bankrefdate"] = chequeDate;
                    if (exObj.ContainsKey("bankrefno"))
                        exObj["bankrefno"] = chequeNo;
                    if (exObj.ContainsKey("bankbranch"))
                        exObj["bankbranch"] = bankBranch;
                    if (exObj.ContainsKey("branchid"))
                        exObj["branchid"] = userBranchId;
                    if (exObj.ContainsKey("issystemgenerated"))
                        exObj["issystemgenerated"] = false;
                    if (exObj.ContainsKey("decimalpoints"))
                        exObj["decimalpoints"] = 0;
                    // For the Payment type the first ledger is the payment account and the second
                    // is the party ledger; other types swap them.
                    if (exObj.ContainsKey("firstledgerid"))
                        exObj["firstledgerid"] = isOnlyTDSPmt ? ledgerId : paymentledgerid;
                    if (exObj.ContainsKey("secondledgerid"))
                        exObj["secondledgerid"] = isOnlyTDSPmt ? paymentledgerid : ledgerId;
                    // A missing or "0" journal number is replaced by a '#' followed by the month,
                    // day, hours, minutes, seconds and milliseconds of the current time.
                    if (string.IsNullOrEmpty(code) || code == "0")
                    {
                        code = DateTime.Now.ToString("#MMddHHmmssfff");
                        if (exObj.ContainsKey("journalstatusid"))
                            exObj["journalstatusid"] = 1;
                        if (exObj.ContainsKey("journalno"))
                            exObj["journalno"] = code;
                        if (exObj.ContainsKey("tempjournalno"))
                            exObj["tempjournalno"] = code;
                    }

                    // "Wallets" and "Dues" are read without guards here, so an ordinary form must
                    // supply both keys. "Dues" must also parse into a list.
                    var walletsValue = exObj["Wallets"].ToString();
                    var duesValue = exObj["Dues"].ToString();
                    var dueAllocs = JsonHelper.DeserializeJson<List<Accounting.Requests.JournalAlloc>>(duesValue);
                    decimal discount = 0;
                    // The discount is the sum over all dues; for example, discounts of 20 and 5
                    // give 25. The discount account is written only when that sum is positive.
                    foreach (var dueAlloc in dueAllocs)
                    {
                        discount += dueAlloc.Discount;
                    }
                    if (exObj.ContainsKey("discountamount"))
                        exObj["discountamount"] = discount;
                    if (discount > 0)
                    {
                        if (exObj.ContainsKey("discountaccountid"))
                            exObj["discountaccountid"] = discountAccountId;
                    }
                    // The stored difference is the conversion rate value itself, and a positive
                    // value also writes the first line's foreign exchange account.
                    var conversionratedifference = Convert.ChangeType(exObj["conversionrate"].ToString(), typeof(decimal));
                    if (exObj.ContainsKey("conversionratedifference"))
                        exObj["conversionratedifference"] = conversionratedifference;
                    if (conversionratedifference > 0)
                    {
                        if (exObj.ContainsKey("exchangeaccountid"))
                            exObj["exchangeaccountid"] = ForeingExchangeAccount;
                    }
                    // "code" is overwritten only when the journal number starts with '#', as the
                    // numbers generated above do.
                    if (exObj.ContainsKey("code"))
                        if (code.StartsWith("#"))
                            exObj["code"] = code;
                    // The currency is taken from the first due, and only when there is at least
                    // one due.
                    if (conversionratevalue != "" && dueAllocs.Count > 0)
                    {
                        if (exObj.ContainsKey("currencyid"))
                            exObj["currencyid"] = dueAllocs[0].CurrencyId;
                    }
                    if (!String.IsNullOrEmpty(walletsValue))
                    {
                        List<Accounting.Requests.JournalAlloc> Wallets = JsonHelper.DeserializeJson<List<Accounting.Requests.JournalAlloc>>(walletsValue) as List<Accounting.Requests.JournalAlloc>;
                        if (Wallets.Count > 0)
                        {
                            // The advance amount is the wallet allocation's debit when nonzero,
                            // otherwise its credit. An empty wallet list writes 0 without checking
                            // that the key exists.
                            Accounting.Requests.JournalAlloc journalAlloc = Wallets.Find(x => x.AllocTypeId == 3);
                            if (journalAlloc != null)
                            {
                                if (exObj.ContainsKey("advanceamount"))
                                {
                                    if (journalAlloc.Debit != 0)
                                    {
                                        exObj["advanceamount"] = journalAlloc.Debit;
                                    }
                                    else
                                    {
                                        exObj["advanceamount"] = journalAlloc.Credit;
                                    }
                                }
                            }
                        }
                        else
                        {
                            exObj["advanceamount"] = 0;
                        }
                    }
                }

                // The template is looked up by branch and installed app for every path except
                // integration data and zero branches, including the "isintegration" one.
                if (exObj.ContainsKey("templateid") && userBranchId != 0 && !exObj.ContainsKey("IsIntegrationData"))
                {
                    var templateResponse = await _templateManager.GetTemplateSettingAsync(selectRequest, 0, userBranchId, installedAppId);
                    if (templateResponse.Result != null)
                    {
                        exObj["templateid"] = templateResponse.Result.TemplateId;
                    }
                }

                var actionResponse = new FormActionResponse();
                // The same dictionary that was edited is returned. The ExpandoObject cast yields
                // null if the form data is another dictionary type.
                actionResponse.Obj = exObj as ExpandoObject;
                // The primary key comes from the request's default value, not from the journal id
                // read above.
                actionResponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", actionResponse);
            }
            catch (Exception ex)
            {
                // Missing keys, failed parses and null lookup results all arrive here and leave as
                // an error with code "1" and the exception's message.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
