/*
 * Generates a voucher from an item reconciliation by rebuilding and saving a journal whose fields
 * come from the "galmeliotransact_journals" doc parameter. ExecuteAsync first works out the amount
 * from the reconciliation rows, then builds a balanced credit/debit pair and numbers the journal
 * from a series when no number was supplied. It then saves the journal, refreshes the stored
 * journal and voucher rows, and stamps the voucher with the first active template. Each step
 * depends on values from the earlier ones. Errors from series generation, the save or the template
 * lookup end the action early; the template check runs only after the journal has been saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Dynamic;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Series.Infos;
using Unibase.Dependency;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Vouchers.ActionProviders
{
    /// <summary>
    /// Form action registered under Actions.GenerateVouchers; the platform calls ExecuteAsync
    /// through IFormActionProvider, and the other members are fixed metadata.
    /// </summary>
    public class GenerateVouchersActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Vouchers.GenerateVouchersActionProvider"; } }
        public string FormActionName { get { return "GenerateVouchers"; } }
        public string Description { get { return "Voucher generated againest item reconciliation"; } }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.GenerateVouchers;
            }
        }

        public int ActionType
        {
            get { return 2; }
        }

        /// <summary>
        /// The result carries only PkValue, which is the journal id passed in, not an id read back
        /// from the save.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            string idValue = Convert.ToString(providerObject.IdValue);
            ExpandoObject dataObject = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;


            // The read request reuses request.Transaction, so its lookups run in the same
            // transaction as the writes made below.
            SelectRequest selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IDictionary<string, dynamic> model = dataObject;
            // The doc parameters used come from the request object's "DocParameters" entry, not
            // from providerObject.DocParametersList; a missing key makes the ExpandoObject
            // dictionary indexer throw.
            List<DocParameter> DocParameters = model["DocParameters"];
            IDictionary<string, object> RequestObj = model["RequestObj"] as IDictionary<string, object>;

            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            FormActionResponse actionResult = new FormActionResponse();
            IVoucherManager _voucherManager = DependencyConfig.Resolve<IVoucherManager>();


            decimal TotalAmount = 0;
            long FirstLedgerID = 0;
            long SecondLedgerID = 0;
            long JournalID = 0;
            long RefID = 0;
            long BranchID = 0;


            // A doc parameter of this type must be present, since Find returns null otherwise and
            // .Parameters would then be read from null.
            DocParameter journalDocPara = DocParameters.Find(x => x.DocType == "galmeliotransact_journals");
            var journalDocParameter = journalDocPara.Parameters;

            // These are unboxing casts, so each value must already be stored as exactly decimal or
            // long; a boxed int, for example, throws InvalidCastException.
            TotalAmount = (decimal)journalDocParameter["totalamount"];
            FirstLedgerID = (long)journalDocParameter["firstledgerid"];
            SecondLedgerID = (long)journalDocParameter["secondledgerid"];
            JournalID = (long)journalDocParameter["journalid"];
            BranchID = (long)journalDocParameter["branchid"];
            // A zero branch falls back to the identity's "branchid" setting and stays 0 only when
            // the identity has no settings.
            if (BranchID == 0)
            {
                BranchID = (selectRequest.Identity.Settings == null)
                    ? 0 : Convert.ToInt64(selectRequest.Identity.GetSetting("branchid").SettingValue);
            }

            // refid goes through ToString first, so it may arrive as a string or as any numeric
            // type.
            RefID = Convert.ToInt64(journalDocParameter["refid"].ToString());


            // When reconciliation rows exist, the total sent in the doc parameter is replaced by a
            // value computed from them; otherwise it is kept.
            var ItemRecDetails = await _itemManager.GetItemRecDetailsAsync(selectRequest, RefID, 0);
            if (ItemRecDetails.Result.Count() > 0)
            {
                decimal THeldS = 0;
                decimal THeldsR = 0;
                decimal Diff = 0;
                // Rows with DcItemId 0 are skipped. Outward rows add to THeldS and claim-inward
                // rows add to THeldsR, each at UPrice times DeliveredQty; for example, outward 10
                // at 5 and claim inward 4 at 5 give 50 - 20 = 30.
                foreach (var ird in ItemRecDetails.Result)
                {
                    if (ird.DcTypeId == (long)Galmelio.Transact.Inventory.Enums.DcType.Outward && ird.DcItemId != 0)
                    {
                        THeldS += ird.UPrice * ird.DeliveredQty;
                    }
                    if (ird.DcTypeId == (long)Galmelio.Transact.Inventory.Enums.DcType.ClaimInward && ird.DcItemId != 0)
                    {
                        THeldsR += ird.UPrice * ird.DeliveredQty;
                    }

                }
                Diff = THeldS - THeldsR;

                // Rounding goes through the platform helper with the request, so the precision
                // follows the request's settings.
                TotalAmount = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(selectRequest, Diff);
            }

            // Only the magnitude is kept: a difference of -30 becomes 30, and the ledgers below
            // keep their fixed sides.
            if (TotalAmount < 0)
            {
                TotalAmount = -1 * TotalAmount;
            }

            //Journal Mapping:

            Journal journal = new Journal();
            // This journal object is read again only for its JournalId, which gates and keys the
            // voucher update near the end.
            journal.JournalId = (long)journalDocParameter["journalid"];
            journal.JournalNo = journalDocParameter["journalno"].ToString();
            journal.JournalDate = Convert.ToDateTime(journalDocParameter["journaldate"]);
            journal.Notes = journalDocParameter["notes"].ToString();
            journal.isNew = false;
            journal.InstalledAppId = (long)journalDocParameter["installedappid"];
            journal.RefNo = journalDocParameter["refno"].ToString();
            journal.RefId = journalDocParameter["refid"].ToString();


            // The two entries carry the same amount, crediting the second ledger and debiting the
            // first, so the journal balances; JournalEntryId 0 is passed for both.
            List<JournalEntry> Entries = new List<JournalEntry>();

            Entries.Add(new JournalEntry
            {
                CanInclude = true,
                ContactId = 0,
                JournalId = Convert.ToInt64(JournalID),
                Credit = TotalAmount,
                Debit = 0,
                JournalEntryId = 0,
                LedgerId = SecondLedgerID
            });

            Entries.Add(new JournalEntry
            {
                CanInclude = true,
                ContactId = 0,
                JournalId = Convert.ToInt64(JournalID),
                Credit = 0,
                Debit = TotalAmount,
                JournalEntryId = 0,
                LedgerId = FirstLedgerID
            });

            // With one entry on each side, both totals equal TotalAmount.
            decimal sum = Convert.ToDecimal(Entries.Sum(l => l.Debit));
            decimal Tranasactionamount = Convert.ToDecimal(Entries.Sum(l => l.Credit));

            long SeriesId = 0;
            string journaltype = JournalTypes.Journals.ToString();
            // The journal type is found by its system name, the enum member name Journals, passed
            // as a parameter.
            var sql = new Select().AllColumns().From("GalmelioTransact_JournalTypes").Where("systemname", journaltype);
            List<Parameter> obj = new List<Parameter>()
            {
                new Parameter("@systemname", journaltype)
            };

            DataTable caprows = await GetDataTableAsync(selectRequest, sql, obj);
            // The table must hold a matching row, because Rows[0] on an empty result throws.
            int journaltypeid = Convert.ToInt32(caprows.Rows[0]["journaltypeid"].ToString());


            long InstalleedAppId = 0;
            // The numbering series is looked up through the vouchers app's installed app and app
            // key; if the app is not found, SeriesId stays 0 and no number is generated.
            var appResponse = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Vouchers_App_Vouchers");

            if (appResponse.Result != null)
            {

                var series = await _seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(selectRequest, appResponse.Result.InstalledAppId, appResponse.Result.AppKeyId);

                InstalleedAppId = appResponse.Result.InstalledAppId;
                if (series.Result != null)
                    SeriesId = series.Result.SeriesId;
            }



            Journal newJournal = new Journal();
            // ToString means a null journalno throws here, while an empty string leads to series
            // numbering.
            dynamic journalNo = journalDocParameter["journalno"].ToString();
            long seriesID = SeriesId;


            // A code is generated only when a series exists and no journal number was given; a
            // failure returns the series manager's message.
            if (seriesID != 0 && string.IsNullOrEmpty(journalNo))
            {
                var series = new GenerateSeries()
                {
                    SeriesId = seriesID,
                    SeriesColumnName = "journalno",
                    TableName = "galmeliotransact_journals",
                    TransactionDate = DateTime.UtcNow
                };
                var _response = await _seriesManager.GenerateSeriesCodeAsync(request, series);
                if (_response.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", _response.Message);
                }
                journalNo = _response.Result.SeriesCode; SeriesId = _response.Result.SeriesId;
            }

            if (TotalAmount < 0)
            {
                TotalAmount = -1 * TotalAmount;
            }

            // The saved journal is rebuilt from the doc parameters, taking the computed amount,
            // the resolved number, the branch and the journal type on top.
            newJournal = new Journal();
            newJournal.JournalId = (long)journalDocParameter["journalid"];
            newJournal.JournalDate = Convert.ToDateTime(journalDocParameter["journaldate"]);
            newJournal.Notes = journalDocParameter["notes"].ToString();
            newJournal.isNew = false;
            newJournal.InstalledAppId = (long)journalDocParameter["installedappid"];
            newJournal.RefNo = journalDocParameter["refno"].ToString();
            newJournal.RefId = journalDocParameter["refid"].ToString();


            newJournal.JournalStatusId = 2;
            newJournal.FirstLedgerId = FirstLedgerID;
            newJournal.SecondLedgerId = SecondLedgerID;
            newJournal.TotalAmount = TotalAmount;
            newJournal.ContactId = 0;
            newJournal.JournalNo = journalNo;
            // Both dates use DateTime.MinValue, and CurrencyId 0 is paired with a conversion rate
            // of 1.
            newJournal.ReconcileDate = DateTime.MinValue;
            newJournal.BankId = 0;
            newJournal.BankRefDate = DateTime.MinValue;
            newJournal.IsSystemGenerated = false;
            newJournal.PaymentModeId = 0;
            newJournal.DecimalPoints = 0;
            newJournal.JournalTypeId = journaltypeid;
            newJournal.RefDate = Convert.ToDateTime(journalDocParameter["refdate"]);
            // seriesID is the series found by the app lookup, captured before code generation.
            newJournal.SeriesId = seriesID;
            newJournal.CurrencyId = 0;
            newJournal.ConversionRate = 1;
            newJournal.BranchId = BranchID;


            // A failed save returns the fixed "404" code and message; the manager's own message is
            // not passed on.
            var journalResponse = await _voucherManager.SaveJournalAsync(request, newJournal, Entries, true);
            if (journalResponse.Status == ResponseStatus.Failure)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Save Faild");
            }


            // The follow-up updates run only when the doc parameter carried a nonzero journal id,
            // and the same id is used to load the journal, the journal entity and the voucher
            // entity.
            if (Convert.ToInt64(journalDocParameter["journalid"]) != 0)
            {
                var journal1 = await voucherManager.GetJournalAsync(selectRequest, Convert.ToInt64(journalDocParameter["journalid"]));
                var journalInfo = journal1.Result;

                JournalEntity journalEntity = new JournalEntity();
                // _repository comes from the base class. The reloaded JournalNo is copied onto the
                // stored entity and saved, so the number chosen by the save is persisted on the
                // row.
                journalEntity = await _repository.GetAsync<JournalEntity>(selectRequest, journalInfo.JournalId);
                journalEntity.__IsNewEntity = false;
                journalEntity.JournalNo = journalInfo.JournalNo;
                var journalEntityResponse = await _repository.SaveAsync<JournalEntity>(request, journalEntity);
                journalEntity = journalEntityResponse.Result;

                long installedAppId = journalEntity.InstalledAppId;
                // The voucher's stage is set to the first stage of the journal entity's installed
                // app, or to 0 when no stage is returned.
                var stageResponse = await _stageManager.GetFirstStageAsync(selectRequest, installedAppId, 2);

                VoucherEntity voucherEntity = new VoucherEntity();
                voucherEntity = await _repository.GetAsync<VoucherEntity>(selectRequest, journalInfo.JournalId);
                voucherEntity.__IsNewEntity = false;
                voucherEntity.StageId = stageResponse.Result == null ? 0 : stageResponse.Result.StageId;
                var voucherResponse = await _repository.SaveAsync<VoucherEntity>(request, voucherEntity);
                voucherEntity = voucherResponse.Result;

                var journalResult = await voucherManager.GetJournalAsync(selectRequest, journalEntity.__Id);
            }


            //Template find

            long templateID = 0;
            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            // Templates are looked up by the vouchers template provider key, and both a null
            // result and an empty result end with the same error.
            var templateResponse = await templateManager.GetTemplatesAsync(selectRequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
            if (templateResponse.Result != null && templateResponse.Result.Count > 0)
            {
                // Only templates with StatusId 1 are kept, and the first is used. If none are
                // active, the action ends with the same error.
                templateResponse.Result = templateResponse.Result.Where(item => item.StatusId == 1).ToList();
                if (templateResponse.Result.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
                }
                templateID = templateResponse.Result[0].TemplateId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
            }


            // The update targets the vouchers row whose voucherid equals the journal id. It sets
            // the chosen template and issystemlock to true, and its result is not checked.
            if (Convert.ToInt64(journal.JournalId) != 0)
            {
                Unibase.Data.Sql.Update voucherUpdateQuery = new Unibase.Data.Sql.Update("galmeliotransact_vouchers");
                dynamic m = new Dictionary<string, object>();
                string transactioKeyValue = "voucherid";
                m.Add("templateid", templateID);
                m.Add("issystemlock", true);
                voucherUpdateQuery.Values(m).Where(Exp.Eq(transactioKeyValue, journal.JournalId));
                var responseActionResult = await _repository.ExecuteAsync(request, voucherUpdateQuery);
            }

            actionResult.Obj = null;
            actionResult.PkValue = JournalID;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", actionResult);

        }
        /// <summary>
        /// A new single-item list is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.GenerateVouchers };
            }
        }

    }
}
