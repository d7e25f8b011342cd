/*
 * Moves payments and receipts between workflow stages and answers several payment lookups for the
 * transact app. PaymentStageChangeByStatusAsync groups requested payments by type and status,
 * finds the first stage for each group in the installed payments or receipts app, and writes that
 * stage id inside one transaction. UpdatePaymentStageAsync follows an invoice's journal
 * allocations to a payment journal id, then marks that payment confirmed or rejected, may give its
 * journal a series-generated number, and writes the stage, decided date and status. The remaining
 * methods read payment rows by id or remote id, set a lock flag from reconciliation data, and copy
 * an organization's currency conversion or an exchange ledger name into response objects.
 */
using Galmelio.CRM.Contacts.Entities;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Requests;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Currencies.Infos;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Payments.Managers
{
    partial class PaymentManager : BaseManager
    {
        /// <summary>
        /// Exposed as an action that takes a batch of payment requests, of which only
        /// PaymentTypeId, PaymentStatusId and PaymentId are read. It returns a success response
        /// with no payload, or an error response when neither app is installed or any step throws.
        /// </summary>
        [ActionMethodAttribute(
        ApiName = "change payment stage by status",
        AppName = "transact",
        Description = "change payment stage",
        UniqueName = "galmelio_transact_app_payments_stagechangebystatus",
        MethodName = "paymentstagechangebystatus",
        ModuleName = "payments",
        PackageName = "galmelio"
        )]
        public async Task<ActionResponse<Galmelio.Transact.Payments.Infos.Payment>> PaymentStageChangeByStatusAsync(ActionRequest request, List<Galmelio.Transact.Payments.Requests.Payment> paymentReq)
        {
            // Every commit and rollback below is guarded by StartedLocal, so they happen here only
            // when this call began the transaction.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                    IAppManager appManager = DependencyConfig.Resolve<IAppManager>();

                    // The select request carries the same transaction and identity, so the app and
                    // stage lookups run inside the transaction being written to.
                    SelectRequest selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                    // Both apps are looked up by unique name, and either one may be missing from
                    // the installation.
                    SelectResponse<InstalledApp> paymentInstalledApp = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Payments_App_Payments");
                    InstalledApp paymentInstalledAppInfo = paymentInstalledApp.Result;
                    SelectResponse<InstalledApp> receiptInstalledApp = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Receipts_App_Receipts");
                    InstalledApp receiptInstalledAppInfo = receiptInstalledApp.Result;

                    // At least one of the two apps must be installed; if both are missing, the
                    // work is rolled back and the call returns an error.
                    if (paymentInstalledAppInfo != null || receiptInstalledAppInfo != null)
                    {
                        // A missing app is given id 0, and the check below uses that 0 to skip
                        // every group routed to it.
                        long paymentInstalledAppId = paymentInstalledAppInfo?.InstalledAppId ?? 0;
                        long receiptInstalledAppId = receiptInstalledAppInfo?.InstalledAppId ?? 0;
                        // One group is made per distinct type and status pair. For example, two
                        // payment-type requests with status 3 plus one receipt-type request with
                        // status 3 give two groups and two UPDATEs. An empty list gives no groups,
                        // so the transaction commits with nothing written and the call still
                        // succeeds.
                        List<List<Galmelio.Transact.Payments.Requests.Payment>> paymentList = paymentReq.GroupBy(x => new { x.PaymentTypeId, x.PaymentStatusId }).Select(x => x.ToList()).ToList();

                        foreach (List<Galmelio.Transact.Payments.Requests.Payment> payments in paymentList)
                        {
                            // Every member of a group shares its key, so the first element
                            // supplies the type and status for the whole group.
                            int paymentType = payments[0].PaymentTypeId;
                            int paymentStatus = payments[0].PaymentStatusId;
                            List<long> paymentIds = payments.Select(x => x.PaymentId).ToList();
                            long installedAppId = 0;

                            // Any type other than PaymentType.Payment is sent to the receipts app.
                            if (paymentType == (Int32)Galmelio.Transact.Payments.Enums.PaymentType.Payment)
                            {
                                installedAppId = paymentInstalledAppId;
                            }
                            else
                            {
                                installedAppId = receiptInstalledAppId;
                            }

                            // When the matching app is not installed, the group is skipped and its
                            // rows are left unchanged, yet the call still reports success.
                            if (installedAppId != 0)
                            {
                                // The stage is looked up by app and status. If stageinfo.Result is
                                // null, reading StageId throws and the catch block rolls back
                                // every group updated so far.
                                SelectResponse<Stage> stageinfo = await stageManager.GetFirstStageAsync(selectRequest, installedAppId, paymentStatus);
                                // A single UPDATE per group covers all its ids through IN; for
                                // example, ids 5 and 9 set stageid where Paymentid is in (5, 9).
                                Update update = new Update("galmeliotransact_payments");
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                parameters.Add("stageid", stageinfo.Result.StageId);
                                update.Values(parameters).Where(Exp.In("Paymentid", paymentIds));
                                // The execute response is not checked, so only a thrown exception
                                // stops the batch.
                                var response = await _repository.ExecuteAsync(request, update);
                            }
                        }

                        // All batches are committed together once every batch has been updated.
                        if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    }
                    else
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        // The error code and the "App Not Found" text are returned as literals.
                        return ActionResponse<Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("417", "App Not Found");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception rolls back all earlier groups when the transaction is local,
                    // and the exception message becomes the error text with an empty code.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("", ex.Message);
                }
            }

            // Reached only after the try block finishes without returning.
            return ActionResponse<Galmelio.Transact.Payments.Infos.Payment>.CreateSuccessResponse("Stage Changed Successfully", null);
        }

        /// <summary>
        /// Confirms the invoice's payment when Paymentstatus is true and rejects it when it is
        /// false. The payment id is found through journal allocations; when no payment matches,
        /// nothing is written and success is still returned. The method returns null, rather than
        /// an ActionResponse, when no stage exists for the new status or when series generation
        /// fails.
        /// </summary>
        public async Task<ActionResponse> UpdatePaymentStageAsync(ActionRequest request, long InvoiceId, bool Paymentstatus)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                var voucherManager = DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();
                // The allocation list acts as a gate: when it is empty, journalId stays 0 and the
                // payment lookups below use id 0.
                SelectResponse<List<JournalAlloc>> InvoiceInfo = await voucherManager.GetJournalAllocsAsync(selectRequest, InvoiceId);
                long journalId = 0;
                long journalAllocId = 0;

                if (InvoiceInfo.Result.Count > 0)
                {
                    foreach (JournalAlloc inv in InvoiceInfo.Result)
                    {
                        // Reads the allocations whose journalid equals the invoice id, and the
                        // last row read wins. For example, rows with journalallocid 11 and then 14
                        // leave journalAllocId at 14.
                        Select select = new Select("galmeliotransact_journalallocs").AllColumns().Where("journalid", InvoiceId);
                        List<Parameter> param = select.GetParameters(SqlDialect.Default());
                        DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), select.ToString(), InstructionType.Select, param);

                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow jAlloc in dt.Rows)
                            {
                                journalAllocId = Convert.ToInt64(jAlloc["journalallocid"]);
                            }
                        }

                        // Then finds the allocations that point back to that allocation through
                        // refallocid. The last one's journalid becomes the payment id, since
                        // payments share their id with their journal, as the join in
                        // ReconcileEntryAsync shows.
                        Select sql = new Select("galmeliotransact_journalallocs").AllColumns().Where("refallocid", journalAllocId);
                        List<Parameter> param1 = sql.GetParameters(SqlDialect.Default());
                        DataTable dt1 = await _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sql.ToString(), InstructionType.Select, param1);
                        if (dt1.Rows.Count > 0)
                        {
                            foreach (DataRow journal in dt1.Rows)
                            {
                                journalId = Convert.ToInt64(journal["journalid"]);
                            }
                        }
                    }
                }

                if (Paymentstatus)
                {
                    // The payment is fetched by the journal id found above; a null result skips
                    // every write in this branch.
                    SelectResponse<Galmelio.Transact.Payments.Infos.Payment> paymentInfo = await paymentManager.GetPaymentAsync(selectRequest, journalId);
                    if (paymentInfo.Result != null)
                    {
                        // The journal and payment entities are loaded with the same id because a
                        // payment row and its journal row share a key.
                        Galmelio.Transact.Accounting.Entities.JournalEntity jEntity = await _repository.GetAsync<Galmelio.Transact.Accounting.Entities.JournalEntity>(selectRequest, journalId);
                        Galmelio.Transact.Payments.Entities.PaymentEntity pEntity = await _repository.GetAsync<Galmelio.Transact.Payments.Entities.PaymentEntity>(selectRequest, journalId);
                        ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();

                        Int32 paymentStatusId = (Int32)Enums.PaymentStatus.Confirmed;

                        // The new status is set on the entity here and is written to the payment
                        // row by an UPDATE below, along with the stage and date UPDATEs.
                        pEntity.PaymentStatusId = paymentStatusId;

                        long stageId = 0;
                        // The stage comes from the payment's own installed app for the Confirmed
                        // status. When no stage exists, the method returns null without
                        // committing.
                        SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(selectRequest, pEntity.InstalledAppId, paymentStatusId);
                        if (stageInfo.Result != null)
                            stageId = stageInfo.Result.StageId;
                        else
                            return null;

                        if (pEntity.StageId != stageId && stageId != 0)
                            pEntity.StageId = stageId;

                        // Renumbering happens only when the current journal number contains "#"
                        // and the payment carries a series id; otherwise the journal is left
                        // untouched.
                        if (jEntity.JournalNo.Contains("#"))
                        {
                            if (pEntity.SeriesId != 0)
                            {
                                // The series code is generated for the journalno column of the
                                // journals table and dated by the journal date.
                                GenerateSeries generateSeries = new GenerateSeries()
                                {
                                    SeriesId = pEntity.SeriesId,
                                    SeriesColumnName = "journalno",
                                    TableName = "galmeliotransact_journals",
                                    TransactionDate = (DateTime?)jEntity.JournalDate
                                };
                                var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                                // A series error returns null, and neither the journal nor the
                                // payment rows are written.
                                if (seriesInfo.Status == ResponseStatus.Error)
                                {
                                    return null;
                                }
                                jEntity.JournalNo = seriesInfo.Result.SeriesCode;
                                // In this confirming branch the journal is also marked Posted; the
                                // rejecting branch below only renumbers it.
                                jEntity.JournalStatusId = (Int32)JournalStatus.Posted;
                                ActionResponse<Galmelio.Transact.Accounting.Entities.JournalEntity> jEntityResult = await _repository.SaveAsync(request, jEntity);
                                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                            }
                        }
                        // Stage, decided date and status are written as three separate UPDATEs
                        // keyed by paymentid, all using the journal id.
                        Update UpdateStage = new Update("galmeliotransact_payments").Value("stageid", stageId).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateStage);

                        // The decided date is taken from the journal date, not from the current
                        // time.
                        Update UpdateConfirmedDate = new Update("galmeliotransact_payments").Value("decideddate", jEntity.JournalDate).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateConfirmedDate);
                        Update UpdateConfirmedStatus = new Update("galmeliotransact_payments").Value("paymentstatusid", paymentStatusId).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateConfirmedStatus);
                        if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    }
                }
                else if (!Paymentstatus)
                {
                    // Mirrors the confirming branch with the Rejected status, except that the
                    // journal's status is not changed when it is renumbered.
                    SelectResponse<Galmelio.Transact.Payments.Infos.Payment> paymentInfo = await paymentManager.GetPaymentAsync(selectRequest, journalId);
                    if (paymentInfo.Result != null)
                    {
                        Galmelio.Transact.Accounting.Entities.JournalEntity jEntity = await _repository.GetAsync<Galmelio.Transact.Accounting.Entities.JournalEntity>(selectRequest, journalId);
                        Galmelio.Transact.Payments.Entities.PaymentEntity pEntity = await _repository.GetAsync<Galmelio.Transact.Payments.Entities.PaymentEntity>(selectRequest, journalId);
                        ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();

                        Int32 paymentStatusId = (Int32)Enums.PaymentStatus.Rejected;
                        pEntity.PaymentStatusId = paymentStatusId;

                        long stageId = 0;
                        // The stage comes from the payment's installed app for the Rejected
                        // status, and a missing stage returns null.
                        SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(selectRequest, pEntity.InstalledAppId, paymentStatusId);
                        if (stageInfo.Result != null)
                            stageId = stageInfo.Result.StageId;
                        else
                            return null;

                        if (pEntity.StageId != stageId && stageId != 0)
                            pEntity.StageId = stageId;

                        // Same rule as the confirming branch: renumbering needs "#" in the journal
                        // number and a nonzero series id.
                        if (jEntity.JournalNo.Contains("#"))
                        {
                            if (pEntity.SeriesId != 0)
                            {
                                GenerateSeries generateSeries = new GenerateSeries()
                                {
                                    SeriesId = pEntity.SeriesId,
                                    SeriesColumnName = "journalno",
                                    TableName = "galmeliotransact_journals",
                                    TransactionDate = (DateTime?)jEntity.JournalDate
                                };
                                var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                                // A series error returns null before anything is saved in this
                                // branch.
                                if (seriesInfo.Status == ResponseStatus.Error)
                                {
                                    return null;
                                }
                                jEntity.JournalNo = seriesInfo.Result.SeriesCode;
                                ActionResponse<Galmelio.Transact.Accounting.Entities.JournalEntity> jEntityResult = await _repository.SaveAsync(request, jEntity);
                                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                            }
                        }

                        // The rejected stage, the journal date as decided date, and the Rejected
                        // status are written to the payment row one UPDATE at a time.
                        Update UpdateStage = new Update("galmeliotransact_payments").Value("stageid", stageId).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateStage);

                        Update UpdateRejectedDate = new Update("galmeliotransact_payments").Value("decideddate", jEntity.JournalDate).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateRejectedDate);
                        Update UpdateRejectedStatus = new Update("galmeliotransact_payments").Value("paymentstatusid", paymentStatusId).Where(Exp.Eq("paymentid", journalId));
                        await _repository.ExecuteAsync(request, UpdateRejectedStatus);
                        if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    }
                }
            }

            // Returned after either branch, including when no payment was found for the invoice.
            return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", null);
        }

        #region payments

        /// <summary>
        /// Exposed as an action taking a payment id. It looks through the journal entries of that
        /// payment's journal and sets the payment's issystemlock to true at the first entry whose
        /// reconcileno is "1".
        /// </summary>
        [ActionMethodAttribute(
        ApiName = "reconcile entry",
        AppName = "transact",
        Description = "reconcile entry",
        UniqueName = "galmelio_transact_app_payments_reconcileentry",
        MethodName = "reconcileentry",
        ModuleName = "payments",
        ParamName1 = "paymentid",
        PackageName = "galmelio")]
        public async Task<ActionResponse> ReconcileEntryAsync(ActionRequest arequest, long paymentId)
        {
            // The query joins the journal, its entries and the payment row on paymentid equal to
            // journalid, giving one row per journal entry.
            Select select = new Select("galmeliotransact_journals j")
                          .Columns($"j.journalno,je.reconcileno,p.issystemlock")
                          .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("j.journalid", "je.journalid"))
                          .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("p.paymentid", "j.journalid"))
                          .Where("je.journalid", paymentId);
            // Unlike the other queries in this class, the parameter list here is built by hand
            // instead of taken from select.GetParameters.
            List<Parameter> japaram = new List<Parameter>();
            japaram.Add(new Parameter("@je.journalid", paymentId));

            // This local _dbContext hides the class field of the same name for the rest of the
            // method.
            Unibase.Platform.Data.IDbContext _dbContext = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
            DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(arequest), select.ToString(), InstructionType.Select, japaram);

            // The first row whose reconcileno equals "1" writes true to issystemlock and returns
            // success with true; rows after it are not read.
            foreach (DataRow abc in dt.Rows)
            {
                string reconcileNo = Convert.ToString(abc["reconcileno"]);
                // Convert.ToBoolean throws on a DBNull value, so a null issystemlock in any row
                // read stops the method with an exception.
                bool isSystemLock = Convert.ToBoolean(abc["issystemlock"]);

                if (reconcileNo == "1")
                {
                    isSystemLock = true;

                    Update updateIsSystemLock = new Update("galmeliotransact_payments")
                        .Value("issystemlock", isSystemLock)
                        .Where(Exp.Eq("paymentid", paymentId));

                    await _repository.ExecuteAsync(arequest, updateIsSystemLock);

                    return ActionResponse.CreateSuccessResponse("", isSystemLock);
                }
            }
            // Null is returned when there are no entries or none has reconcileno "1", and in that
            // case no update is made.
            return null;
        }
        #endregion payments

        #region getpaymentsbyremote

        /// <summary>
        /// Exposed as a select method that returns every payment row with the given remote id,
        /// serialized as one JSON string, or null when none match.
        /// </summary>
        [SelectMethod(
        ApiName = "getpaymentbyremoteid",
        AppName = "transact",
        ParamName1 = "remoteid",
        Description = "getpaymentbyremoteid",
        UniqueName = "unibase_transact_payments_getpaymentbyremoteid",
        MethodName = "getpaymentbyremoteid",
        ModuleName = "payments",
        PackageName = "galmelio"
        )]
        public async Task<SelectResponse> GetPaymentsByRemoteId(SelectRequest srequest, string remoteId)
        {

            Select select = new Select("galmeliotransact_payments").AllColumns().Where("remoteid", remoteId);

            List<Parameter> param = select.GetParameters(SqlDialect.Default());
            DataTable dt = await GetDataTableAsync(srequest, select, param);
            Unibase.Platform.Data.IDbContext _dbContext = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();

            if (dt.Rows.Count > 0)
            {
                // JsonHelper turns each row into a column-to-value dictionary, and the list is
                // then serialized, so Result holds a string rather than objects.
                List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dt);
                string json = System.Text.Json.JsonSerializer.Serialize<List<Dictionary<string, object>>>(tabledata);
                return new SelectResponse { Result = json };
            }

            return null;
        }

        #endregion

        #region currencycoversionuser

        /// <summary>
        /// Exposed as a select method that copies the target currency id, value, name and operator
        /// type from an organization's currency conversion into a new object.
        /// </summary>
        [SelectMethod(
        ApiName = "checkconversionratebyorganization",
        AppName = "transact",
        ParamName1 = "organizationid",
        Description = "checkconversionratebyorganization",
        UniqueName = "galmelio_transact_payments_checkconversionratebyorganization",
        MethodName = "checkconversionratebyorganization",
        ModuleName = "payments",
        PackageName = "galmelio"
        )]

        public async Task<SelectResponse<CurrencyConversion>> CheckConversionRateByOrganizationAsync(SelectRequest srequest, long organizationId)
        {
            IOrganizationManager organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            CurrencyConversion values = new CurrencyConversion();

            // Only the four copied fields reach the caller; any other field of the looked-up
            // conversion is dropped.
            SelectResponse<CurrencyConversion> contactInfo = await organizationManager.GetCurrencyConversionByOrganizationAsync(srequest, organizationId);
            if (contactInfo.Result != null)
            {
                values.ToCurrencyId = contactInfo.Result.ToCurrencyId;
                values.ToCurrencyValue = contactInfo.Result.ToCurrencyValue;
                values.ToCurrencyName = contactInfo.Result.ToCurrencyName;
                values.OperatorType = contactInfo.Result.OperatorType;
                return new SelectResponse<CurrencyConversion> { Result = values };
            }
            // When the organization has no conversion, a success response with a null result is
            // returned instead of an error.
            return SelectResponse<CurrencyConversion>.CreateSuccessResponse("Success", null, 0);
        }

        #endregion

        #region getPaymentByPaymentId
        /// <summary>
        /// Exposed as a select method that returns a single-item list holding only the payment's
        /// foreign exchange account id and that ledger's name.
        /// </summary>
        [SelectMethod(
        ApiName = "getpaymentdetailsbypaymentid",
        AppName = "transact",
        ParamName1 = "paymentid",
        Description = "getpaymentdetailsbypaymentid",
        UniqueName = "galmelio_transact_payments_getpaymentdetailsbypaymentid",
        MethodName = "getpaymentdetailsbypaymentid",
        ModuleName = "payments",
        PackageName = "galmelio"
        )]

        public async Task<SelectResponse<List<Galmelio.Transact.Payments.Requests.Payment>>> getPaymentDetailsbyPaymentId(SelectRequest srequest, long paymentId)
        {
            Galmelio.Transact.Accounting.Managers.ILedgerManager ledgerManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.ILedgerManager>();
            Select select = new Select("galmeliotransact_payments")
                            .AllColumns()
                            .Where("paymentid", paymentId);

            List<Parameter> param = select.GetParameters(SqlDialect.Default());
            DataTable dt = await GetDataTableAsync(srequest, select, param);
            List<Galmelio.Transact.Payments.Requests.Payment> paymentData = new List<Galmelio.Transact.Payments.Requests.Payment>();
            long foreignExchangeAccountId = 0;
            string foreignExchangeAccountName = string.Empty;

            if (dt.Rows.Count > 0)
            {
                // Only the first matching row is used, and Convert.ToInt64 throws if its
                // exchangeaccountid is DBNull.
                foreignExchangeAccountId = Convert.ToInt64(dt.Rows[0]["exchangeaccountid"]);
                SelectResponse<Galmelio.Transact.Accounting.Infos.Ledger> ledgerInfo = await ledgerManager.GetLedgerAsync(srequest, foreignExchangeAccountId);
                // A missing ledger leaves the account name as an empty string while the id is
                // still returned.
                if (ledgerInfo.Result != null)
                {
                    foreignExchangeAccountName = ledgerInfo.Result.LedgerName;
                }
                paymentData.Add(new Galmelio.Transact.Payments.Requests.Payment
                {
                    ForeignExchangeAccountId = foreignExchangeAccountId,
                    ForeignExchangeAccountName = foreignExchangeAccountName
                }
                );
                return new SelectResponse<List<Galmelio.Transact.Payments.Requests.Payment>> { Result = paymentData };
            }

            // When no payment row matches the id, a success response with a null result is
            // returned.
            return SelectResponse<List<Galmelio.Transact.Payments.Requests.Payment>>.CreateSuccessResponse("Success", null, 0);
        }
        #endregion getPaymentByPaymentId
    }
}
