/*
 * Records an EMD receivable tender payment as a balanced two-line accounting journal when a form
 * action runs. ExecuteAsync reads the payment fields from the "galmeliotransact_tenderpayments"
 * doc parameter and resolves two ledgers: the customer's ledger by contact and the ledger named
 * "Refundable". It then decides whether to update the journal already linked to the payment or
 * create a new one, and numbers new journals from the vouchers app's series. After saving through
 * the voucher manager, it reloads the journal to write back its number, set the voucher's first
 * stage and attach the first active voucher template. The properties identify the action and its
 * app to the form framework.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Action provider that posts EMD receivable payments as journals.
    /// </summary>
    public class TendersReceivablePaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// ControllerClass that has to be invoked.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.TendersReceivablePaymentActionProvider";
            }
        }
        /// <summary>
        /// Name of the Action.
        /// </summary>
        public string FormActionName
        {
            get
            {
                return "EMD Receivable Payments";
            }
        }

        /// <summary>
        /// Description about the Action.
        /// </summary>
        public string Description
        {
            get
            {
                return "EMD Receivable Payments ActionProvider";
            }
        }

        /// <summary>
        /// Unique Id of the Action.
        /// </summary>
        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                return Galmelio.Transact.Actions.TenderReceivablePayments;
            }
        }

        /// <summary>
        /// ActionType of the Action.
        /// </summary>
        public int ActionType
        {
            get
            {
                return 2;
            }
        }


        /// <summary>
        /// Action that gets executed for this provider.
        /// </summary>
        /// <param name="request">ActionRequest</param>
        /// <param name="providerObject">Provider Object</param>
        /// <returns>Success or Failure response to client.</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // Built from the caller's transaction and identity, so every lookup and direct read in
            // this method runs inside the same transaction as the saves made with request.
            var srequest = new Unibase.Platform.Data.SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };

            // The cast throws if RequestObject is not a string-keyed dictionary. "DocParameters"
            // must hold a List<DocParameter>, and "as" turns a non-dictionary "RequestObj" into
            // null.
            var dictObj = (IDictionary<string, dynamic>)obj;
            List<DocParameter> docParameters = dictObj["DocParameters"];//DocParameters from UI
            var requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;

            // jmanager and voucherManager below both resolve IVoucherManager. One does the reads
            // and saves by reference id, and the other loads journals by id after the save.
            IVoucherManager jmanager = DependencyConfig.Resolve<IVoucherManager>();
            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
            FormActionResponse returnresponse = new FormActionResponse();

            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            // Zero means "none" for every id here. A JournalId of 0 marks a new journal, and a
            // zero ledger id means no ledger was resolved.
            long FirstLedgerId = 0, SecondLedgerId = 0, JournalId = 0, OrganizationId = 0, TenderPaymentId = 0, TenderID = 0, BranchId = 0;
            DateTime PaymentDate = DateTime.Now;

            // Expects a DocParameter of type "galmeliotransact_tenderpayments". Its Parameters
            // supply the amount, ids, date, description and refno used for the whole journal.
            var TenderPaymentinfo = docParameters.Find(x => x.DocType == "galmeliotransact_tenderpayments");
            // Find returns null when no doc parameter has this DocType, so reading Parameters then
            // throws instead of returning an error response.
            var TdictObj = TenderPaymentinfo.Parameters;
            decimal amount = Convert.ToDecimal(TdictObj["emdpaidamount"]);
            TenderPaymentId = Convert.ToInt64(TdictObj["tenderpaymentid"]);
            OrganizationId = Convert.ToInt64(TdictObj["organizationid"]);
            PaymentDate = Convert.ToDateTime(TdictObj["paymentdate"]);
            // The branch comes from the identity's "branchid" setting. It falls back to 0 only
            // when the identity has no Settings at all.
            if (BranchId == 0) BranchId = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);


            // With OrganizationId 0 the customer lookup is skipped and FirstLedgerId stays 0. A
            // nonzero organization without a ledger ends the action with an error.
            if (OrganizationId != 0)
            {
                var ledgerCInfo = await ledgerManager.GetLedgerByContactIdAsync(srequest, OrganizationId).ConfigureAwait(false);
                if (ledgerCInfo.Result != null)
                {
                    FirstLedgerId = ledgerCInfo.Result.LedgerId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Please assign Customer in Ledger Account");
                }
            }

            // The "Refundable" ledger is required in every case, because it receives the debit
            // line.
            var ledgerInfo = await ledgerManager.GetLedgerAsync(srequest, "Refundable").ConfigureAwait(false);
            if (ledgerInfo.Result != null)
            {
                SecondLedgerId = ledgerInfo.Result.LedgerId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Please Create Refundable  Account in ledgers");
            }
            // An existing journal is found by RefId, which is the payment id as a string. It is
            // reused only when RequestObj carries a nonzero "tenderpaymentid". A "0" value, or a
            // missing key, keeps JournalId at 0, so a new journal is created even if one with that
            // RefId exists.
            var journalinfo = await voucherManager.GetJournalByRefIdAsync(srequest, Convert.ToString(TenderPaymentId)).ConfigureAwait(false);
            if (journalinfo.Result != null)
            {
                if (requestObj.ContainsKey("tenderpaymentid"))
                {
                    long Oldtenderpaymentid = Convert.ToInt64(requestObj["tenderpaymentid"].ToString());
                    if (Oldtenderpaymentid == 0)
                    {
                        JournalId = 0;
                    }
                    else
                    {
                        JournalId = journalinfo.Result.JournalId;
                    }
                }
            }

            long InstalledAppId = 0, JournalSeriesId = 0;
            // If the vouchers app is not installed, InstalledAppId and JournalSeriesId stay 0. No
            // journal number is then generated, and the first-stage lookup later uses app id 0.
            var appInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_Vouchers_App_Vouchers");
            if (appInfo.Result != null)
            {
                var JournalseriesInfo = await seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(srequest, appInfo.Result.InstalledAppId, appInfo.Result.AppKeyId);

                InstalledAppId = appInfo.Result.InstalledAppId;
                if (JournalseriesInfo.Result != null)
                {
                    JournalSeriesId = JournalseriesInfo.Result.SeriesId;
                }
            }
            // isNew follows JournalId: true for a new journal, false when updating the journal
            // found above.
            bool isnewentry = true;
            if (JournalId != 0)
            {
                isnewentry = false;
            }

            // The amount is made non-negative so both entries carry positive values. For example,
            // an emdpaidamount of -500 becomes 500.
            if (amount < 0)
            {
                amount = -1 * amount;
            }
            Journal v = new Journal
            {
                JournalId = JournalId,
                JournalNo = string.Empty,
                JournalDate = PaymentDate,
                Notes = TdictObj["description"].ToString(),
                isNew = isnewentry,
                InstalledAppId = InstalledAppId,
                RefNo = TdictObj["refno"].ToString(),
                RefId = Convert.ToString(TenderPaymentId)
            };
            Journal journalObj = v;

            var jornalEntries = new List<JournalEntry>();
            // This debit line goes to the Refundable ledger and carries the organization as its
            // contact. Entry ids are 0, so the entries are passed as new rows for the journal.
            jornalEntries.Add(
                new JournalEntry
                {
                    CanInclude = true,
                    ContactId = OrganizationId,
                    JournalId = Convert.ToInt64(JournalId),
                    Credit = 0,
                    Debit = amount,
                    JournalEntryId = 0,
                    LedgerId = SecondLedgerId
                });
           

            // The matching credit goes to the customer ledger with no contact. Both lines use the
            // same amount, so 500 gives a debit of 500 and a credit of 500, and the journal
            // balances.
            jornalEntries.Add(
                new JournalEntry
                {
                    CanInclude = true,
                    ContactId = 0,
                    JournalId = Convert.ToInt64(JournalId),
                    Credit = amount,
                    Debit = 0,
                    JournalEntryId = 0,
                    LedgerId = FirstLedgerId
                });

            decimal Debit = Convert.ToDecimal(jornalEntries.Sum(l => l.Debit));
            decimal Credit = Convert.ToDecimal(jornalEntries.Sum(l => l.Credit));

            string systemname = Galmelio.Transact.JournalTypes.Journals.ToString();
            // The journal type id is looked up by the Journals system name. If the table has no
            // matching row, Rows[0] throws.
            var select = new Select().AllColumns().From("GalmelioTransact_JournalTypes").Where("systemname", systemname);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@systemname", systemname));
            var dt = await base.GetDataTableAsync(srequest, select, parameters).ConfigureAwait(false);
            int journaltypeid = Convert.ToInt32(dt.Rows[0]["journaltypeid"].ToString());
            Journal journalReq = new Journal();
            // An updated journal keeps its stored number, which prevents the series block below
            // from issuing a new one.
            string JournalNo = JournalId != 0 ? journalinfo.Result.JournalNo : string.Empty;

            long seriesid = JournalSeriesId;

            // JournalNo holds the existing voucher's number when one is being updated, so a number
            // is generated only for a voucher without one, when a series was found. The series may
            // return a different SeriesId, which is kept in JournalSeriesId. The journal itself is
            // saved with the original seriesid.
            if (seriesid != 0 && string.IsNullOrEmpty(JournalNo))
            {
                // The code is generated for the current UTC time rather than PaymentDate. If
                // generation fails, the series manager's message is returned as the error.
                GenerateSeries generateSeries = new GenerateSeries
                {
                    SeriesId = seriesid,
                    SeriesColumnName = "journalno",
                    TableName = "galmeliotransact_journals",
                    TransactionDate = DateTime.UtcNow
                };
                ActionResponse<Unibase.Platform.Series.Infos.GeneratedSeries> seriesInfo
                    = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries).ConfigureAwait(false);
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
            // journalReq is the header actually saved. It repeats the reference fields and adds
            // the two ledger ids, the positive total, the journal type, the branch and the series
            // id captured before generation.
            journalReq = new Journal
            {
                JournalId = JournalId,
                JournalDate = Convert.ToDateTime(PaymentDate),
                Notes = TdictObj["description"].ToString(),
                isNew = isnewentry,
                InstalledAppId = InstalledAppId,
                RefNo = TdictObj["refno"].ToString(),
                RefId = Convert.ToString(TenderPaymentId),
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
                BranchId = BranchId
            };

            // The journal and both entries are saved through request. Any error status is reported
            // with a fixed message rather than the manager's.
            var voucharinfo = await voucherManager.SaveJournalAsync(request, journalReq, jornalEntries, true).ConfigureAwait(false);
            if (voucharinfo.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Save Faild");
            }
            // The journal is re-read by reference id to learn the id assigned on insert, because a
            // new journal still has JournalId 0 at this point.
            var vinfo = await voucherManager.GetJournalByRefIdAsync(srequest, Convert.ToString(TenderPaymentId)).ConfigureAwait(false);
            if (vinfo.Result != null)
            {
                JournalId = vinfo.Result.JournalId;
            }

            // The follow-up updates run only when a journal now exists for this payment.
            if (Convert.ToInt64(JournalId) != 0)
            {
                var objJournal_date = await jmanager.GetJournalAsync(srequest, Convert.ToInt64(JournalId));
                var objJournal = objJournal_date.Result;
                var tempJournalNo = objJournal.JournalNo;
                Galmelio.Transact.Accounting.Entities.JournalEntity entity = new Galmelio.Transact.Accounting.Entities.JournalEntity();
                // The journal entity is reloaded and saved as an existing row, with JournalNo set
                // to the number the manager reports for the saved journal.
                entity = await _repository.GetAsync<Galmelio.Transact.Accounting.Entities.JournalEntity>(srequest, objJournal.JournalId).ConfigureAwait(false);
                entity.__IsNewEntity = false;
                entity.JournalNo = objJournal.JournalNo;
                var data = await _repository.SaveAsync(request, entity).ConfigureAwait(false);
                entity = data.Result;
                long installedAppId = entity.InstalledAppId;

                // The first stage is looked up for the vouchers app id found earlier, not for the
                // entity's own installedAppId. The voucher row is loaded with the journal id, and
                // its StageId becomes 0 when no stage exists.
                var stageinfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, 2);
                Galmelio.Transact.Accounting.Entities.VoucherEntity VoucherEntity = new Galmelio.Transact.Accounting.Entities.VoucherEntity();
                VoucherEntity = await _repository.GetAsync<Galmelio.Transact.Accounting.Entities.VoucherEntity>(srequest, objJournal.JournalId).ConfigureAwait(false);
                VoucherEntity.__IsNewEntity = false;
                VoucherEntity.StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;

                var Voucherdata = await _repository.SaveAsync(request, VoucherEntity).ConfigureAwait(false);
                VoucherEntity = Voucherdata.Result;

                var journalInfo_new = await jmanager.GetJournalAsync(srequest, entity.__Id).ConfigureAwait(false);
            }

            long templateid = 0;
            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            // Only templates with StatusId 1 are eligible, and the first one in the returned order
            // is used. This check runs after SaveJournalAsync, so its error response follows a
            // completed save.
            var templateInfo = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers").ConfigureAwait(false);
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

            // The voucher row whose voucherid equals the journal id gets the chosen template and
            // has issystemlock cleared. This update is skipped when no journal id was found.
            Update chargeupdate = new Update("galmeliotransact_vouchers");
            dynamic chargeparameters = new Dictionary<string, object>();

            if (JournalId != 0)
            {
                string pkColumn = "voucherid";
                chargeparameters.Add("templateid", templateid);
                chargeparameters.Add("issystemlock", false);
                chargeupdate.Values(chargeparameters).Where(Exp.Eq(pkColumn, JournalId));
                var response = await _repository.ExecuteAsync(request, chargeupdate).ConfigureAwait(false);
            }
            returnresponse.Obj = null;
            // The response carries the tender payment id as its primary key value, not the journal
            // id, and no object.
            returnresponse.PkValue = TenderPaymentId;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }

        /// <summary>
        /// Applied Apps to this Action Provider.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                // A new single-item list is built on each read, and it holds the same key that
                // UniqueId returns.
                var UniqueKeyList = new List<Unibase.Platform.Keys.UniqueKey>();
                UniqueKeyList.Add(Galmelio.Transact.Actions.TenderReceivablePayments);
                return UniqueKeyList;
            }
        }
    }
}
