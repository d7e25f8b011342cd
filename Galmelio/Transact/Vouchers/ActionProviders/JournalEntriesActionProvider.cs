/*
 * Saves a journal voucher from a form post, then does the follow-up work that the request
 * parameters ask for. ExecuteAsync reads the journal header from the galmeliotransact_journals doc
 * parameter and the entries from the VoucherEntries JSON, saves both through SaveVoucherNewAsync,
 * and returns an error at once if that save fails. After the save it can write a remoteid and
 * update an integrator payout request. It can also replace a provisional journal number containing
 * '#' with a fresh series code, link the first active voucher template, and link, end or delete a
 * recurring journal. Each of these steps writes separately, so a later failure leaves the earlier
 * writes in place.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Galmelio.Transact.Accounting;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System.Linq;
using Newtonsoft.Json;
using Galmelio.Transact.Wallets.Managers;
using Unibase.Platform.Templates.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using System.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Vouchers.ActionProviders
{

    public partial class JournalEntriesActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Vouchers.JournalEntriesActionProvider";
        public string FormActionName => "JournalEntries";

        public string Description => "JournalEntries ActionProvider";

        public UniqueKey UniqueId => Actions.JournalEntry;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> {Actions.JournalEntry};

        public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var objectId = providerObject.IdValue;
            // RequestObject must hold both a DocParameters list and a RequestObj dictionary,
            // because every step below reads from one of them.
            IDictionary<string, dynamic> requestObj = providerObject.RequestObject;
            var parametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // The lookups below share the caller's transaction and identity, while the writes go
            // through request.
            SelectRequest innerRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            List<DocParameter> docParameters = requestObj["DocParameters"];
            var requestParams = requestObj["RequestObj"] as IDictionary<string, object>;

            var vouchersManager = DependencyConfig.Resolve<IVoucherManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            // Allocations are included by default and are turned off only when isvoucherentry is
            // present and false.
            var inJournalAllocs = true;

            if (requestParams.ContainsKey("isvoucherentry"))
            {
                // The value goes through text and back to a boolean, so "False" gives false. Text
                // that is not a boolean makes Convert throw before anything is saved.
                string isVoucherEntry = Convert.ChangeType(requestParams["isvoucherentry"].ToString(), typeof(System.Boolean)).ToString();

                inJournalAllocs = Convert.ToBoolean(isVoucherEntry);
            }

            // if it is edit voucher, then on click save, it should set reference to voucher no

            if (requestParams.ContainsKey("remoteid"))
            {

                // This is the edit path. It assumes the journals doc parameter is present.
                // remoteid is written onto that journal row before the save below.
                var baseParameter = docParameters.Find(x => x.DocType == "galmeliotransact_journals");

                var updateManager = new Update(baseParameter.DocType);
                var parameters = new Dictionary<string, object>();
                var primaryKeyColumn = baseParameter.PrimaryKeyColumn;
                // The key is converted to the type named by Pk_DatatypeUniqueKey, so the WHERE
                // compares values of the column's own type.
                var primaryKeyValue = Convert.ChangeType(baseParameter.Parameters[primaryKeyColumn].ToString(), Type.GetType(baseParameter.Pk_DatatypeUniqueKey));

                var refno = Convert.ChangeType(requestParams["remoteid"].ToString(), typeof(System.String)).ToString();

                parameters.Add("remoteid", refno);

                updateManager.Values(parameters).Where(Exp.Eq(primaryKeyColumn, primaryKeyValue));

                await BaseManager._repository.ExecuteAsync(request, updateManager);
            }

            //  save journal entities
            var journalResponse = new FormActionResponse();


            // seriesResponse resolves IVoucherManager, and that manager performs the journal save
            // below.
            var seriesResponse = DependencyConfig.Resolve<IVoucherManager>();
            var baseParameterSO = docParameters.Find(x => x.DocType == "galmeliotransact_journals");
            IDictionary<string, dynamic> targetParameter = baseParameterSO.Parameters;
            // The header fields come from the journals doc parameter, but isNew comes from the
            // request parameters. isNew must be a boxed bool, because the unboxing cast throws for
            // any other type.
            Journal journal = new Journal
            {
                JournalId = targetParameter["journalid"],
                JournalNo = targetParameter["journalno"],
                JournalDate = targetParameter["journaldate"],
                Notes = targetParameter["notes"],
                isNew = (bool)requestParams["isNew"],

                InstalledAppId = targetParameter["installedappid"],
            };

            // VoucherEntries must be the JSON array of entries as text. The same text is parsed
            // again later for the portability check.
            var voucherEntries = Convert.ChangeType(requestParams["VoucherEntries"].ToString(), typeof(System.Object)).ToString();
            var voucherSalesOrders = JsonHelper.DeserializeJson<List<JournalEntry>>(voucherEntries);
            // save journal
            var responseNew = await seriesResponse.SaveVoucherNewAsync(request, journal, voucherSalesOrders, inJournalAllocs);

            // Any status other than Success stops here, before the payout, renumbering, template
            // and recurring steps run.
            if (responseNew.Status != ResponseStatus.Success)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Voucher could not be saved.");
            }

            // update the payout request of the integrator
            if (requestParams.ContainsKey("isintegrator") && requestParams.ContainsKey("refnumber"))
            {
                // This runs only when both isintegrator and refnumber are present. The payout
                // request named by refnumber is updated with the text Credit Note and the journal
                // number from the form.
                var walletmanager = DependencyConfig.Resolve<IWalletManager>();

                await walletmanager.UpdatePayoutRequestFromSPRAsync(request, requestParams["refnumber"].ToString(), "Credit Note", targetParameter["journalno"], "");
            }

            if (requestParams.ContainsKey("isbrsreconcile"))
            {
                // When present, isbrsreconcile must be a boxed bool, or the cast throws.
                if ((bool)requestParams["isbrsreconcile"])
                {
                    // A journal id of 0 means there is no stored journal to renumber, so the whole
                    // step is skipped.
                    if (Convert.ToInt64(targetParameter["journalid"]) != 0)
                    {
                        var journalResult = await vouchersManager.GetJournalAsync(innerRequest, Convert.ToInt64(targetParameter["journalid"]));
                        var journalEntity = journalResult.Result;
                        var journalNo = journalEntity.JournalNo;

                        // provisional journal number, generate a new one from the series
                        if (requestObj != null && journalNo.Contains("#"))
                        {
                            // Only a journal with a series gets a new number. With SeriesId 0 the
                            // provisional text is kept, but the stage and allocation updates below
                            // still run.
                            if (journalEntity.SeriesId != 0)
                            {
                                var duplicateJournal = new Accounting.Infos.Journal();

                                // Codes are drawn until one matches no existing journal. For
                                // example, if the first code already belongs to a journal, a
                                // second code is generated and checked, and the last code drawn
                                // ends up as JournalNo.
                                do
                                {
                                    var col = new GenerateSeries();

                                    col.SeriesId = journalEntity.SeriesId;

                                    col.SeriesColumnName = "journalno";
                                    col.TableName = "galmeliotransact_journals";
                                    col.TransactionDate = journalEntity.JournalDate;

                                    //generate new voucher nos series
                                    var nresponse = await seriesManager.GenerateSeriesCodeAsync(request, col);
                                    // A series error returns here, and the journal saved above
                                    // stays saved.
                                    if (nresponse.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", nresponse.Message);
                                    }
                                    var _generatedSeriesCode = (string)nresponse.Result.SeriesCode;

                                    var otherVoucherResponse = await vouchersManager.GetJournalAsync(innerRequest, _generatedSeriesCode);
                                    duplicateJournal = otherVoucherResponse.Result;

                                    journalEntity.JournalNo = _generatedSeriesCode;
                                }
                                while (duplicateJournal != null);
                            }

                            // update journal no in journal
                            JournalEntity updatedJournal = new JournalEntity();

                            // The stored journal is reloaded and marked as not new, so SaveAsync
                            // writes the new number onto the existing row.
                            updatedJournal = await BaseManager._repository.GetAsync<JournalEntity>(innerRequest, journalEntity.JournalId);

                            updatedJournal.__IsNewEntity = false;
                            updatedJournal.JournalNo = journalEntity.JournalNo;

                            var resJournal = await BaseManager._repository.SaveAsync(request, updatedJournal);
                            updatedJournal = resJournal.Result;

                            // set voucher stage
                            var installedAppId = (long)updatedJournal.InstalledAppId;
                            // The voucher takes the first stage of type 2 for the journal's
                            // installed app. If no stage is found, its StageId is set to 0.
                            var _stageResponse = await stageManager.GetFirstStageAsync(innerRequest, installedAppId, 2);

                            var _stage = _stageResponse.Result;

                            var newVoucher = new VoucherEntity();

                            // The voucher is loaded with the journal id, so the voucher and the
                            // journal share one key.
                            newVoucher = await BaseManager._repository.GetAsync<VoucherEntity>(innerRequest, journalEntity.JournalId);

                            newVoucher.__IsNewEntity = false;
                            newVoucher.StageId = _stage == null ? 0 : _stage.StageId;

                            var savedNewVoucherResponse = await BaseManager._repository.SaveAsync(request, newVoucher);

                            newVoucher = savedNewVoucherResponse.Result;

                            // update journal no in journal allocations
                            var journalAllocs = await vouchersManager.GetJournalAllocsByRefNoAsync(innerRequest, journalNo);
                            // journalNo was captured before renumbering and still holds the
                            // provisional text. Each allocation that used it is updated to the new
                            // number, one row at a time.
                            foreach (var childEntity in journalAllocs.Result)
                            {
                                var parameter = new Update("galmeliotransact_journalallocs");
                                var parameters = new Dictionary<string, object>();
                                parameters.Add("refno", journalEntity.JournalNo);
                                parameter.Values(parameters)
                                    .Where(Exp.Eq("journalallocid", childEntity.JournalAllocId));
                                await BaseManager._repository.ExecuteAsync(request, parameter);
                            }

                            await vouchersManager.GetJournalAsync(innerRequest, updatedJournal.__Id);
                        }
                    }
                }
            }

            // link the voucher template
            long templateId = 0;
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var templateManager = DependencyConfig.Resolve<ITemplateManager>();
            // Only templates with StatusId 1 count, and the first active one is the one linked to
            // the voucher.
            var templatesResponse = await templateManager.GetTemplatesAsync(innerRequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
            if (templatesResponse.Result != null && templatesResponse.Result.Any(item => item.StatusId == 1))
            {
                templatesResponse.Result = templatesResponse.Result.Where(item => item.StatusId == 1).ToList();
                templateId = templatesResponse.Result[0].TemplateId;
                var voucherUpdate = new Update("galmeliotransact_vouchers");
                dynamic voucherParameters = new Dictionary<string, object>();
                // A journal id of 0 from the form leaves the voucher row unchanged, but the
                // template still counts as configured.
                if (journal.JournalId != 0)
                {
                    var voucherKeyColumn = "voucherid";
                    voucherParameters.Add("templateid", templateId);
                    voucherUpdate.Values(voucherParameters).Where(Exp.Eq(voucherKeyColumn, journal.JournalId));
                    await BaseManager._repository.ExecuteAsync(request, voucherUpdate);
                }
            }
            else
            {
                // This is reached when no active template exists. The journal save and every
                // earlier update have already been written.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
            }

            // if it is recurring journal, then on click save, it should link, end or remove the recurring journal

            if (requestParams.ContainsKey("isautorecurring") && docParameters.Exists(x => x.DocType == "galmeliotransact_recurjournals"))
            {

                // Recurring handling runs only when both the isautorecurring flag and a
                // recurjournals doc parameter are present.
                string isAutoRecurring = Convert.ChangeType(requestParams["isautorecurring"].ToString(), typeof(System.Boolean)).ToString();
                var baseParameter = docParameters.Find(x => x.DocType == "galmeliotransact_recurjournals");

                var primaryKeyColumn = baseParameter.PrimaryKeyColumn;
                var primaryKeyValue = Convert.ChangeType(baseParameter.Parameters[primaryKeyColumn].ToString(), Type.GetType(baseParameter.Pk_DatatypeUniqueKey));
                int primaryRecurType = 0;
                // A null or empty recurtypeid leaves primaryRecurType at 0, which rules out the
                // end-date branch below.
                var recurtypeid = baseParameter.Parameters["recurtypeid"]?.ToString() ?? string.Empty;
                if (!string.IsNullOrEmpty(recurtypeid))
                {
                    primaryRecurType = Convert.ToInt32(baseParameter.Parameters["recurtypeid"].ToString());
                }

                IDictionary<string, object> parameters = new Dictionary<string, object>();

                // There are three outcomes. Auto-recurring links the saved journal. Otherwise, an
                // existing record that has a recur type gets its end date set. Any other case
                // deletes the recurring record.
                if (Convert.ToBoolean(isAutoRecurring))
                {
                    if (baseParameter != null)
                    {
                        var updateManager = new Update(baseParameter.DocType);

                        // The id returned by the save is preferred, and the form's journal id is
                        // used when the save returned no result.
                        parameters.Add("journalid", responseNew.Result != null ? responseNew.Result.JournalId : journal.JournalId);

                        updateManager.Values(parameters).Where(Exp.Eq(primaryKeyColumn, primaryKeyValue));
                        var innerResponse = await BaseManager._repository.ExecuteAsync(request, updateManager);
                    }

                }
                else if (!Convert.ToBoolean(isAutoRecurring) && Convert.ToInt64(primaryKeyValue) != 0 && primaryRecurType != 0)
                {
                    var updateManager = new Update(baseParameter.DocType);

                    // The end date is the server's local time at the moment of saving.
                    parameters.Add("enddate", DateTime.Now);

                    updateManager.Values(parameters).Where(Exp.Eq(primaryKeyColumn, primaryKeyValue));
                    var innerResponse = await BaseManager._repository.ExecuteAsync(request, updateManager);

                }
                else
                {

                    // The delete runs through _dbContext with a connection from
                    // GetConnectionAsync, not through the repository. Its id is built into the
                    // text, for example recurjournalid = 15.
                    var connection = GetConnectionAsync(request);

                    var parametersModelValues = new List<Unibase.Data.Parameter>();

                    var Query = "DELETE FROM galmeliotransact_recurjournals  WHERE recurjournalid = " + Convert.ToInt64(primaryKeyValue).ToString();
                    await BaseManager._dbContext.ExecuteAsync(connection, Query, Unibase.Data.Enums.InstructionType.Text, parametersModelValues);

                }
            }


            List<JournalEntry> entriesList = new List<JournalEntry>();

            System.Collections.Generic.List<System.Dynamic.ExpandoObject> unibasedictonary = new List<ExpandoObject>();

            unibasedictonary = JsonHelper.DeserializeJson<List<ExpandoObject>>(voucherEntries);
            // The entries are parsed again into typed entries. Only the first entry's
            // IsPortabilityProvider flag decides whether the block below runs.
            entriesList = JsonHelper.DeserializeJson<List<JournalEntry>>(voucherEntries);


            // An empty entry list skips the portability renumbering entirely.
            if (entriesList.Count > 0)
            {
                if (entriesList[0].IsPortabilityProvider)
                {
                    // These are the same renumbering, stage and allocation steps as in the BRS
                    // reconciliation branch. Once that branch has replaced the number, the '#'
                    // check here is false and nothing repeats.
                    if (Convert.ToInt64(targetParameter["journalid"]) != 0)
                    {
                        // get journal entity

                        var journalResult = await vouchersManager.GetJournalAsync(innerRequest, Convert.ToInt64(targetParameter["journalid"]));
                        var journalEntity = journalResult.Result;
                        var journalNo = journalEntity.JournalNo;

                        // provisional journal number, generate a new one from the series
                        if (requestObj != null && journalNo.Contains("#"))
                        {
                            if (journalEntity.SeriesId != 0)
                            {
                                var duplicateJournal = new Accounting.Infos.Journal();

                                // The loop ends only when a generated code matches no existing
                                // journal, and that code becomes the new number.
                                do
                                {
                                    var col = new GenerateSeries();

                                    col.SeriesId = journalEntity.SeriesId;

                                    col.SeriesColumnName = "journalno";
                                    col.TableName = "galmeliotransact_journals";
                                    col.TransactionDate = journalEntity.JournalDate;

                                    //generate new voucher nos series
                                    var nresponse = await seriesManager.GenerateSeriesCodeAsync(request, col);
                                    // A series error returns here, after the journal, template and
                                    // recurring writes have already been made.
                                    if (nresponse.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", nresponse.Message);
                                    }
                                    var _generatedSeriesCode = (string)nresponse.Result.SeriesCode;

                                    var otherVoucherResponse = await vouchersManager.GetJournalAsync(innerRequest, _generatedSeriesCode);
                                    duplicateJournal = otherVoucherResponse.Result;

                                    journalEntity.JournalNo = _generatedSeriesCode;
                                }
                                while (duplicateJournal != null);
                            }

                            // update journal no in journal

                            JournalEntity invoiceEntity = new JournalEntity();
                            // Reloading and clearing __IsNewEntity makes SaveAsync update the
                            // stored journal instead of adding a new one.
                            invoiceEntity = await BaseManager._repository.GetAsync<JournalEntity>(innerRequest, journalEntity.JournalId);


                            invoiceEntity.__IsNewEntity = false;
                            invoiceEntity.JournalNo = journalEntity.JournalNo;

                            var resInvoice = await BaseManager._repository.SaveAsync(request, invoiceEntity);

                            invoiceEntity = resInvoice.Result;

                            // set voucher stage

                            var installedAppId = (long)invoiceEntity.InstalledAppId;
                            // As above, a missing first stage gives the voucher a StageId of 0.
                            var _stageResponse = await stageManager.GetFirstStageAsync(innerRequest, installedAppId, 2);
                            var _stage = _stageResponse.Result;

                            var newVoucher = new VoucherEntity();
                            newVoucher = await BaseManager._repository.GetAsync<VoucherEntity>(innerRequest, journalEntity.JournalId);


                            newVoucher.__IsNewEntity = false;
                            newVoucher.StageId = _stage == null ? 0 : _stage.StageId;

                            var res1 = await BaseManager._repository.SaveAsync(request, newVoucher);
                            newVoucher = res1.Result;

                            // update journal no in journal allocations

                            var voucherAllocs = await vouchersManager.GetJournalAllocsByRefNoAsync(innerRequest, journalNo);
                            // Allocations still pointing at the provisional number are moved to
                            // the newly generated one.
                            foreach (var childEntity in voucherAllocs.Result)
                            {
                                var parameter = new Update("galmeliotransact_journalallocs");
                                var parameters = new Dictionary<string, object>();
                                parameters.Add("refno", journalEntity.JournalNo);
                                parameter.Values(parameters)
                                    .Where(Exp.Eq("journalallocid", childEntity.JournalAllocId));
                                await BaseManager._repository.ExecuteAsync(request, parameter);
                            }

                            await vouchersManager.GetJournalAsync(innerRequest, invoiceEntity.__Id);
                        }
                    }
                }
            }

            // return new an empty object for clearing the fields

            journalResponse.Obj = null;
            // With Obj set to null and the default key value returned, the form resets to a blank
            // entry instead of showing the saved journal.
            journalResponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", journalResponse);
        }
    }
}
