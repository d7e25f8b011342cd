/*
 * Reacts to a tender's workflow stage change by acting on that tender's first EMD payment record.
 * It finds the tender by the changed document's version guid, loads the new stage, and branches on
 * that stage's reference status. Status 9 posts a reversing journal that moves the paid amount out
 * of a Refundable ledger and back to the organization's ledger, then renumbers the journal, moves
 * its voucher to a first stage and attaches an active voucher template. Status 8 moves the payment
 * record to the first stage of its own app. Each lookup feeds the next, so the tender id, payment
 * fields and ledger ids must be loaded before the journal is built.
 */
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Forms.Providers;
using Galmelio.Transact.Accounting;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    /// Exposes its identity through the fixed strings and key below and does all of its work in
    /// OnChangedAsync; OnChangingAsync only returns null.
    /// </summary>
    public class TendersFlowStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // This is a literal, so moving or renaming this class does not change the value
                // reported here.
                return "Galmelio.Transact.Providers.ActionProviders.TendersFlowStageChangeActionProvider";
            }
        }
        public string FormActionName
        {
            get
            {
                return "TendersFlowStageChange";
            }
        }

        public string Description
        {
            get
            {
                return "Tenders Flow Stage Changed.";
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.TendersFlowStageChange;
            }
        }

        /// <summary>
        /// Of the fields in obj, only Versionguid and NewId are used. Returns an error response for
        /// a missing tender, payment record, ledger, journal number, save result or template.
        /// Otherwise returns a success response, including when the new stage cannot be found, in
        /// which case nothing is changed.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;

            // srequest is used for every read. The writes (series generation, journal save,
            // repository saves, the raw update and the stage change) are passed the original
            // request instead.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDbContext _dbcontext = DependencyConfig.Resolve<IDbContext>();

            IVoucherManager voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();


            // These defaults stay in place when a lookup finds nothing. If the tender query
            // returns a null table, the whole tender block is skipped, so a status 8 stage then
            // works with installed app 0 and an empty Vguid.
            long FirstLedgerId = 0;
            long SecondLedgerId = 0;
            long JournalId = 0;
            long OrganizationId = 0;
            long TenderPaymentId = 0;
            long TenderID = 0;
            long BranchId = 0;
            DateTime PaymentDate = DateTime.Now;
            long TenderId = 0;
            long TenderPaymentStageId = 0;
            long TenderPaymentInstalledAppId = 0;
            string Vguid = string.Empty;
            string Notes = string.Empty;
            string Refno = string.Empty;
            // Finds the tender row whose versionguid matches the changed document; only the first
            // row's tenderid is used.
            var select = new Select()
                .  Columns("tenderid")
                .From("galmeliocrm_tenders")
                .Where("versionguid", Versionguid);

            List<Parameter> japaram = new List<Parameter>();

            japaram.Add(new Parameter("@versionguid", Versionguid));

            var dt = await this.GetDataTableAsync(srequest, select, japaram);

            // Loads the stage the document moved to. Its RefStatusId, not the stage id itself,
            // decides which branch runs, and a missing stage skips everything.
            var stageInfo = await stageManager.GetStageAsync(srequest, NewId);
            if (stageInfo.Result != null)
            {

                int refstatus = stageInfo.Result.RefStatusId;

                if (dt != null)
                {
                    // No tender row, a tenderid of 0, or no payment rows all end in the same
                    // error, whatever the new stage's status is.
                    if (dt.Rows.Count > 0)
                    {
                        TenderId = Convert.ToInt64(dt.Rows[0]["tenderid"]);

                        if (TenderId != 0)
                        {
                            // Reads the tender's payment records; only the first returned row is
                            // used and any others are ignored.
                            var Pselect = new Select()
                           .Columns("tenderpaymentid", "versionguid", "stageid", "installedappid", "emdpaidamount", "organizationid", "paymentdate", "description", "refno")
                           .From("galmeliotransact_tenderpayments")
                           .Where("tenderid", TenderId);

                            List<Parameter> parameters = new List<Parameter>();
                            parameters.Add(new Parameter("tenderid", TenderId));

                            var pdt = await this.GetDataTableAsync(srequest, Pselect, parameters);
                            if (pdt != null)
                            {
                                if (pdt.Rows.Count > 0)
                                {
                                    TenderPaymentId = Convert.ToInt64(pdt.Rows[0]["tenderpaymentid"]);
                                    TenderPaymentStageId = Convert.ToInt64(pdt.Rows[0]["stageid"]);
                                    TenderPaymentInstalledAppId = Convert.ToInt64(pdt.Rows[0]["installedappid"]);
                                    Vguid = pdt.Rows[0]["versionguid"].ToString();
                                    // The reversal notes prefix the payment description, so a
                                    // description "EMD for bid 12" gives "Reverse Entry : EMD for
                                    // bid 12"; the same text later marks the reversing journal.
                                    Notes = "Reverse Entry : " + pdt.Rows[0]["description"].ToString();
                                    Refno = pdt.Rows[0]["refno"].ToString();
                                    // These are direct unboxing casts, so the columns must hold
                                    // exactly decimal, long and DateTime values. A DBNull or
                                    // another numeric type throws InvalidCastException, unlike the
                                    // Convert.ToInt64 calls above.
                                    decimal amount = (decimal)pdt.Rows[0]["emdpaidamount"];
                                    OrganizationId = (long)pdt.Rows[0]["organizationid"];
                                    PaymentDate = (DateTime)pdt.Rows[0]["paymentdate"];

                                    // Status 9 builds the reversal, taking the EMD amount out of
                                    // the Refundable ledger and crediting it back to the
                                    // organization's ledger.
                                    if (refstatus == 9)
                                    {
                                        if (BranchId == 0)
                                            BranchId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
                                        // With OrganizationId 0 no contact ledger is looked up,
                                        // FirstLedgerId stays 0, and that 0 is used for the credit
                                        // line.
                                        if (OrganizationId != 0)
                                        {
                                            var ledgerCInfo = await ledgerManager.GetLedgerByContactIdAsync(srequest, OrganizationId);
                                            if (ledgerCInfo.Result != null)
                                            {
                                                FirstLedgerId = ledgerCInfo.Result.LedgerId;
                                            }
                                            else
                                            {
                                                return ActionResponse.CreateErrorResponse("404", "Please assign Customer in Ledger Account");
                                            }
                                        }

                                        // The counter ledger is found by the fixed name
                                        // Refundable. Without it, the reversal stops with an error
                                        // before anything is written.
                                        var ledgerInfo = await ledgerManager.GetLedgerAsync(srequest, "Refundable");
                                        if (ledgerInfo.Result != null)
                                        {
                                            SecondLedgerId = ledgerInfo.Result.LedgerId;
                                        }
                                        else
                                        {
                                            return ActionResponse.CreateErrorResponse("404", "Please Create Refundable  Account in ledgers");
                                        }



                                        // Narrows the journal lookup to journals whose notes equal
                                        // the reversal text. The filter is added to srequest
                                        // itself, so it stays on that object for every later
                                        // srequest call in this branch.
                                        srequest.Filter(Exp.Eq("notes", Notes));
                                        var journalinfo = await voucherManager.GetJournalByRefIdAsync(srequest, TenderPaymentId.ToString());

                                        if (journalinfo.Result != null)
                                        {
                                            // The payment's own EMD journal bears the same RefId,
                                            // so only a reversing journal (found by its notes) is
                                            // reused: isnewentry below becomes false and it is updated.
                                            JournalId = journalinfo.Result.JournalId;
                                        }
                                        long InstalledAppId = 0;
                                        long JournalSeriesId = 0;
                                        // The vouchers app supplies both the InstalledAppId
                                        // stamped on the journal and the numbering series. If the
                                        // app is missing, both stay 0 and no journal number is
                                        // generated.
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

                                        // An existing reversing journal is updated in place rather
                                        // than duplicated; a JournalId of 0 means a new journal is
                                        // created.
                                        bool isnewentry = true;
                                        if (JournalId != 0)
                                        {
                                            isnewentry = false;
                                        }

                                        // The reversal always posts a positive amount: a stored
                                        // -5000 becomes 5000, so both lines below carry 5000.
                                        if (amount < 0)
                                        {
                                            amount = -1 * amount;
                                        }
                                        Journal journalObj = new Journal
                                        {

                                            JournalId = JournalId,
                                            JournalNo = string.Empty,
                                            JournalDate = PaymentDate,
                                            Notes = Notes.ToString(),
                                            isNew = isnewentry,
                                            InstalledAppId = InstalledAppId,
                                            RefNo = Refno.ToString(),
                                            RefId = TenderPaymentId.ToString()
                                        };

                                        // Two balanced lines: the Refundable ledger is debited
                                        // with the organization as contact, and the organization's
                                        // ledger is credited by the same amount, so total debit
                                        // equals total credit.
                                        List<JournalEntry> jornalEntries = new List<JournalEntry>();
                                        jornalEntries.Add(new JournalEntry()
                                        {
                                            CanInclude = true,
                                            ContactId = OrganizationId,
                                            JournalId = Convert.ToInt64(JournalId),
                                            Credit = 0,
                                            Debit = amount,
                                            JournalEntryId = 0,
                                            LedgerId = SecondLedgerId
                                        });


                                        jornalEntries.Add(new JournalEntry()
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
                                        // The journal type id is read by system name from
                                        // GalmelioTransact_JournalTypes. That table must contain
                                        // the matching row, or indexing row 0 throws.
                                        string systemname = JournalTypes.Journals.ToString();

                                        var JTselect = new Select()
                                            .AllColumns()
                                            .From("GalmelioTransact_JournalTypes")
                                            .Where("systemname", systemname);


                                        List<Parameter> JTparameters = new List<Parameter>();

                                        JTparameters.Add(new Parameter("@systemname", systemname));

                                        var JTdt = await this.GetDataTableAsync(srequest, JTselect, JTparameters);
                                        int journaltypeid = Convert.ToInt32(JTdt.Rows[0]["journaltypeid"].ToString());

                                        Journal journalReq = new Journal();
                                        string JournalNo = string.Empty;
                                        long seriesid = JournalSeriesId;
                                        // JournalNo is always empty at this point, so a number is
                                        // requested whenever the vouchers app has a series. The
                                        // code is for the journalno column of
                                        // galmeliotransact_journals, dated with the current UTC
                                        // time, and a failed generation aborts before the journal
                                        // is saved.
                                        if (seriesid != 0 && string.IsNullOrEmpty(JournalNo))
                                        {
                                            GenerateSeries generateSeries = new GenerateSeries
                                            {
                                                SeriesId = seriesid,
                                                SeriesColumnName = "journalno",
                                                TableName = "galmeliotransact_journals",
                                                TransactionDate = DateTime.UtcNow
                                            };
                                            ActionResponse<Unibase.Platform.Series.Infos.GeneratedSeries> seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                                            if (seriesInfo.Status == ResponseStatus.Failed)
                                            {
                                                return ActionResponse.CreateErrorResponse("error", seriesInfo.Message);
                                            }
                                            JournalNo = seriesInfo.Result.SeriesCode;
                                            JournalSeriesId = seriesInfo.Result.SeriesId;
                                        }
                                        if (amount < 0)
                                        {
                                            amount = -1 * amount;
                                        }
                                        // This is the object actually saved. It adds status, both
                                        // ledger ids, total, number, journal type, series and
                                        // branch to the reference fields, and leaves bank,
                                        // reconcile and currency fields at neutral values (0,
                                        // MinValue, conversion rate 1).
                                        journalReq = new Journal
                                        {
                                            JournalId = JournalId,
                                            JournalDate = Convert.ToDateTime(PaymentDate),
                                            Notes = Notes.ToString(),
                                            isNew = isnewentry,
                                            InstalledAppId = InstalledAppId,
                                            RefNo = Refno.ToString(),
                                            RefId = TenderPaymentId.ToString(),
                                            JournalStatusId = 2,
                                            FirstLedgerId = FirstLedgerId,
                                            SecondLedgerId = SecondLedgerId,
                                            TotalAmount = amount,
                                            ContactId = OrganizationId,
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
                                            ConversionRate = 1m,
                                            BranchId = BranchId
                                        };




                                        // Saves the journal with its two lines. A failure returns
                                        // an error and skips the renumbering, voucher stage and
                                        // template steps below.
                                        var voucharinfo = await voucherManager.SaveJournalAsync(request, journalReq, jornalEntries, true);
                                        if (voucharinfo.Status == ResponseStatus.Failed)
                                        {
                                            return ActionResponse.CreateErrorResponse("404", "Save Faild");
                                        }

                                        // Reads the journal back by the payment's RefId to learn
                                        // the id assigned on save, because JournalId is still 0
                                        // for a new entry.
                                        var vinfo = await voucherManager.GetJournalByRefIdAsync(srequest, TenderPaymentId.ToString());

                                        if (vinfo.Result != null)
                                        {
                                            JournalId = vinfo.Result.JournalId;
                                        }

                                        if (Convert.ToInt64(JournalId) != 0)
                                        {
                                            var objJournal_date = await voucherManager.GetJournalAsync(srequest, Convert.ToInt64(JournalId));
                                            var objJournal = objJournal_date.Result;
                                            var tempJournalNo = objJournal.JournalNo;

                                            // Re-saves the journal entity, flagged as an existing
                                            // entity, with the number read back from the stored
                                            // journal.
                                            JournalEntity entity = new JournalEntity();

                                            entity = await _repository.GetAsync<JournalEntity>(srequest, objJournal.JournalId);
                                            entity.__IsNewEntity = false;

                                            entity.JournalNo = objJournal.JournalNo;

                                            var data = await _repository.SaveAsync<JournalEntity>(request, entity);
                                            entity = data.Result;


                                            var installedAppId = entity.InstalledAppId;



                                            // The voucher row is loaded with the journal's id and
                                            // put into the first stage returned for the vouchers
                                            // app, or stage 0 when none is returned.
                                            var stageinfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, 2);
                                            VoucherEntity VoucherEntity = new VoucherEntity();
                                            VoucherEntity = await _repository.GetAsync<VoucherEntity>(srequest, objJournal.JournalId);
                                            VoucherEntity.__IsNewEntity = false;

                                            VoucherEntity.StageId = stageinfo.Result == null ? 0 : stageinfo.Result.StageId;

                                            var Voucherdata = await _repository.SaveAsync<VoucherEntity>(request, VoucherEntity);

                                            VoucherEntity = Voucherdata.Result;

                                            var journalInfo_new = await voucherManager.GetJournalAsync(srequest, entity.__Id);


                                        }

                                        long templateid = 0;
                                        ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();

                                        // A vouchers template with StatusId 1 is required. When
                                        // none exists the method returns an error, but the journal
                                        // and voucher changes above are already saved by then.
                                        var templateInfo = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
                                        if (templateInfo.Result != null && templateInfo.Result.Any(item => item.StatusId == 1))
                                        {
                                            // Only templates with StatusId 1 are kept. The check
                                            // above makes sure one is left for index [0].
                                            templateInfo.Result = templateInfo.Result.Where(item => item.StatusId == 1).ToList();
                                            templateid = templateInfo.Result[0].TemplateId;
                                        }
                                        else
                                        {
                                            return ActionResponse.CreateErrorResponse("1", "Please configure Template.");
                                        }

                                        // Sets the chosen template and clears issystemlock on the
                                        // voucher whose voucherid equals the journal id, and only
                                        // when a journal id was found.
                                        Unibase.Data.Sql.Update chargeupdate = new Unibase.Data.Sql.Update("galmeliotransact_vouchers");
                                        dynamic chargeparameters = new Dictionary<string, dynamic>();

                                        if (JournalId != 0)
                                        {
                                            string pkColumn = "voucherid";
                                            chargeparameters.Add("templateid", templateid);
                                            chargeparameters.Add("issystemlock", false);
                                            {
                                                chargeupdate.Values(chargeparameters).Where(Exp.Eq(pkColumn, JournalId));
                                                var response = await _repository.ExecuteAsync(request, chargeupdate);

                                            }
                                        }
                                    }



                                }
                                else
                                {
                                    return ActionResponse.CreateErrorResponse("1", "Please check EMD Payments for Paricular Tender");
                                }
                            }
                            else
                            {
                                return ActionResponse.CreateErrorResponse("1", "Please check EMD Payments for Paricular Tender");
                            }




                        }
                        else
                        {
                            return ActionResponse.CreateErrorResponse("1", "Please check EMD Payments for Paricular Tender");
                        }

                    }
                    else
                    {
                        return ActionResponse.CreateErrorResponse("1", "Please check EMD Payments for Paricular Tender");
                    }

                }

                // Status 8 moves the payment record to the first stage of the payment's own app,
                // passing the payment's version guid and current stage as the old stage. If no
                // first stage exists, StageId 0 is sent, and success is returned whatever the
                // change result holds.
                if (refstatus == 8)
                {
                    var stageinfo = await stageManager.GetFirstStageAsync(srequest, TenderPaymentInstalledAppId, 2);
                    long NewStageId = 0;
                    if (stageinfo.Result != null)
                    {
                        NewStageId = stageinfo.Result.StageId;
                    }
                    ChangeStage stageChangeReq = new ChangeStage()
                    {
                        VersionGuid = Vguid,
                        StageId = NewStageId,
                        InstalledAppId = TenderPaymentInstalledAppId,
                        OldStageId = TenderPaymentStageId
                    };
                    var changedStageInfo = await stageManager.ChangeStageAsync(request, stageChangeReq);
                    return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);
                }
            }
            // Reached after a finished status 9 reversal, for stages with any other status, and
            // when the new stage is not found.
            return ActionResponse.CreateSuccessResponse("Last stage change date updated successfully", null);

        }

        /// <summary>
        /// Does no work before the change and returns null rather than a response object.
        /// </summary>
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {

            return null;
        }
    }


}
