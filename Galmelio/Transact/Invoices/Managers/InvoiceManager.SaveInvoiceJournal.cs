namespace Galmelio.Transact.Invoices.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Data.Sorting;
using Galmelio.Transact.Automation.Requests;
using System.Dynamic;
using Galmelio.CRM.Contacts;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Inventory.Infos;
using System.Web;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

partial class InvoiceManager
{
    #region Journal
    /// <summary>
    /// Returns the saved journal, or an error response whose message names the missing
    /// configuration or failed step. Several fields of obj and of its terms are written as side
    /// effects: IsSeperateDiscountAccount on new invoices, SeriesId, InvoiceNo, Adjustment,
    /// TdsTaxCodeAccountId, and each term's AccountId and TaxAmount. dictObj is cast to
    /// IDictionary&lt;string, object&gt; and must support that cast. Its optional keys
    /// "iscalculatedrow" and "operatortype" change how totals and the operator are set, and the key
    /// "isconfirmed" may be added to it here. WalletList holds the allocations to link to this
    /// journal; null or empty unlinks the existing ones.
    /// </summary>
    public async Task<ActionResponse<Accounting.Infos.Journal>> SaveInvoiceJournalAsync(ActionRequest request, Requests.Invoice obj, List<Requests.InvoiceTerm> invTermReq, List<Requests.InvoiceCharge> chargesReq, List<Accounting.Requests.JournalAlloc> WalletList, dynamic dictObj)
    {
        var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
        var conDetailManager = DependencyConfig.Resolve<IContactDetailManager>();
        var taxManager = DependencyConfig.Resolve<ITaxManager>();

        // This one select request is reused by nearly every lookup below; each lookup sets its own
        // filter or sort on it just before the call, so a new lookup that needs a filter must set
        // it the same way.
        var srequest = SelectRequest.FromRequest(request);

        // An invoice id of zero means the invoice is being created. This gates whether the
        // discount-account mode is written to obj and whether existing party allocations are
        // loaded later.
        bool isNew = false;
        if (obj.InvoiceId == 0)
            isNew = true;

        long lobid = obj.LobId;

        //get ledgersettings from lob settings
        ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
        // Ledger settings are scoped to the invoice's LOB and its bill-from address, so different
        // branches of one LOB can post to different accounts.
        var ledgerSettings = await _ledgerManager.GetLobLedgerSettingsAsync(srequest, lobid, obj.BillFromAddressId);
        // A value of zero means no account was configured; the later steps that need an account
        // test for zero and fail with a configuration message.
        long adjaccountid = 0;
        long discountaccountid = 0;
        long expenceaccountid = 0;

        // If the LOB has no ledger settings at all, every account id stays zero and the discount
        // mode on obj is left as the caller sent it.
        if (ledgerSettings.Result.Count > 0)
        {
            var setting = ledgerSettings.Result.FirstOrDefault(i => i.SettingName == "Galmelio_Extension_Transact_Ledger_LedgerSettingName_Adjustment");

            if (setting != null)
            {
                // SettingValue1 of a ledger setting carries the ledger id as text and is parsed
                // with Convert.ToInt64.
                adjaccountid = Convert.ToInt64(setting.SettingValue1);
            }
            // Type 3 is listed both here and in the purchase branch below; since this branch is
            // tested first, type 3 always reads the sales discount setting.
            if (obj.InvoiceTypeId == 1 || obj.InvoiceTypeId == 7 || obj.InvoiceTypeId == 3) // discount sales account
            {
                setting = ledgerSettings.Result.FirstOrDefault(i => i.SettingName == "Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountSales");

                if (setting != null)
                {
                    // SettingValue2 equal to the text "true" turns on posting discounts to their
                    // own ledger. The mode is copied onto obj only for new invoices, so an
                    // existing invoice keeps the mode it was saved with even if the setting has
                    // changed since.
                    if (setting.SettingValue2 == "true")
                    {
                        discountaccountid = Convert.ToInt64(setting.SettingValue1);
                        if (isNew)
                        {
                            obj.IsSeperateDiscountAccount = true;
                        }
                    }
                    else
                    {
                        if (isNew)
                        {
                            obj.IsSeperateDiscountAccount = false;
                        }
                    }
                }
            }
            else if (obj.InvoiceTypeId == 2 || obj.InvoiceTypeId == 6 || obj.InvoiceTypeId == 4 || obj.InvoiceTypeId == 10 || obj.InvoiceTypeId == 3)
            {
                setting = ledgerSettings.Result.FirstOrDefault(i => i.SettingName == "Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountPurchase");

                if (setting != null)
                {
                    if (setting.SettingValue2 == "true")
                    {
                        discountaccountid = Convert.ToInt64(setting.SettingValue1);
                        if (isNew)
                        {
                            obj.IsSeperateDiscountAccount = true;
                        }
                    }
                    else
                    {
                        if (isNew)
                        {
                            obj.IsSeperateDiscountAccount = false;
                        }
                    }
                }
            }

            // expence sales
            if (obj.InvoiceTypeId == 1 || obj.InvoiceTypeId == 7 || obj.InvoiceTypeId == 4 || obj.InvoiceTypeId == 11)
            {
                setting = ledgerSettings.Result.FirstOrDefault(i => i.SettingName == "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ExpenseSales");
                if (setting != null)
                {
                    if (setting.SettingValue1 != "")
                    {
                        long expLedgerId = Convert.ToInt64(setting.SettingValue1);
                        expenceaccountid = (long)expLedgerId;
                    }
                }
            }
            else if (obj.InvoiceTypeId == 2 || obj.InvoiceTypeId == 6 || obj.InvoiceTypeId == 3 || obj.InvoiceTypeId == 10)
            {
                setting = ledgerSettings.Result.FirstOrDefault(i => i.SettingName == "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ExpensePurchase");
                if (setting != null)
                {
                    if (setting.SettingValue1 != "")
                    {
                        long expLedgerId = Convert.ToInt64(setting.SettingValue1);
                        expenceaccountid = (long)expLedgerId;
                    }
                }
            }
        }
        // Stays an empty response unless the party is paid on account (the final else branch
        // below), because only that path reads or saves the contact detail; the later on-account
        // party ledger is read from it.
        SelectResponse<Automation.Infos.ContactDetail> OrganizationDetail = new SelectResponse<Automation.Infos.ContactDetail>();
        long contactId = 0;
        string contactName = "";
        // With no organization, the party is an organization contact: its id becomes the journal
        // contact and its name is used if a ledger must be created.
        if (obj.OrganizationId == 0)
        {
            contactId = obj.OrgContactId;
            Exp exp = Exp.Eq(OrgContact.Property.OrgContactId.ToString(), obj.OrgContactId);
            srequest.Filter(exp);
            SelectResponse<OrgContact> orginfo = await GetSingleAsync<OrgContact>(srequest);
            if (orginfo.Result != null)
                contactName = orginfo.Result.OrgContactName;
        }
        else
        {
            contactId = obj.OrganizationId;
            // Contact or Organization is set upon configuration.
            IDcManager DcManager = DependencyConfig.Resolve<IDcManager>();
            SelectResponse<Dc> DcInfo = new SelectResponse<Dc>();
            // A delivery record is looked up only for types 1 and 2 that carry a DcId. When it is
            // marked IsTransfer, the OrganizationId is read as a contact id and the name is taken
            // from the contact table instead of the organization table.
            if (obj.DcId != 0 && (obj.InvoiceTypeId == 2 || obj.InvoiceTypeId == 1))
            {
                DcInfo = await DcManager.GetDcAsync(srequest, obj.DcId);
            }
            if (DcInfo.Result != null && DcInfo.Result.IsTransfer)
            {
                Exp exp = Exp.Eq(Galmelio.CRM.Contacts.Infos.Contact.Property.ContactId.ToString(), obj.OrganizationId);
                srequest.Filter(exp);
                var CompanyInfo = await GetSingleAsync<Galmelio.CRM.Contacts.Infos.Contact>(srequest);
                if (CompanyInfo.Result != null)
                {
                    contactName = CompanyInfo.Result.ContactName;
                }
            }
            else
            {
                Exp exp = Exp.Eq(Organization.Property.OrganizationId.ToString(), obj.OrganizationId);
                srequest.Filter(exp);
                SelectResponse<Organization> orginfo = await GetSingleAsync<Organization>(srequest);
                if (orginfo.Result != null)
                    contactName = orginfo.Result.OrganizationName;
            }
        }

        IPaymentManager pManager = DependencyConfig.Resolve<IPaymentManager>();

        IOrderManager oManager = DependencyConfig.Resolve<IOrderManager>();

        IVoucherManager jManager = DependencyConfig.Resolve<IVoucherManager>();

        long pAccountId = 0;
        long accId = 0;
        SelectResponse<Accounting.Infos.Ledger> ledgerInfo = new SelectResponse<Accounting.Infos.Ledger>();

        // Cash (1) and card (4) payments post the party side to the ledger configured on the
        // payment or receipt series for the matching journal type and branch. Types 2 and 3 use
        // the payment journal type; every other type uses the receipt journal type. A missing
        // journal type or series setting stops here before anything is written.
        if (obj.PaymentMethodId == 4)
        {
            string uniqueid = JournalTypes.CardReceipt.ToString();
            if (obj.InvoiceTypeId == 2 || obj.InvoiceTypeId == 3)
                uniqueid = JournalTypes.CardPayment.ToString();
            var jrtypeinfo = await jManager.GetJournalTypeBySystemNameAsync(srequest, uniqueid);
            if (jrtypeinfo.Result == null)
            {
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "JournalType not exist");
            }
            int JournalTypeId = jrtypeinfo.Result.JournalTypeId;

            var paySettings = await pManager.GetSeriesSettingAsync(srequest, JournalTypeId, obj.BranchId);
            if (paySettings.Result == null)
            {
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Please configure Account in Payments/Receipts settings");
            }
            pAccountId = paySettings.Result.LedgerId;
        }
        else if (obj.PaymentMethodId == 1)
        {
            string uniqueid = JournalTypes.CashReceipt.ToString();
            if (obj.InvoiceTypeId == 2 || obj.InvoiceTypeId == 3)
                uniqueid = JournalTypes.CashPayment.ToString();
            var journaltype = await jManager.GetJournalTypeBySystemNameAsync(srequest, uniqueid);
            if (journaltype.Result == null)
            {
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "JournalType not exist");
            }
            int JournalTypeId = journaltype.Result.JournalTypeId;

            var paySettings = await pManager.GetSeriesSettingAsync(srequest, JournalTypeId, obj.BranchId);
            if (paySettings.Result == null)
            {
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Please configure Account in Payments/Receipts settings");
            }
            pAccountId = paySettings.Result.LedgerId;
        }
        else
        {
            // Get The Ledgerid of Customer
            var sl = new SortList();
            // Contact details are read newest-updated first, so the most recently changed detail
            // record is the one used.
            sl.Add(new Sort(Automation.Infos.ContactDetail.Property.LastUpdatedDate.ToString(), Unibase.Data.Enums.SortOrder.Descending));
            srequest.SortBy(sl);

            //get User Detail
            OrganizationDetail = await conDetailManager.GetContactDetailAsync(srequest, contactId);
            // With no detail record, or one without a ledger, a ledger is fetched or created under
            // "Sundry Debtors", or "Sundry Creditors" for type 2 only, using the contact's name
            // and id.
            if (OrganizationDetail.Result == null || OrganizationDetail.Result.LedgerId == 0)
            {
                //If customer ledgerAccount is not exist, get or create new ledger account
                var ledgerGruopName = "Sundry Debtors";
                if (obj.InvoiceTypeId == 2)
                    ledgerGruopName = "Sundry Creditors";
                ledgerInfo = new SelectResponse<Accounting.Infos.Ledger>();
                ledgerInfo = await ledgerManager.GetorCreateLedgerAsync(srequest, contactName, ledgerGruopName, "SAL", contactId);
                if (ledgerInfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", ledgerInfo.Message);
                }
                if (ledgerInfo.Result != null)
                    accId = ledgerInfo.Result.LedgerId;
            }
            else
            {
                // The stored ledger id may point to a ledger that can no longer be read; in that
                // case the same get-or-create by name is used as a fallback.
                ledgerInfo = await ledgerManager.GetLedgerAsync(srequest, OrganizationDetail.Result.LedgerId); ;
                if (ledgerInfo.Result == null)
                {
                    var ledgerGruopName = "Sundry Debtors";
                    if (obj.InvoiceTypeId == 2)
                        ledgerGruopName = "Sundry Creditors";
                    ledgerInfo = await ledgerManager.GetorCreateLedgerAsync(srequest, contactName, ledgerGruopName, "SAL", contactId);
                    if (ledgerInfo.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", ledgerInfo.Message);
                    }
                }
                accId = ledgerInfo.Result.LedgerId;
            }
            // Guards against a get-or-create call that returned no ledger without reporting an
            // error; a zero ledger would leave every party entry without an account.
            if (accId == 0)
            {
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Exception while getting ledger account for the customer " + contactName);
            }

            Automation.Requests.ContactDetail orgDetailRequest = new Automation.Requests.ContactDetail();
            bool canSaveAccount = false;
            // The resolved ledger is saved back to the contact so the next invoice finds it
            // directly. A new detail record gets zero limits and terms; an existing one is
            // rewritten with all its listed fields copied and only LedgerId changed.
            if (OrganizationDetail.Result == null)
            {
                orgDetailRequest = new Automation.Requests.ContactDetail()
                {
                    ContactId = contactId,
                    CreditLimit = 0,
                    OverrideLimit = false,
                    PaymentTermId = 0,
                    TaxTypeId = 0,
                    LedgerId = accId
                };
                canSaveAccount = true;
            }
            else
            {
                if (OrganizationDetail.Result.LedgerId != accId)
                {
                    //There is change in the Value and mentioned accId is not set to the user so to persist we have have it. This may happen when ledger is renamed. 
                    orgDetailRequest = new Automation.Requests.ContactDetail()
                    {
                        ContactDetailId = OrganizationDetail.Result.ContactDetailId,
                        ContactId = OrganizationDetail.Result.ContactId,
                        CreditLimit = OrganizationDetail.Result.CreditLimit,
                        PaymentTermId = OrganizationDetail.Result.PaymentTermId,
                        TaxTypeId = OrganizationDetail.Result.TaxTypeId,
                        LedgerId = accId,
                        CreditRuleId = OrganizationDetail.Result.CreditRuleId,
                        CSTDate = OrganizationDetail.Result.CSTDate,
                        CSTNo = OrganizationDetail.Result.CSTNo,
                        ITDate = OrganizationDetail.Result.ITDate,
                        ITNo = OrganizationDetail.Result.ITNo,
                        PanNo = OrganizationDetail.Result.PanNo,
                        TinDate = OrganizationDetail.Result.TinDate,
                        TinNo = OrganizationDetail.Result.TinNo,
                        IsAutomated = OrganizationDetail.Result.IsAutomated
                    };
                    canSaveAccount = true;
                }
            }
            if (canSaveAccount)
            {
                var subresult1 = await conDetailManager.SaveContactDetailsAsync(request, orgDetailRequest);
                // Replaces the looked-up detail with the saved one, so the party ledger read from
                // it later is the id just saved.
                OrganizationDetail = new SelectResponse<Automation.Infos.ContactDetail>() { Result = subresult1.Result };
            }
        }

        long ledgerId = obj.LedgerId;

        //get Journal type 
        int journalTypeId = await GetJournalTypeIdAsync(srequest, obj);

        // Invoice statuses 1 and 6 map to journal status 1; every other status maps to journal
        // status 2. For an existing journal this is overwritten with its stored status further
        // down.
        int journalstatus = 2;
        if (obj.InvoiceStatusId == 1 || obj.InvoiceStatusId == 6)
            journalstatus = 1;
        Accounting.Requests.Journal journal = new Accounting.Requests.Journal()
        {
            ContactId = contactId,
            JournalStatusId = journalstatus,
            RefId = obj.RefId
        };

        Unibase.Platform.Series.Managers.ISeriesManager _seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
        // A series is picked automatically only for a brand-new invoice that has neither a series
        // nor a number. Each invoice type is mapped to the unique name of its installed app, and
        // types not listed in the switch, such as 10 and 11, use the sales invoice app.
        if (obj.SeriesId == 0 && obj.InvoiceId == 0 && String.IsNullOrEmpty(obj.InvoiceNo))
        {
            string appUniqueName = "";
            switch (obj.InvoiceTypeId)
            {
                case 1:
                    appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
                case 2:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                    break;
                case 3:
                    appUniqueName = "Galmelio_Extension_Transact_SalesReturn_App_SalesReturn";
                    break;
                case 4:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn";
                    break;
                case 7:
                    appUniqueName = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";
                    break;
                case 6:
                    appUniqueName = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                    break;
                default:
                    appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
            }

            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
            IRuleManager ruleManager = DependencyConfig.Resolve<IRuleManager>();
            Unibase.Platform.Series.Managers.ISeriesManager seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();

            var InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, appUniqueName);
            var serSettings = await ruleManager.GetSeriesSettingsAsync(srequest, obj.LobId, obj.BillFromAddressId, InstalledAppInfo.Result.InstalledAppId);
            // Series rules for the LOB, bill-from address and app take priority, and the first
            // matching rule's series is used. With no rule, the first series registered for the
            // installed app is used, and the call fails if the app has none.
            if (serSettings.Result.Count == 0) // Setting For Default Record Screens
            {
                var Settings = await seriesManager.GetSeriesByInstallAppIdAsync(srequest, InstalledAppInfo.Result.InstalledAppId);
                if (Settings.Result != null)
                {
                    obj.SeriesId = Settings.Result[0].SeriesId;
                }
                else
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "series not exist.");
                }
            }
            else
            {
                obj.SeriesId = serSettings.Result[0].SeriesId;
            }
            // Copies the caller's transaction id onto the select request before reading the series
            // format.
            srequest.TransactionId = request.TransactionId;
            SelectResponse<SeriesFormat> seriesinfo = await _seriesManager.GetSeriesFormatAsync(srequest, obj.SeriesId, obj.InvoiceDate);
            if (seriesinfo.Result != null)
            {
                // The invoice date must fall within the series format's FromDate to ToDate range,
                // both ends included; a date one day past ToDate returns "Series is Expired".
                if (seriesinfo.Result.ToDate < obj.InvoiceDate || seriesinfo.Result.FromDate > obj.InvoiceDate)
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Series is Expired");
                }
            }
        }
        journal.SeriesId = obj.SeriesId;
        // Only positive debits in WalletList count. For example, debits of 100, 0 and 50 give an
        // adjustment amount of 150, and credits are ignored.
        decimal AdjustmentAmount = 0;
        if (WalletList != null && WalletList.Count > 0)
            AdjustmentAmount = WalletList.Where(x => x.Debit > 0).Sum(x => x.Debit);

        // A missing number is an empty or null string, "0", or a single space.
        if (string.IsNullOrEmpty(obj.InvoiceNo) || obj.InvoiceNo == "0" || obj.InvoiceNo == " ")
        {
            // A real series number is generated only when a series is set and the type is not 0,
            // 10 or 11. For type 1 it also needs a positive adjustment amount or status 3; every
            // other type always qualifies. For example, a type 1 draft with status 1 and no wallet
            // debit gets a temporary number instead.
            if (obj.InvoiceTypeId != 0 && obj.InvoiceTypeId != 10 && obj.InvoiceTypeId != 11 && (obj.InvoiceTypeId == 1 && AdjustmentAmount > 0 || obj.InvoiceTypeId == 1 && obj.InvoiceStatusId == 3 || (obj.InvoiceTypeId != 1)) && obj.SeriesId != 0)
            {
                var seriesinfo = await _seriesManager.GenerateSeriesCodeAsync(request, new Unibase.Platform.Series.Requests.GenerateSeries()
                {
                    SeriesId = obj.SeriesId,
                    SeriesColumnName = "journalno",
                    TableName = "galmeliotransact_journals",
                    TransactionDate = obj.InvoiceDate
                });

                if (seriesinfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", seriesinfo.Message);
                }
                if (seriesinfo.Result != null)
                    obj.InvoiceNo = seriesinfo.Result.SeriesCode;

                // Save the IsConfirmed Flag based on Series Configuration.
                // If Configurable, set it true upon invoice creation is same as confimation
                // For Qty/Amount greater than 0 and Status confirmed only, once user updates the record, Invoice no will be available
                if (obj.InvoiceTypeId == 1 && (AdjustmentAmount > 0 || obj.InvoiceStatusId == 3 || obj.InvoiceStatusId == 4 || obj.InvoiceStatusId == 5))
                {
                    IDictionary<string, object> dictobject = dictObj as IDictionary<string, object>; // typecast
                    dictobject.Add("isconfirmed", true);
                }
            }
            else
            {
                // A temporary number is a '#' followed by 13 digits of month, day, hour, minute,
                // second and millisecond of the server clock. The leading '#' is how later steps
                // recognise an unconfirmed number.
                obj.InvoiceNo = DateTime.Now.ToString("#MMddHHmmssfff");
            }
        }
        else if (obj.InvoiceId == 0 && obj.InvoiceTypeId == 1) // Not for edit record
        {
            if (AdjustmentAmount > 0 || obj.InvoiceStatusId == 3 || obj.InvoiceStatusId == 4 || obj.InvoiceStatusId == 5 || !obj.InvoiceNo.Contains('#'))
            {
                IDictionary<string, object> dictobject = dictObj as IDictionary<string, object>; // typecast
                dictobject.Add("isconfirmed", true);
            }
        }

        // For types 1, 6, 4 and 11 the party ledger takes the debit side of each item, tax,
        // charge, TCS and adjustment pair; for all other types it takes the credit side. For
        // example, a type 1 line of 1000 debits the party 1000 and credits the sales account 1000.
        bool isPartyDebit = false;
        if (obj.InvoiceTypeId == 1 || obj.InvoiceTypeId == 6 || obj.InvoiceTypeId == 4 || obj.InvoiceTypeId == 11)
        {
            isPartyDebit = true;
        }

        // The journal is looked up by the invoice id, and the entries built below also use the
        // invoice id as their journal id, so an invoice and its journal share one id.
        var journalInfo = await jManager.GetJournalAsync(srequest, obj.InvoiceId);
        if (journalInfo.Result == null)
        {
            journal.JournalId = 0;
        }
        else
        {
            // When editing, the stored id, series, bank fields, payment mode and status are
            // carried over so an update keeps them. The series changes only when a different
            // non-zero series is supplied, and the current invoice number is kept as
            // TempJournalNo.
            journal.JournalId = journalInfo.Result.JournalId;
            journal.SeriesId = journalInfo.Result.SeriesId;
            journal.BankBranch = journalInfo.Result.BankBranch;
            journal.BankId = journalInfo.Result.BankId;
            journal.BankRefDate = journalInfo.Result.BankRefDate;
            journal.BankRefNo = journalInfo.Result.BankRefNo;
            journal.PaymentModeId = journalInfo.Result.PaymentModeId;
            journal.JournalStatusId = journalInfo.Result.JournalStatusId;
            journal.Notes = journalInfo.Result.Notes;
            if (journalInfo.Result.SeriesId != obj.SeriesId && obj.SeriesId != 0)
            {
                journal.SeriesId = obj.SeriesId;
            }
            journal.TempJournalNo = obj.InvoiceNo;
        }

        long partyAccount = 0;
        long companyAccount = 0;
        // For cash or card, party and company both use the payment-settings ledger; otherwise both
        // use the contact's ledger resolved above.
        if (obj.PaymentMethodId == 1 || obj.PaymentMethodId == 4)
        {
            partyAccount = pAccountId; // Select from settings
            companyAccount = pAccountId;
        }
        else
        {
            partyAccount = Convert.ToInt64(OrganizationDetail.Result.LedgerId);
            companyAccount = Convert.ToInt64(OrganizationDetail.Result.LedgerId);
        }

        // For example, assessable 1000, after-tax discount 50, after-tax expense 20 and adjustment
        // 0.40 give 970.40. If tax of 180 is not included in the prices, it becomes 1150.40. A
        // calculated row uses obj.TotalAmount unchanged.
        decimal totalAmount = obj.AssessableAmount - obj.AfterTaxDiscount + obj.AfterTaxExpense + obj.Adjustment;

        IDictionary<string, object> dictobj = dictObj as IDictionary<string, object>; // typecast
        if (dictobj.ContainsKey("iscalculatedrow"))
        {
            totalAmount = obj.TotalAmount;
        }
        else
        {
            if (!obj.IsTaxInclusive)
            {
                totalAmount = totalAmount + obj.TaxAmount;
            }
        }

        journal.JournalDate = obj.InvoiceDate;
        journal.JournalNo = obj.InvoiceNo;
        journal.IsSystemGenerated = true;
        journal.RefNo = obj.RefNo;
        journal.JournalTypeId = journalTypeId;
        // A zero branch on the invoice falls back to the "branchid" setting of the calling
        // identity, parsed as a number.
        if (obj.BranchId != 0)
        {
            journal.BranchId = obj.BranchId;
        }
        else
            journal.BranchId = Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);

        // Party and company ledgers are the same account here; these two values are only a
        // starting point and are reset from the built entries before saving.
        journal.FirstLedgerId = isPartyDebit ? companyAccount : partyAccount;
        journal.SecondLedgerId = isPartyDebit ? partyAccount : companyAccount;
        journal.RefDate = obj.RefDate;
        journal.TotalAmount = totalAmount;
        journal.Notes = obj.Notes;

        // Only a new invoice takes bank and payment-mode details from the request; an edit keeps
        // the values copied from the stored journal.
        if (obj.InvoiceId == 0)
        {
            journal.BankBranch = obj.BankBranch;
            journal.BankId = obj.BankId;
            journal.BankRefDate = obj.BankRefDate;
            journal.BankRefNo = obj.BankRefNo;
            journal.PaymentModeId = obj.PaymentMethodId;

            
        }

        if (obj.PaymentMethodId == 1 || obj.PaymentMethodId == 4)
        {
            // A cash or card invoice still holding a temporary '#' number gets a real series code
            // for the journal only; obj.InvoiceNo is left as it is. Any error from the generator
            // is reported as an expired series.
            if (obj.InvoiceNo.StartsWith("#"))
            {
                var seriesinfo = await _seriesManager.GenerateSeriesCodeAsync(request, new Unibase.Platform.Series.Requests.GenerateSeries()
                {
                    SeriesId = obj.SeriesId,
                    SeriesColumnName = "journalno",
                    TableName = "galmeliotransact_journals",
                    TransactionDate = obj.InvoiceDate
                });
                if (seriesinfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Series is Expired");
                }
                journal.JournalNo = seriesinfo.Result.SeriesCode;
            }
        }
        JournalEntry journalEntry = new JournalEntry();
        List<JournalEntry> jrEntries = new List<JournalEntry>();
        IRuleManager setManager = DependencyConfig.Resolve<IRuleManager>();

        // termindex limits invoice-level adjustments to the first term. The totals gather tax,
        // assessable value and per-term adjustments across all terms for the journal total.
        int termindex = 0;
        decimal invoiceTotalTax = 0.0M;
        decimal invoiceTotalAssessable = 0.0M;
        decimal totalAssesableAdjustment = 0.0M;
        decimal totalTaxAdjustment = 0.0M;
        // Tax pairs of all terms are collected here and appended after all item and discount
        // pairs, so item lines come first in the entry list.
        List<JournalEntry> tempTaxCodeJournalEntries = new();
        for (int i = 0; i < invTermReq.Count; i++)
        {
            Requests.InvoiceTerm term = invTermReq[i];
            // Every term must carry a tax group; the first term without one stops the whole save.
            if (term.TaxGroupId == 0)
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Assign Tax Details for the items.");

            if (term.AccountId == 0)
            {
                // A term with no account gets the ledger set for its tax group, LOB and journal
                // type. The id is written back onto the term, so the caller also sees it.
                var accDetails = await setManager.GetTaxAccountAsync(srequest, obj.LobId, term.TaxGroupId, journalTypeId);
                if (accDetails.Result == null)
                {
                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                }
                term.AccountId = accDetails.Result.LedgerId;
            }
            // A term of zero total keeps zero; otherwise discount and additional discount are
            // taken off before rounding. For example, 500 less 25 less 5 gives 470.
            decimal assessableAmount = term.TotalAmount;
            if (term.TotalAmount != 0)
                assessableAmount = term.TotalAmount - term.DiscountAmount - term.AddlDiscountValue;
            assessableAmount = RoundHelper.AwayFromZero(srequest, assessableAmount);
            invoiceTotalAssessable += assessableAmount;
            bool isExcise = false;

            if (obj.InvoiceModeId == 2) //2 is for L56 Excise
                isExcise = true;
            SelectResponse<List<AmountTax>> amountTaxList = new SelectResponse<List<AmountTax>>();
            // Taxes sent with the term are used as given. A null list makes the tax manager
            // compute them from the assessable amount, while an empty non-null list leaves no tax
            // lines for the term.
            if (term.InvoiceItemTaxes != null)
            {
                if (term.InvoiceItemTaxes.Count > 0)
                {
                    amountTaxList.Result = term.InvoiceItemTaxes;
                }
            }
            else
            {
                amountTaxList = await taxManager.GetTaxAmountAsync(srequest, term.TaxGroupId, assessableAmount, 0, obj.IsTaxInclusive, isExcise, obj.InvoiceDate, obj.BranchId);
            }
            int taxindex = 0;
            List<JournalEntry> taxJournalEntries = new List<JournalEntry>();

            decimal termAssesableAdjustment = 0.0M;
            Infos.InvoiceTaxAlloc adjustmentsList = new Infos.InvoiceTaxAlloc();
            // Only the first tax-adjustment record of a term is read. Its assessable and tax
            // adjustments are added to both the term figures and the invoice-wide totals.
            if (term.TaxAdjustments.Count != 0)
            {
                adjustmentsList = term.TaxAdjustments[0];

                if (adjustmentsList != null && adjustmentsList.TaxAllocAdjustments != null)
                {
                    termAssesableAdjustment = adjustmentsList.TaxAllocAdjustments.Select(x => x.AssesableAdjustment).Sum();
                    totalAssesableAdjustment += termAssesableAdjustment;
                    totalTaxAdjustment += adjustmentsList.TaxAllocAdjustments.Select(x => x.Adjustment).Sum();
                }
            }

            if (amountTaxList.Result != null)
            {
                for (int j = 0; j < amountTaxList.Result.Count; j++)
                {
                    AmountTax amountTaxes = amountTaxList.Result[j];

                    // Each tax amount is rounded before any adjustment is added to it.
                    decimal tamt = RoundHelper.AwayFromZero(srequest, amountTaxes.TaxAmount);

                    // The invoice-level TaxAdjustment is added to the first tax line of the
                    // first term only.
                    if (termindex == 0 && taxindex == 0 && obj.TaxAdjustment != 0)
                    {
                        tamt += obj.TaxAdjustment;
                    }

                    // Per-tax adjustments apply only where both the tax code and the ledger match
                    // this tax line.
                    if (adjustmentsList != null)
                    {
                        if (adjustmentsList.TaxAllocAdjustments != null)
                            tamt += adjustmentsList.TaxAllocAdjustments.Where(x => x.TaxCodeId == amountTaxes.TaxCodeId && x.LedgerId == amountTaxes.AccountId).Select(x => x.Adjustment).Sum();
                    }

                    taxindex += 1;

                    // A tax line whose tax code has no account produces no entries. Each pair puts
                    // the tax on the party side, tagged with the tax account id in RefNo, and the
                    // opposite side on the tax ledger. For example, a type 1 tax of 90 debits the
                    // party 90 and credits the tax ledger 90.
                    if (amountTaxes.AccountId != 0)
                    {
                        journalEntry = new JournalEntry()
                        {
                            JournalId = obj.InvoiceId,
                            LedgerId = partyAccount,
                            CanInclude = true,
                            Credit = isPartyDebit ? 0.0M : tamt,
                            Debit = isPartyDebit ? tamt : 0.0M,
                            RefNo = amountTaxes.AccountId.ToString(),
                            TaxGroupId = term.TaxGroupId,
                            ContactId = contactId
                        };

                        taxJournalEntries.Add(journalEntry);
                        journalEntry = new JournalEntry()
                        {
                            JournalId = obj.InvoiceId,
                            LedgerId = amountTaxes.AccountId,
                            CanInclude = true,
                            Debit = isPartyDebit ? 0.0M : tamt,
                            Credit = isPartyDebit ? tamt : 0.0M,
                            TaxGroupId = term.TaxGroupId
                        };

                        taxJournalEntries.Add(journalEntry);
                    }
                }
            }

            // Tax pairs of one term are merged by ledger, contact and RefNo. For example, two tax
            // codes both posting 45 to the same ledger become one line of 90. RefNo is not carried
            // into the merged lines.
            var tempEntries = taxJournalEntries.GroupBy(ol => new { ol.LedgerId, ol.ContactId, ol.RefNo })
                               .Select(grp => new JournalEntry
                               {
                                   Credit = RoundHelper.AwayFromZero(srequest, grp.Sum(x => x.Credit)),
                                   Debit = RoundHelper.AwayFromZero(srequest, grp.Sum(y => y.Debit)),
                                   CanInclude = true,
                                   ContactId = grp.Select(ex => ex.ContactId).FirstOrDefault(),
                                   Description = grp.Select(ex => ex.Description).FirstOrDefault(),
                                   JournalEntryId = grp.Select(ex => ex.JournalEntryId).FirstOrDefault(),
                                   JournalId = grp.Select(ex => ex.JournalId).FirstOrDefault(),
                                   LedgerId = grp.Select(ex => ex.LedgerId).FirstOrDefault(),
                                   TaxGroupId = grp.Select(ex => ex.TaxGroupId).FirstOrDefault()
                               }).ToList();
            tempTaxCodeJournalEntries.AddRange(tempEntries);
            /********************* Invoice Tax total *********************/
            decimal totalTax = 0M;
            // The term's tax is the sum of its non-party lines, that is the amounts posted to tax
            // ledgers. It is written back to term.TaxAmount and added to the invoice tax total.
            if (tempEntries.Count > 0)
                totalTax += tempEntries.Where(x => x.LedgerId != partyAccount).Select(x => x.Debit + x.Credit).Sum();
            totalTax = RoundHelper.AwayFromZero(srequest, totalTax);
            term.TaxAmount = totalTax;
            invoiceTotalTax += totalTax;

            // The invoice-level assessable adjustment is added to the first term only, guarded by
            // termindex.
            decimal termAmt = term.TotalAmount;
            // The invoice-level assessable adjustment is applied to the first term only.
            if (termindex == 0 && obj.AssessableAdjustment != 0)
                termAmt += obj.AssessableAdjustment;
            termindex += 1;

            // With tax-inclusive prices the term's tax is taken out of its value. For example,
            // 1000 with tax of 152.54 leaves 847.46 as the item amount.
            if (obj.IsTaxInclusive)
                termAmt = termAmt - totalTax;

            // Each term picks up only its own assessable adjustments.
            if (termAssesableAdjustment != 0)
                termAmt += termAssesableAdjustment;

            decimal rowDiscount = RoundHelper.AwayFromZero(srequest, term.DiscountAmount);

            if (dictobj.ContainsKey("iscalculatedrow"))
            {
                rowDiscount = term.DiscountAmount;
            }

            // When discounts share the item ledger they are subtracted from the item amount; with
            // a separate discount account the gross amount is posted and the discount goes to its
            // own pair below.
            if (termAmt != 0 && !obj.IsSeperateDiscountAccount)
                termAmt -= rowDiscount;

            // A calculated row skips all the steps above: its item amount is always the term total
            // less its discount, whatever the tax-inclusive and discount-account settings.
            if (dictobj.ContainsKey("iscalculatedrow"))
            {
                termAmt = term.TotalAmount - term.DiscountAmount;
            }

            // The item pair posts the term amount between the party and the term's account, with
            // the tax group id in RefNo on the account side. Terms whose total is zero or negative
            // add no item pair.
            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = partyAccount,
                CanInclude = true,
                Credit = isPartyDebit ? 0.0M : termAmt,
                Debit = isPartyDebit ? termAmt : 0.0M,
                TaxGroupId = term.TaxGroupId,
                ContactId = contactId
            };

            if (term.TotalAmount > 0)
                jrEntries.Add(journalEntry);

            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = term.AccountId,
                CanInclude = true,
                Debit = isPartyDebit ? 0.0M : termAmt,
                Credit = isPartyDebit ? termAmt : 0.0M,
                RefNo = term.TaxGroupId.ToString(),
                TaxGroupId = term.TaxGroupId,
            };

            if (term.TotalAmount > 0)
                jrEntries.Add(journalEntry);

            long discAccount = term.AccountId;
            // With a separate discount account, each discounted term adds a reversing pair: the
            // party gets the opposite side and the discount ledger gets the party's usual side.
            // For example, on a type 1 line of 1000 with 100 discount, the party is debited 1000
            // and credited 100, so its net is 900. A discount with no discount account configured
            // stops the save.
            if (obj.IsSeperateDiscountAccount)
            {
                discAccount = discountaccountid;
                if (rowDiscount > 0)
                {
                    if (discAccount == 0 && obj.IsSeperateDiscountAccount)
                    {
                        return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Discount account cannot be null. Please configure in Lob settings");
                    }
                    journalEntry = new JournalEntry()
                    {
                        JournalId = obj.InvoiceId,
                        LedgerId = partyAccount,
                        CanInclude = true,
                        Debit = isPartyDebit ? 0.0M : rowDiscount,
                        Credit = isPartyDebit ? rowDiscount : 0.0M,
                        TaxGroupId = term.TaxGroupId,
                        ContactId = contactId
                    };
                    jrEntries.Add(journalEntry);
                    journalEntry = new JournalEntry()
                    {
                        JournalId = obj.InvoiceId,
                        LedgerId = discAccount,
                        CanInclude = true,
                        Credit = isPartyDebit ? 0.0M : rowDiscount,
                        Debit = isPartyDebit ? rowDiscount : 0.0M,
                        TaxGroupId = term.TaxGroupId,
                    };
                    jrEntries.Add(journalEntry);
                }
            }
        }
        // Appending the tax pairs after the item pairs fixes the entry order that the fallback
        // choice of first and second ledger relies on.
        jrEntries.AddRange(tempTaxCodeJournalEntries);

        if (chargesReq != null)
        {
            for (int i = 0; i < chargesReq.Count; i++)
            {
                Requests.InvoiceCharge charge = chargesReq[i];
                decimal couponamount = 0;
                decimal expenseamount = 0;
                // Charge type 1 is read as an expense and type 2 as a coupon; other types and zero
                // amounts are skipped. On party-debit invoices an expense debits the party and
                // credits the charge ledger, while a coupon does the reverse; for other types both
                // flip.
                if (charge.ChargeTypeId == 2)
                    couponamount = charge.TotalAmount;
                if (charge.ChargeTypeId == 1)
                    expenseamount = charge.TotalAmount;
                if (couponamount == 0 && expenseamount == 0)
                {
                    continue;
                }
                journalEntry = new JournalEntry()
                {
                    JournalId = obj.InvoiceId,
                    LedgerId = partyAccount,
                    CanInclude = true,
                    Credit = isPartyDebit ? couponamount : expenseamount,
                    Debit = isPartyDebit ? expenseamount : couponamount,
                    TaxGroupId = charge.TaxGroupId,
                    ContactId = contactId
                };
                jrEntries.Add(journalEntry);

                journalEntry = new JournalEntry()
                {
                    JournalId = obj.InvoiceId,
                    LedgerId = charge.LedgerId,
                    CanInclude = true,
                    Credit = isPartyDebit ? expenseamount : couponamount,
                    Debit = isPartyDebit ? couponamount : expenseamount,
                    TaxGroupId = charge.TaxGroupId,
                };
                jrEntries.Add(journalEntry);

            }
        }
        // The invoice total without adjustments is the assessable value, plus tax unless prices
        // include tax, plus after-tax expense. It is the fallback journal total and the base for
        // automatic round-off.
        decimal invTotalAmount = (obj.IsTaxInclusive ? invoiceTotalAssessable : (invoiceTotalAssessable + invoiceTotalTax)) + obj.AfterTaxExpense;

        /* Tcs Amount */
        if (obj.TcsAmount != 0)
        {
            long tcsaccountid = obj.TcsTaxCodeAccountId;
            int journalType = await GetJournalTypeIdAsync(srequest, obj);
            if (tcsaccountid == 0)
            {
                return new ActionResponse<Accounting.Infos.Journal>()
                {
                    Result = null,
                    Message = "TCS account cannot be null. Please configure",
                    Status = ResponseStatus.Error
                };
            }

            decimal TcsAmt = obj.TcsAmount;
            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = partyAccount,
                CanInclude = true,
                Credit = isPartyDebit ? 0.0M : TcsAmt,
                Debit = isPartyDebit ? TcsAmt : 0.0M,
                TaxGroupId = obj.TaxGroupId,
                ContactId = contactId
            };
            jrEntries.Add(journalEntry);

            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = tcsaccountid,
                CanInclude = true,
                Debit = isPartyDebit ? 0.0M : TcsAmt,
                Credit = isPartyDebit ? TcsAmt : 0.0M,
                TaxGroupId = obj.TaxGroupId,
            };
            jrEntries.Add(journalEntry);
            journal.TotalAmount = journal.TotalAmount + obj.TcsAmount;
        }


        /* TDS Amount */
        if (obj.TdsAmount != 0)
        {
            // The TDS account is taken from the TDS-enabled tax when found, overriding the id on
            // the request; a zero account at this point stops the save.
            var tcsAccDetails = await taxManager.GetTDSEnableTaxAsync(srequest, obj.TdsTaxCodeId);
            if (tcsAccDetails.Result != null)
                obj.TdsTaxCodeAccountId = tcsAccDetails.Result.LedgerId;
            if (obj.TdsTaxCodeAccountId == 0)
            {
                return new ActionResponse<Accounting.Infos.Journal>()
                {
                    Result = null,
                    Message = "TDS account cannot be null. Please configure",
                    Status = ResponseStatus.Error
                };
            }

            // TDS is withheld, so its pair is the reverse of the others: the party takes the
            // opposite side against the TDS account, and the journal total falls by the TDS
            // amount.
            decimal TdsAmt = obj.TdsAmount;
            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = partyAccount,
                CanInclude = true,
                Credit = isPartyDebit ? TdsAmt : 0.0M,
                Debit = isPartyDebit ? 0.0M : TdsAmt,
                TaxGroupId = obj.TaxGroupId,
                ContactId = contactId
            };
            jrEntries.Add(journalEntry);

            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = obj.TdsTaxCodeAccountId,
                CanInclude = true,
                Debit = isPartyDebit ? TdsAmt : 0.0M,
                Credit = isPartyDebit ? 0.0M : TdsAmt,
                TaxGroupId = obj.TaxGroupId,
            };
            jrEntries.Add(journalEntry);
            journal.TotalAmount = journal.TotalAmount - obj.TdsAmount;
        }

        // Automatic round-off replaces obj.Adjustment with whatever brings the total to a whole
        // number. For example, 1234.30 gives -0.30 and 1234.70 gives +0.30, and an exact .50 gives
        // +0.50. A negative total yields a negative fraction, so no round-off is set for it.
        if (obj.AutoAdjustment)
        {
            decimal invoiceTotalAmountWithAdjustmetnt = invTotalAmount - obj.AfterTaxDiscount + obj.TcsAmount - obj.TdsAmount;
            if (obj.TotalAssesableAdjustment != 0)
                invoiceTotalAmountWithAdjustmetnt += obj.TotalAssesableAdjustment;

            decimal diff = invoiceTotalAmountWithAdjustmetnt - (long)invoiceTotalAmountWithAdjustmetnt;

            if (diff > 0)
            {
                decimal adjustment;

                if (diff < decimal.Parse("0.5"))
                    adjustment = (-diff);
                else
                    adjustment = (1.00M - diff);

                obj.Adjustment = adjustment;
            }
        }

        if (obj.Adjustment != 0)
        {
            // An adjustment account on the request wins; otherwise the branch-wise adjustment
            // setting of the LOB is read. If neither gives an account, the save stops.
            long AccountId = obj.AdjustmentAccountId;
            if (AccountId == 0)
            {
                var Branchid = obj.BillFromAddressId;
                // get Adjustment account branch-wise
                SelectResponse<Accounting.Infos.LobLedgerSetting> LobBranchSettingInfo = await _ledgerManager.GetLobLedgerSettingAsync(srequest, obj.LobId, "Galmelio_Extension_Transact_Ledger_LedgerSettingName_Adjustment", obj.BillFromAddressId);
                if (LobBranchSettingInfo.Result != null)
                {
                    if (!String.IsNullOrEmpty(LobBranchSettingInfo.Result.SettingValue1))
                    {
                        AccountId = Convert.ToInt64(LobBranchSettingInfo.Result.SettingValue1);
                    }
                }

                if (AccountId == 0)
                {
                     return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Adjustment account cannot be null. Please configure in Lob settings");                   
                }
            }
            // The rounded adjustment is posted with the party on its usual side; a negative
            // adjustment keeps the same sides with negative amounts.
            decimal adjustmentAmt = RoundHelper.AwayFromZero(srequest, obj.Adjustment);
            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = partyAccount,
                CanInclude = true,
                Credit = isPartyDebit ? 0.0M : adjustmentAmt,
                Debit = isPartyDebit ? adjustmentAmt : 0.0M,
                TaxGroupId = obj.TaxGroupId,
                ContactId = contactId
            };
            jrEntries.Add(journalEntry);

            journalEntry = new JournalEntry()
            {
                JournalId = obj.InvoiceId,
                LedgerId = AccountId,
                CanInclude = true,
                Debit = isPartyDebit ? 0.0M : adjustmentAmt,
                Credit = isPartyDebit ? adjustmentAmt : 0.0M,
                TaxGroupId = obj.TaxGroupId,
            };
            jrEntries.Add(journalEntry);
        }

        // When the running total is still zero, the computed invoice total is used; the per-term
        // assessable and tax adjustments are then added.
        if (journal.TotalAmount == 0)
            journal.TotalAmount = invTotalAmount;

        if (totalAssesableAdjustment != 0)
        {
            journal.TotalAmount = journal.TotalAmount + totalAssesableAdjustment;
        }

        journal.TotalAmount = journal.TotalAmount + totalTaxAdjustment;

        // An existing journal means stored entries must be loaded, matched and possibly deleted; a
        // new journal only inserts.
        bool isnewentry = true;
        if (journal.JournalId != 0)
            isnewentry = false;

        decimal Debit = 0;
        // The net is taken over non-party lines only, that is lines without a contact. It is
        // credit minus debit for types 1, 4 and 6 and debit minus credit for all other types.
        Debit = Convert.ToDecimal(jrEntries.Sum(l => l.Debit));
        if (obj.InvoiceTypeId == 1 || obj.InvoiceTypeId == 4 || obj.InvoiceTypeId == 6)
            Debit = Convert.ToDecimal(jrEntries.Where(x => x.ContactId == 0).Sum(l => l.Credit - l.Debit));
        else
            Debit = Convert.ToDecimal(jrEntries.Where(x => x.ContactId == 0).Sum(l => l.Debit - l.Credit));

        if (jrEntries != null && jrEntries.Count > 0)
        {
            // A zero net takes the first and second ledgers from the first two entries in build
            // order; otherwise they are the entries with the largest debit and the largest credit.
            if (Debit == 0)
            {
                journal.FirstLedgerId = jrEntries[0].LedgerId;
                journal.SecondLedgerId = jrEntries[1].LedgerId;
            }
            else
            {
                journal.FirstLedgerId = jrEntries.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                journal.SecondLedgerId = jrEntries.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;
            }
        }

        if (dictobj.ContainsKey("iscalculatedrow"))
        {
            journal.TotalAmount = obj.TotalAmount;
        }

        // The operator type is stored as "*" when the key holds "*", and as "/" for any other
        // value.
        if (dictobj.ContainsKey("operatortype"))
        {
            var _operatorType = dictobj["operatortype"].ToString();

            journal.OperatorType = _operatorType == "*" ? "*" : "/";
        }

        // StartedLocal is true only when this call opened the transaction, so rollback and commit
        // below run only then, and a caller's own transaction is left for the caller to finish.
        using (RequestTransaction requestTrans = await request.BeginTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 2688))
        {
            try
            {
                // The header is saved first because the entries and allocations below need the
                // journal id it returns, which a new journal does not have yet.
                var result = await jManager.SaveJournalAsync(request, journal);
                if (result.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 2695);
                    return new ActionResponse<Accounting.Infos.Journal>
                    {
                        Result = result.Result,
                        Message = $"Journal not saved",
                        Status = result.Status
                    };
                }

                journalInfo = new SelectResponse<Accounting.Infos.Journal>
                {
                    Result = result.Result
                };

                List<JournalEntryEntity> list = new List<JournalEntryEntity>();
                List<JournalEntryEntity> oldentries = new List<JournalEntryEntity>();
                var groupedList = jrEntries;

                if (jrEntries != null)
                {
                    decimal totolamount = 0;
                    long journalid = journalInfo.Result.JournalId;
                    if (jrEntries.Count > 0)
                    {
                        // All pairs are merged by ledger, contact and RefNo, so the same ledger
                        // used by several terms becomes one line. For example, item pairs of two
                        // terms of one tax group, 300 and 200, become a single line of 500 on each
                        // side.
                        var journalEntries = jrEntries.GroupBy(ol => new { ol.LedgerId, ol.ContactId, ol.RefNo}).Select(grp => new Accounting.Requests.JournalEntry
                        {
                            Credit = RoundHelper.AwayFromZero(srequest, grp.Sum(x => x.Credit)),
                            Debit = RoundHelper.AwayFromZero(srequest, grp.Sum(y => y.Debit)),
                            CanInclude = true,
                            ContactId = grp.Select(ex => ex.ContactId).FirstOrDefault(),
                            Description = grp.Select(ex => ex.Description).FirstOrDefault(),
                            JournalEntryId = grp.Select(ex => ex.JournalEntryId).FirstOrDefault(),
                            JournalId = grp.Select(ex => ex.JournalId).FirstOrDefault(),
                            LedgerId = grp.Select(ex => ex.LedgerId).FirstOrDefault(),
                            RefNo = grp.Select(ex => ex.RefNo).FirstOrDefault(),
                            TaxGroupId = grp.Select(ex => ex.TaxGroupId).FirstOrDefault(),
                            PaymentModeId = grp.Select(ex => ex.PaymentModeId).FirstOrDefault(),
                            RefDate = grp.Select(ex => ex.RefDate).FirstOrDefault(),
                            ChequeNo = grp.Select(ex => ex.ChequeNo).FirstOrDefault(),
                            ChequeDate = grp.Select(ex => ex.ChequeDate).FirstOrDefault(),
                            BankId = grp.Select(ex => ex.BankId).FirstOrDefault(),
                            BankBranch = grp.Select(ex => ex.BankBranch).FirstOrDefault(),
                        }).ToList();

                        if (!isnewentry)
                        {
                            // For an existing journal, its stored entry rows are loaded so that
                            // unchanged ledgers update their rows instead of inserting duplicates.
                            JournalEntryEntity reqentity = new JournalEntryEntity();
                            Exp filter = srequest.Filter();
                            filter = Exp.Eq(Accounting.Infos.Journal.Property.JournalId.ToString(), journalid);
                            srequest.Filter(filter);
                            oldentries = await _repository.GetListAsync<JournalEntryEntity>(srequest);
                        }

                        int index = 0;
                        for (int i = 0; i < journalEntries.Count; i++)
                        {
                            JournalEntry item = journalEntries[i];

                            // A stored row is reused when its ledger, payment mode and RefNo
                            // match. Failing that, a row with the merged line's entry id is
                            // reused. Otherwise a new row is created under this journal.
                            var inforeq = oldentries.Find(x => x.JournalId == journalid &&
                                                                x.LedgerId == item.LedgerId &&
                                                                x.PaymentModeId == item.PaymentModeId &&
                                                                x.RefNo == item.RefNo);


                            if (item.JournalEntryId != 0 && inforeq == null)
                                inforeq = oldentries.Find(x => x.__Id == item.JournalEntryId);

                            // if new journalentry
                            if (inforeq == null)
                            {
                                inforeq = new JournalEntryEntity()
                                {
                                    JournalId = journalid
                                };
                            }

                            decimal bal = 0;

                            // A line with both sides set is netted to one side. For example, debit
                            // 1000 and credit 100 become debit 900, debit 100 and credit 150
                            // become credit 50, and equal sides become zero on both.
                            if (item.Credit != 0 && item.Debit != 0)
                            {
                                bal = (item.Debit - item.Credit);
                                if (bal != 0 && bal < 0)
                                {
                                    item.Credit = ((-1) * bal);
                                    item.Debit = 0;
                                }
                                else
                                {
                                    item.Debit = bal;
                                    item.Credit = 0;
                                }
                            }
                            // Only a zero-ledger line that was netted to a non-zero balance is
                            // rejected. bal is set only when both sides were non-zero, so a
                            // zero-ledger line with one side alone is skipped without saving.
                            if (item.LedgerId == 0 && bal != 0)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 2792);
                                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Ledger cannot be empty. Ledger configuration error");
                            }
                            else if (item.LedgerId == 0)
                            {
                                // Do not Save
                            }
                            else
                            {
                                // EntryIndex counts only saved lines, so skipped zero-ledger lines
                                // leave no gaps in the order.
                                if (inforeq.__Id == 0)
                                {
                                    inforeq.__IsNewEntity = true;
                                }
                                inforeq.CanInclude = item.CanInclude;
                                inforeq.Credit = item.Credit;
                                inforeq.Debit = item.Debit;
                                inforeq.Description = item.Description;
                                inforeq.LedgerId = item.LedgerId;
                                inforeq.ContactId = item.ContactId;
                                inforeq.RefNo = item.RefNo;
                                inforeq.TaxGroupId = item.TaxGroupId;
                                inforeq.EntryIndex = index;
                                inforeq.PaymentModeId = item.PaymentModeId;
                                inforeq.EntryIndex = index;
                                inforeq.ChequeNo = item.ChequeNo;
                                inforeq.ChequeDate = item.ChequeDate;
                                inforeq.RefNo = item.RefNo;
                                inforeq.RefDate = item.RefDate;
                                inforeq.BankId = item.BankId;
                                inforeq.BankBranch = item.BankBranch;
                                var inforeqResult = await _repository.SaveAsync<JournalEntryEntity>(request, inforeq);
                                inforeq = inforeqResult.Result;

                                index++;
                                long journalEntryId = inforeq.__Id;
                                list.Add(inforeq);
                            }
                        }

                        // The journal total is recomputed from the saved non-party rows with the
                        // same sign rule as before. For example, a type 1 sale with sales credit
                        // 1000 and tax credit 180 gives 1180. totalAmount is overwritten too and
                        // becomes the party allocation amount.
                        if (obj.InvoiceTypeId == 1 || obj.InvoiceTypeId == 4 || obj.InvoiceTypeId == 6)
                        {
                            totolamount = Convert.ToDecimal(list.Where(x => x.ContactId == 0).Sum(l => l.Credit - l.Debit));
                            totalAmount = Convert.ToDecimal(list.Where(x => x.ContactId == 0).Sum(l => l.Credit - l.Debit));
                        }
                        else
                        {
                            totolamount = Convert.ToDecimal(list.Where(x => x.ContactId == 0).Sum(l => l.Debit - l.Credit));
                            totalAmount = Convert.ToDecimal(list.Where(x => x.ContactId == 0).Sum(l => l.Debit - l.Credit));
                        }
                        // Below Logic is added bcz totalAmount is adjustment amount. may not be total amount in edit.
                    }
                    // The stored journal row is reloaded and its total rewritten: from the saved
                    // entries, or from obj.TotalAmount for a calculated row.
                    if (!dictobj.ContainsKey("iscalculatedrow"))
                    {
                        var entity = await _repository.GetAsync<JournalEntity>(srequest, journalInfo.Result.JournalId);
                        entity.TotalAmount = totolamount;
                        entity.__IsNewEntity = false;
                        await _repository.SaveAsync<JournalEntity>(request, entity);
                    }
                    else
                    {
                        var entity = await _repository.GetAsync<JournalEntity>(srequest, journalInfo.Result.JournalId);
                        entity.TotalAmount = obj.TotalAmount;
                        entity.__IsNewEntity = false;
                        await _repository.SaveAsync<JournalEntity>(request, entity);
                    }
                }

                JournalAllocType allocType = JournalAllocType.Invoice;

                // Types 6 and 7 allocate as credit or debit notes; every other type allocates as
                // an invoice.
                if (obj.InvoiceTypeId == 6 || obj.InvoiceTypeId == 7)
                {
                    allocType = JournalAllocType.CreditDebitNote;
                }

                if (journalInfo.Result.JournalId != 0)
                {
                    List<JournalAllocEntity> oldjAllocEntries = null;
                    // On an edit, the journal's stored allocations other than type 2 are loaded;
                    // type 2 allocations are handled with the wallet list further down.
                    if (!isNew)
                    {
                        Exp ex = Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), journalInfo.Result.JournalId);
                        ex &= !Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 2);
                        srequest.Filter(ex);
                        oldjAllocEntries = await _repository.GetListAsync<JournalAllocEntity>(srequest);
                    }
                    List<Accounting.Infos.JournalAlloc> allocList = new List<Accounting.Infos.JournalAlloc>();
                    // Only on-account invoices get a party allocation; cash and card invoices get
                    // none, so any old non-type-2 allocations they had are deleted below.
                    if (obj.PaymentMethodId != 4 && obj.PaymentMethodId != 1)
                    {
                        var jEntries = await jManager.GetJournalEntriesAsync(srequest, journalInfo.Result.JournalId);

                        Accounting.Requests.JournalAlloc jAllocReq = new Accounting.Requests.JournalAlloc();

                        if (oldjAllocEntries != null)
                        {
                            // The allocation row already on the party ledger keeps its id, so the
                            // same row is updated instead of a second one being added.
                            JournalAllocEntity oldAllocEntry = oldjAllocEntries.Find(x => x.JournalId == journalInfo.Result.JournalId && x.LedgerId == partyAccount);
                            if (oldAllocEntry != null)
                            {
                                jAllocReq.JournalAllocId = oldAllocEntry.__Id;
                            }

                        }
                        else
                        {
                            jAllocReq.JournalAllocId = 0;
                        }



                        decimal ScrapDisc = 0;

                        if (chargesReq != null)
                        {
                            if (chargesReq.Count > 0)
                            {
                                // Charges applied to the whole invoice add their fixed amounts.
                                // Any such amount makes the allocation use obj.TotalAmount plus
                                // both adjustment totals instead of the entry-based total.
                                foreach (var item in chargesReq)
                                    if (item.ApplyWhole)
                                    {
                                        ScrapDisc += item.FixedAmount;
                                    }

                            }
                        }


                        // For example, an entry total of 1180 with a tax adjustment of 2 and an
                        // assessable adjustment of -1 gives 1181 to allocate.
                        if (obj.TotalTaxAdjustment != 0)
                        {
                            totalAmount += obj.TotalTaxAdjustment;
                        }

                        if (obj.TotalAssesableAdjustment != 0)
                        {
                            totalAmount += obj.TotalAssesableAdjustment;
                        }

                        if (ScrapDisc > 0)
                        {
                            totalAmount = obj.TotalAmount + obj.TotalTaxAdjustment + obj.TotalAssesableAdjustment;
                        }

                        if (dictobj.ContainsKey("iscalculatedrow"))
                        {
                            totalAmount = obj.TotalAmount;
                        }

                        jAllocReq.JournalId = journalInfo.Result.JournalId;
                        jAllocReq.LedgerId = partyAccount;
                        jAllocReq.RefAllocId = 0;

                        jAllocReq.AllocType = allocType;

                        jAllocReq.Notes = "";
                        // The allocation takes the party's usual side, so a type 1 invoice of 1181
                        // records a debit of 1181 on the party ledger.
                        jAllocReq.Credit = isPartyDebit ? 0.0M : totalAmount;
                        jAllocReq.Debit = isPartyDebit ? totalAmount : 0.0M;
                        // The allocation is linked to this journal's entry row for the contact
                        // when one is found.
                        var jrentry = await jManager.GetJournalEntryAsync(srequest, journalInfo.Result.JournalId, 0, contactId);
                        if (jrentry.Result != null)
                        {
                            jAllocReq.JournalEntryId = jrentry.Result.JournalEntryId;
                        }
                        var jAllocResult = await jManager.SaveJournalAllocAsync(request, jAllocReq);
                        if (jAllocResult.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 2956);
                            return new ActionResponse<Accounting.Infos.Journal>
                            {
                                Status = jAllocResult.Status,
                                Message = jAllocResult.Message
                            };
                        }

                        Accounting.Infos.JournalAlloc allocInfo = jAllocResult.Result;

                        if (obj.PaymentMethodId != 0)
                        {
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            dict.Add("AdjustedAmount", obj.TotalAmount);
                            dict.Add("ClearanceAmount", 0);

                            Exp e = Exp.Eq(Accounting.Infos.JournalAlloc.Property.RefAllocId.ToString(), allocInfo.JournalAllocId);
                            e &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 1);

                            Update p = new Update("Galmeliotransact_journal").Values(dict).Where(e);
                        }
                        allocList.Add(allocInfo);
                    }
                    if (oldjAllocEntries != null)
                    {
                        // Any old non-wallet allocation not saved in this call is deleted.
                        var AllocDeleteList = oldjAllocEntries.Where(old => !allocList.Any(added => added.JournalAllocId == old.__Id));
                        if (AllocDeleteList.Count() > 0)
                        {
                            foreach (JournalAllocEntity item in AllocDeleteList)
                            {
                                await _repository.DeleteAsync<JournalAllocEntity>(request, item.__Id);
                            }
                        }
                    }
                }

                // Journal Entries cleanup

                if (oldentries != null && list != null)
                {
                    // Stored entry rows that were not saved in this call, because their ledger or
                    // RefNo no longer appears, are deleted. For a new journal the stored list is
                    // empty, so nothing is removed.
                    var deleteList = oldentries.Where(old => !list.Any(added => added.__Id == old.__Id)).ToList();
                    foreach (JournalEntryEntity item in deleteList)
                    {
                        long jentryid = item.__Id;
                        await _repository.DeleteAsync<JournalEntryEntity>(request, item.__Id);
                    }
                }

                // The journal is read back after all writes so the response reflects the saved
                // header.
                SelectResponse<Accounting.Infos.Journal> JrInfo = await jManager.GetJournalAsync(srequest, result.Result.JournalId);

                if (WalletList != null && WalletList != null && WalletList.Count > 0)
                {
                    SelectResponse<List<Accounting.Infos.JournalAlloc>> CurrentAllocEntries = new SelectResponse<List<Accounting.Infos.JournalAlloc>>();

                    /* ========================= Allocation Codes ===============*/
                    List<Accounting.Infos.JournalAlloc> models = new List<Accounting.Infos.JournalAlloc>();
                    IPaymentManager pmanger = DependencyConfig.Resolve<IPaymentManager>();

                    // Previous wallet allocations of this journal are those with allocation type
                    // 2.
                    List<JournalAllocEntity> oldjAllocEntries = null;
                    if (journalInfo.Result.JournalId != 0)
                    {
                        Exp e = Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), journalInfo.Result.JournalId);
                        e &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 2);
                        srequest.Filter(e);
                        oldjAllocEntries = await _repository.GetListAsync<JournalAllocEntity>(srequest);
                    }
                    // Adjustment
                    decimal currentpaidamount = WalletList.Sum(p => p.Credit + p.Debit);

                    Exp ex = Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), journalInfo.Result.JournalId);
                    if (obj.InvoiceTypeId == 7 || obj.InvoiceTypeId == 6)
                        ex &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), (int)JournalAllocType.CreditDebitNote);
                    else
                        ex &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 1);

                    // Amounts already settled by other allocations are those whose RefAllocId
                    // points at this journal's main allocation: type 1, or the credit or debit
                    // note type for types 6 and 7. Their debit, credit, discount and TDS are added
                    // to the amount being settled.
                    Select e1 = new Select("GalmelioTransact_JournalAllocs").Columns("JournalAllocId").Where(ex);
                    Exp exp = Exp.InQuery(Accounting.Infos.JournalAlloc.Property.RefAllocId.ToString(), e1);
                    srequest.Filter(exp);
                    var jrallocinfo = await jManager.GetJournalAllocsByRefAsync(srequest, 0);

                    if (jrallocinfo.Result.Count > 0)
                    {
                        decimal adjAmt1 = jrallocinfo.Result.Sum(m => m.Debit) + jrallocinfo.Result.Sum(m => m.Credit) + jrallocinfo.Result.Sum(m => m.DiscountAmount) + jrallocinfo.Result.Sum(m => m.TDSAmount); ;

                        currentpaidamount = adjAmt1 + currentpaidamount;
                    }

                    // The settled total may not exceed the invoice total. For example, a total of
                    // 1000 with 300 from the wallet and 800 settled elsewhere gives 1100, so the
                    // save is rolled back.
                    if (obj.TotalAmount < currentpaidamount)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 3054);
                        return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", "Invalid Adjustment. Adjustement Amt. can't be greater than Due Amt.");
                    }

                    // Each wallet item is bound to the party ledger and this journal; items with
                    // both sides zero are skipped.
                    for (int i = 0; i < WalletList.Count; i++)
                    {
                        Accounting.Requests.JournalAlloc item = WalletList[i];

                        item.LedgerId = partyAccount;
                        item.JournalId = journalInfo.Result.JournalId;
                        if (item.Credit != 0 || item.Debit != 0)
                        {
                            var jourentry = await jManager.GetJournalEntryAsync(srequest, item.JournalId, 0, contactId);
                            if (jourentry.Result != null)
                            {
                                item.JournalEntryId = jourentry.Result.JournalEntryId;
                            }
                            var Result = await jManager.SaveJournalAllocAsync(request, item);
                            var Info = Result.Result;
                            if (Info != null)
                            {
                                models.Add(Info);
                                // When a saved allocation references another one, the paid amount
                                // of the referenced record is recalculated so its balance stays in
                                // step.
                                if (Info.RefAllocId != 0)
                                {
                                    var Refreshresult = await pmanger._RefreshPaidAmountAsync(request, Info.RefAllocId, journalInfo.Result.JournalId);
                                    if (Refreshresult.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", Refreshresult.Message);
                                    }
                                }
                            }
                        }
                    }
                    /* Delete JrallocEntries if exists */

                    CurrentAllocEntries = new SelectResponse<List<Accounting.Infos.JournalAlloc>>() { Result = models };
                    // Wallet allocations saved before but not in this call are deleted, and the
                    // records they referenced have their paid amounts recalculated.
                    var AllocDeleteList = oldjAllocEntries.Where(old => !CurrentAllocEntries.Result.Any(added => added.JournalAllocId == old.__Id));
                    if (AllocDeleteList.Count() > 0)
                    {
                        foreach (JournalAllocEntity item in AllocDeleteList)
                        {
                            await _repository.DeleteAsync<JournalAllocEntity>(request, item.__Id);
                            if (item.RefAllocId != 0)
                            {
                                var Refreshresult = await pmanger._RefreshPaidAmountAsync(request, item.RefAllocId, journalInfo.Result.JournalId);
                                if (Refreshresult.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", Refreshresult.Message);
                                }
                            }
                        }
                    }
                    /* Update the PaidAmount Row */
                    SelectResponse<Invoices.Infos.Invoice> inv = await GetInvoiceAsync(srequest, journalInfo.Result.JournalId);
                    if (journalInfo.Result.JournalId != 0)
                    {
                        Exp ex1 = Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), journalInfo.Result.JournalId);
                        var allocInfo = await jManager.GetJournalAllocsAsync(srequest, ex1);
                        CurrentAllocEntries = allocInfo;
                    }
                    // The main type 1 allocation records the total of all type 2 allocations as
                    // its adjusted amount. For example, wallet allocations of 200 and 100 give
                    // 300.
                    if (CurrentAllocEntries.Result.Count != 0)
                    {
                        Accounting.Infos.JournalAlloc alloc = CurrentAllocEntries.Result.Find(m => m.AllocTypeId == 1);
                        if (alloc != null)
                        {
                            var jounralalloc = await _repository.GetAsync<JournalAllocEntity>(srequest, alloc.JournalAllocId);
                            decimal AdjustedAmount = CurrentAllocEntries.Result.Where(m => m.AllocTypeId == 2).Sum(m => m.TotalAmount);
                            jounralalloc.AdjustedAmount = AdjustedAmount;
                            jounralalloc = (await _repository.SaveAsync<JournalAllocEntity>(request, jounralalloc)).Result;
                            jounralalloc = await _repository.GetAsync<JournalAllocEntity>(srequest, alloc.JournalAllocId);
                        }
                    }
                }
                else // Unlink if WalletList is empty
                {
                    List<JournalAllocEntity> oldjAllocs = null;
                    // With no wallet items, every type 2 allocation of the journal is deleted and
                    // the paid amounts of the records they referenced are recalculated.
                    if (journalInfo.Result.JournalId != 0)
                    {
                        Exp e = Exp.Eq(Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), journalInfo.Result.JournalId);
                        e &= Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 2);
                        srequest.Filter(e);
                        oldjAllocs = await _repository.GetListAsync<JournalAllocEntity>(srequest);

                        IPaymentManager paymentmanger = DependencyConfig.Resolve<IPaymentManager>();

                        if (oldjAllocs.Count > 0)
                        {
                            foreach (JournalAllocEntity item in oldjAllocs)
                            {
                                await _repository.DeleteAsync<JournalAllocEntity>(request, item.__Id);
                                if (item.RefAllocId != 0)
                                {
                                    var Refreshresult = await paymentmanger._RefreshPaidAmountAsync(request, item.RefAllocId, journalInfo.Result.JournalId);
                                    if (Refreshresult.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", Refreshresult.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                // The commit runs only after the header, entries, allocations and deletions have
                // all been written.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 3174);
                return new ActionResponse<Accounting.Infos.Journal>
                {
                    Result = JrInfo.Result
                };
            }
            catch (Exception ex)
            {
                // Any exception rolls back a transaction opened here and is returned as an error
                // response carrying the exception message.
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync("SaveInvoiceJournalAsync", "/opt/galmelio/galmelio/transact.invoices/Transact.Invoices/Managers/InvoiceManager.Async.cs", 3182);
                return ActionResponse<Accounting.Infos.Journal>.CreateErrorResponse("1", ex.Message);
            }
        }


    }
    #endregion
}
