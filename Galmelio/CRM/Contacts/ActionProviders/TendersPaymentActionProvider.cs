/*
 * Posts an accounting journal for a tender EMD payment and returns the tender payment id as the
 * form's key. ExecuteAsync reads the payment from the request's doc parameters and resolves two
 * ledgers: the organization's contact ledger and the "Refundable" ledger. It then builds a
 * balanced two-line journal, gets a journal number from the vouchers app's series when needed, and
 * saves the journal through the voucher manager. After the save it re-reads the journal by its
 * reference id, re-saves the journal and voucher entities to set the number and first stage, and
 * stamps the first active voucher template onto the voucher row. Any missing ledger, series error,
 * save error or template gap ends the run early with an error response.
 */
using Galmelio.Transact.Accounting.Infos;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using Unibase.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using System.Web;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Data;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.CRM.Contacts.Managers;
using Journal = Galmelio.Transact.Accounting.Infos.Journal;
using Ledger = Galmelio.Transact.Accounting.Infos.Ledger;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Form action registered under the TenderPayments action key, which is also the only entry in
    /// AppliedApps; it reports ActionType 2.
    /// </summary>
    public class TendersPaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.TendersPaymentActionProvider"; }
        }

        public string FormActionName
        {
            get { return "EMD Tender Payments"; }
        }

        public string Description
        {
            get { return "EMD Tender Payments ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Galmelio.Transact.Actions.TenderPayments; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        /// <summary>
        /// The steps run in a fixed order because each uses ids from earlier ones: ledgers, then
        /// the existing journal, series, journal type, save, post-save fixes, and template. A
        /// lookup that finds nothing either falls back to 0 or returns an error with codes such as
        /// "404", "error" or "1".
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;



            // Reads use a request built on the caller's transaction and identity. Saves and the
            // series call take the original ActionRequest.
            SelectRequest srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IDictionary<string, dynamic> dictObj = obj;
            // RequestObject must hold both "DocParameters" and "RequestObj". Indexing an
            // ExpandoObject through IDictionary throws KeyNotFoundException for a missing key, and
            // the "as" cast leaves requestObj null if the value is not a dictionary.
            List<DocParameter> docParameters = dictObj["DocParameters"];
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var jmanager = DependencyConfig.Resolve<IVoucherManager>();
            var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();

            FormActionResponse returnresponse = new FormActionResponse();
            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            long FirstLedgerId = 0;
            long SecondLedgerId = 0;
            long JournalId = 0;
            long OrganizationId = 0;
            long TenderPaymentId = 0;
            long TenderID = 0;
            long BranchId = 0;
            DateTime PaymentDate = DateTime.Now;
            // A galmeliotransact_tenderpayments entry is required. The casts below are unboxing
            // casts, so emdpaidamount, tenderpaymentid, organizationid and paymentdate must be
            // stored exactly as decimal, long, long and DateTime, or an InvalidCastException is
            // thrown.
            var TenderPaymentinfo = docParameters.Find(x => x.DocType == "galmeliotransact_tenderpayments");
            var TdictObj = TenderPaymentinfo.Parameters;
            var amount = (decimal)TdictObj["emdpaidamount"];
            TenderPaymentId = (long)TdictObj["tenderpaymentid"];
            OrganizationId = (long)TdictObj["organizationid"];
            PaymentDate = (DateTime)TdictObj["paymentdate"];
           

            // BranchId is still 0 here, so the branch comes from the identity's "branchid"
            // setting, or stays 0 when the identity has no settings.
            if (BranchId == 0)
                BranchId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);

            // With no organization, FirstLedgerId stays 0 and the debit line is posted against
            // ledger id 0.
            if (OrganizationId != 0)
            {
                SelectResponse<Ledger> ledgerCInfo = await ledgerManager.GetLedgerByContactIdAsync(srequest, OrganizationId);
                if (ledgerCInfo.Result != null)
                {
                    FirstLedgerId = ledgerCInfo.Result.LedgerId;
                }
                else
                {
                    // If the contact is not found, the ledger request goes out with an empty
                    // contact name.
                    string contactName = string.Empty;
                    SelectResponse<Contact> contactNameInfo = await contactManager.GetContactAsync(srequest, OrganizationId);
                    if (contactNameInfo.Result != null)
                    {
                        contactName = Convert.ToString(contactNameInfo.Result.ContactName);
                    }

                    var groupName = "Sundry Creditors";
                    // The group "Sundry Creditors" and the code "RCR" are passed as they stand. A
                    // null result stops the action before anything is saved.
                    SelectResponse<Ledger> ledgerinfo = await ledgerManager.GetorCreateLedgerAsync(srequest, contactName, groupName, "RCR", OrganizationId);
                    if (ledgerinfo.Result != null)
                    {
                        FirstLedgerId = ledgerinfo.Result.LedgerId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Ledger Account not created");
                    }
                }
            }


            // The credit side needs a ledger named "Refundable", looked up by name. Without it the
            // action stops with a "404" error.
            var ledgerInfo = await ledgerManager.GetLedgerAsync(srequest, "Refundable");
            if (ledgerInfo.Result != null)
            {
                SecondLedgerId = ledgerInfo.Result.LedgerId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Please Create Refundable  Account in ledgers");
            }

            // Journals are tied to a tender payment by RefId, which is the payment id as a string.
            // This lookup decides whether the save updates an existing journal.
            SelectResponse<Journal> journalinfo = await voucherManager.GetJournalByRefIdAsync(srequest, TenderPaymentId.ToString());
            if (journalinfo.Result != null)
            {
                // An existing journal is reused only when the form's own tenderpaymentid is
                // present and non-zero. For example, RefId match plus tenderpaymentid "0" gives
                // JournalId 0, so isnewentry stays true and a new journal is saved. A missing key
                // also leaves JournalId at 0.
                if (requestObj.ContainsKey("tenderpaymentid"))
                {
                    var Oldtenderpaymentid = Convert.ToInt64(requestObj["tenderpaymentid"].ToString());
                    if (Oldtenderpaymentid == 0)
                        JournalId = 0;
                    else
                        JournalId = journalinfo.Result.JournalId;
                }
            }

            long InstalledAppId = 0;
            long JournalSeriesId = 0;
            // The vouchers app supplies both InstalledAppId and the series, found by the app's
            // InstalledAppId and AppKeyId. If the app is absent, both stay 0 and no journal number
            // is generated.
            SelectResponse<InstalledApp> appInfo = await appManager.GetInstalledAppAsync(srequest, ("Galmelio_Extension_Transact_Vouchers_App_Vouchers"));
            if (appInfo.Result != null)
            {

                SelectResponse<Unibase.Platform.Series.Infos.Series> JournalseriesInfo = await seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(srequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);
                InstalledAppId = appInfo.Result.InstalledAppId;
                if (JournalseriesInfo.Result != null)
                {
                    JournalSeriesId = JournalseriesInfo.Result.SeriesId;
                }
            }

            var isnewentry = true;

            if (JournalId != 0)
            {
                isnewentry = false;
            }

            

            // Only the magnitude is posted: an amount of -500 becomes 500, and the debit/credit
            // sides below carry the direction.
            if (amount < 0)
            {
                amount = -1 * amount;
            }

            Galmelio.Transact.Accounting.Requests.Journal journalObj = new Galmelio.Transact.Accounting.Requests.Journal() { JournalId = JournalId, JournalNo = String.Empty, JournalDate = PaymentDate, Notes = TdictObj["description"].ToString(), isNew = isnewentry, InstalledAppId = InstalledAppId, RefNo = TdictObj["refno"].ToString(), RefId = TenderPaymentId.ToString() };

            var jornalEntries = new List<JournalEntry>();
            // The credit goes to the Refundable ledger and carries the organization as contact.
            // The debit goes to the organization's ledger with contact 0. For 500, both sums below
            // are 500, so the entries balance.
            jornalEntries.Add(new JournalEntry() { CanInclude = true, ContactId = OrganizationId, JournalId = Convert.ToInt64(JournalId), Credit = amount, Debit = 0, JournalEntryId = 0, LedgerId = SecondLedgerId });
            jornalEntries.Add(new JournalEntry() { CanInclude = true, ContactId = 0, JournalId = Convert.ToInt64(JournalId), Credit = 0, Debit = amount, JournalEntryId = 0, LedgerId = FirstLedgerId});

            decimal Debit = Convert.ToDecimal(Convert.ToDecimal(jornalEntries.Sum(l => l.Debit)));
            decimal Credit = Convert.ToDecimal(Convert.ToDecimal(jornalEntries.Sum(l => l.Credit)));



            // The journal type row is found by the name of the JournalTypes.Journals value. The
            // table must return at least one row, since Rows[0] is read unconditionally.
            string systemname = Convert.ToString(Galmelio.Transact.JournalTypes.Journals);
            Select select = new Select().AllColumns().From("GalmelioTransact_JournalTypes").Where("systemname", systemname);
            List<Parameter> parameters = new List<Parameter>() { new Parameter("@systemname", systemname) };
            DataTable dt = await GetDataTableAsync(srequest, select, parameters);
            int journaltypeid = Convert.ToInt32(dt.Rows[0]["journaltypeid"].ToString());

            var journalReq = new Galmelio.Transact.Accounting.Requests.Journal();

            string JournalNo = JournalId != 0 ? journalinfo.Result.JournalNo : string.Empty;
            var seriesid = JournalSeriesId;
            // JournalNo holds the existing voucher's number when one is being updated, so a new
            // code is generated only for vouchers without a number when a series was found.
            if (seriesid != 0 && string.IsNullOrEmpty(JournalNo))
            {
                // The series is generated against the journalno column of
                // galmeliotransact_journals, dated with the current UTC time rather than the
                // payment date.
                GenerateSeries generateSeries = new GenerateSeries() { SeriesId = seriesid, SeriesColumnName = "journalno", TableName = "galmeliotransact_journals", TransactionDate = DateTime.UtcNow };
                // A series error is returned with its own message. JournalSeriesId takes the
                // returned id, while the request below sends seriesid, the id found for the app.
                ActionResponse<GeneratedSeries> seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                if (seriesInfo.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                }
                JournalNo = seriesInfo.Result.SeriesCode;

                JournalSeriesId = seriesInfo.Result.SeriesId;
            }

            if (amount < 0)
            {
                amount = -1 * amount;
            }

            // The header repeats both ledger ids and the total alongside the entries. It dates
            // both JournalDate and RefDate from the payment date, and sends status 2, conversion
            // rate 1 and zero bank, contact, currency and payment mode.
            journalReq = new Galmelio.Transact.Accounting.Requests.Journal() {
                JournalId = JournalId,
                JournalDate = Convert.ToDateTime(PaymentDate),
                Notes = TdictObj["description"].ToString(),
                isNew = isnewentry,
                InstalledAppId = InstalledAppId,
                RefNo = TdictObj["refno"].ToString(),
                RefId = TenderPaymentId.ToString(),
                JournalStatusId = 2,
                FirstLedgerId = FirstLedgerId,
                SecondLedgerId = SecondLedgerId,
                TotalAmount = amount,
                ContactId = 0,
                JournalNo = JournalNo,
                ReconcileDate = DateTime.MinValue,
                BankId = 0,
                BankRefDate = DateTime.MinValue,
                IsSystemGenerated = false,
                PaymentModeId = 0,
                DecimalPoints = 0,
                JournalTypeId = journaltypeid,
                RefDate = Convert.ToDateTime(PaymentDate),
                SeriesId = seriesid,
                CurrencyId = 0,
                ConversionRate = 1,
                BranchId=BranchId
            };

            // The entries list and the flag true go to the voucher manager together with the
            // header. Any error status ends the action with "Save Faild".
            ActionResponse<Journal> voucharinfo = await voucherManager.SaveJournalAsync(request, journalReq, jornalEntries, true);

            if (voucharinfo.Status == ResponseStatus.Error)
            {

                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Save Faild");

            }

            // For a new journal JournalId is still 0, so the saved journal's id is recovered by
            // looking it up again through the tender payment reference.
            SelectResponse<Journal> vinfo = await voucherManager.GetJournalByRefIdAsync(srequest, TenderPaymentId.ToString());
            if (vinfo.Result != null)
            {
                JournalId = vinfo.Result.JournalId;
            }

            // The journal and voucher entities share the same key: both are loaded with the
            // journal id. The final update also matches voucherid to JournalId.
            if (Convert.ToInt64(JournalId) != 0)
            {

                SelectResponse<Journal> objJournal_date = await jmanager.GetJournalAsync(srequest, Convert.ToInt64(JournalId));
                var objJournal = objJournal_date.Result;
                string tempJournalNo = objJournal.JournalNo;
                var entity = new JournalEntity();
                // The entity is marked as not new so SaveAsync writes back to the existing row,
                // with JournalNo copied from the journal just read.
                entity = await BaseManager._repository.GetAsync<JournalEntity>(srequest, objJournal.JournalId);
                entity.__IsNewEntity = false;

                entity.JournalNo = objJournal.JournalNo;

                var data = await BaseManager._repository.SaveAsync<JournalEntity>(request, entity);
                entity = data.Result;

                long installedAppId = entity.InstalledAppId;

                // The first stage is looked up for InstalledAppId, the vouchers app found earlier,
                // with 2 passed as given. Without a stage, StageId is set to 0.
                SelectResponse<Stage> stageinfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, 2);

                var VoucherEntity = new VoucherEntity();
                VoucherEntity = await BaseManager._repository.GetAsync<VoucherEntity>(srequest, objJournal.JournalId);
                VoucherEntity.__IsNewEntity = false;
                VoucherEntity.StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;
                var Voucherdata = await BaseManager._repository.SaveAsync<VoucherEntity>(request, VoucherEntity);
                VoucherEntity = Voucherdata.Result;

                SelectResponse<Journal> journalInfo_new = await jmanager.GetJournalAsync(srequest, entity.__Id);

            }

            long templateid = 0;

            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();


            // Templates come from the vouchers template provider and are filtered to StatusId 1.
            // The first remaining one in list order is used: for statuses 2, 1, 1, the second
            // template is chosen. A null, empty or fully filtered list returns "Please configure
            // Template.".
            SelectResponse<List<Template>> templateInfo = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");

            if (templateInfo.Result != null && templateInfo.Result.Count > 0)
            {
                templateInfo.Result = templateInfo.Result.Where(item => item.StatusId == 1).ToList();
                if (templateInfo.Result.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
                }

                templateid = templateInfo.Result[0].TemplateId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
            }

            // The voucher row gets the chosen template and issystemlock false. The update runs
            // only when a journal id was resolved, and its response is not checked before success
            // is returned.
            Update chargeupdate = new Update("galmeliotransact_vouchers");
            dynamic chargeparameters = new Dictionary<string, object>();

            if (JournalId != 0)
            {
                string pkColumn = "voucherid";


                chargeparameters.Add("templateid", templateid);
                chargeparameters.Add("issystemlock", false);


                chargeupdate.Values(chargeparameters).Where(Exp.Eq(pkColumn, JournalId));

                ActionResponse response = await BaseManager._repository.ExecuteAsync(request, chargeupdate);
            }
            // The form receives the tender payment id as its key, not the journal id, and no
            // object.
            returnresponse.Obj = null;
            returnresponse.PkValue = TenderPaymentId;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }

        /// <summary>
        /// Each call builds a new list holding only the TenderPayments key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() {
                    Galmelio.Transact.Actions.TenderPayments
                };
            }
        }
    }
}
