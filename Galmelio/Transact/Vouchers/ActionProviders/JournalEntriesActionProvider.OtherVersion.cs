/*
 * Handles the journal-entry form action. ExecuteAsync reads the journal JSON from the request's
 * _extraParameters and queues it on the provider object as a GalmelioTransact_Journals document.
 * It then branches on the journal's current stage, a tenant flag and whether the journal is
 * recurring. Reverted and posted journals are stamped onto their stored template and posted
 * through the voucher manager, while their wallets are reverted or saved in parallel. Other
 * journals get a generated series and are stamped with a closing state. StampJournal rewrites the
 * matching template row and adjusts the user's subscription to it, and WalletTransaction rewrites
 * each wallet's voucher list in the same database.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Wallets.Infos;
using Galmelio.Transact.Wallets.Managers;
using Newtonsoft.Json.Linq;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using ActionResponse = Unibase.Platform.Data.ActionResponse;
using Journal = Galmelio.Transact.Accounting.Requests.Journal;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

namespace Galmelio.Transact.Vouchers.ActionProviders;

public partial class JournalEntriesActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Vouchers.JournalEntriesActionProvider";
    public string FormActionName => "JournalEntries";

    public string Description => "JournalEntries ActionProvider";

    public UniqueKey UniqueId => Actions.JournalEntry;

    public int ActionType => 2;

    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
        FormActionProviderObject providerObject)
    {
        var formResponse = new FormActionResponse {IsDelete = false, IsPost = true, IsSerialized = true};
        var extraParam = request.Parameters["_extraParameters"];

        // updatedObject is deserialized from the same payload; its ClosingId is read below and it
        // is the data of the journal document queued next.
        var updatedObject = await extraParam.CastAs<ExpandoObject>().DeSerializeAs<ExpandoObject>();

        var journalRequest = DocParameter.Create("GalmelioTransact_Journals", updatedObject);
        providerObject.Requests.Add(journalRequest);
        // A payload whose document_id is GalmelioTransact_RecurJournals is treated as a recurring
        // journal: it skips the stage workflow and series generation and is saved by the recurring
        // branch near the end.
        var isRecurejournal = extraParam.Jo.ContainsKey("document_id") &&
                              extraParam.Jo["document_id"].ToString() == "GalmelioTransact_RecurJournals";

        var voucherManager = Factory.Resolve<IVoucherManager>();
        var stageManager = Factory.Resolve<IStageManager>();
        var seriesManager = Factory.Resolve<ISeriesManager>();

        var serial = request.Parameters["serial"].ToString();
        // ClosingId serves both as the stage id looked up below and as the id passed to posting
        // and search; it must parse as a long or long.Parse throws here.
        var value = long.Parse(updatedObject.GetValue("ClosingId"));
        // The stage workflow runs only for non-recurring journals whose isSubmit parameter reads
        // as 1; any other request goes straight to the tenant and series steps.
        if (!isRecurejournal && request.Parameters["isSubmit"].ToIntSilently() == 1)
        {
            var stageFilter = QueryFilter.Equal(nameof(Stage.StageId), value);
            var response = await stageManager.GetStagesAsync(stageFilter);
            // Hidden stages are dropped and only the first remaining stage decides the branch;
            // with no stage left, none of the three branches match and execution falls through.
            var result = response.Data.RemoveHidden();

            if (result.Any() && result[0].UniqueId.Equals(voucherManager.RevertedStageId))
            {
                // The reverted flag is set on the payload before stamping, so StampJournal writes
                // it into the template data along with the rest of the token.
                extraParam.Jo["IsReverted"] = true;
                await StampJournal(request, extraParam, serial, providerObject, value).ConfigureAwait(false);
                var voucherEntity = await extraParam.CastAs<Journal>().DeSerializeAs<VoucherEntity>();
                // Before both calls, the serial gets a Voucher/ prefix and _extraParameters is
                // replaced by the voucher entity built from the stamped payload.
                var extraVoucherParam = request.Parameters;
                extraVoucherParam["serial"] = $"Voucher/{serial}";
                extraVoucherParam["_extraParameters"] = voucherEntity.ToJObject();
                // Posting and the wallet revert run at the same time, and a failure from either
                // stops the flow.
                var revertPostTask = voucherManager.PostVoucherAsync(value, extraVoucherParam);
                // The wallet side receives a JSON string of the parameters taken at this point and
                // works only from that string.
                var revertWalletTask = RevertWallets(extraVoucherParam.JsonSerialize());
                await Task.WhenAll(revertPostTask, revertWalletTask).ConfigureAwait(false);
                // The posting result is checked first, so when both tasks fail the posting error
                // is the one returned.
                if (revertPostTask.Result.HasErrors)
                    return await revertPostTask.Result.Fail();
                if (revertWalletTask.Result.HasErrors)
                    return await revertWalletTask.Result.Fail();

                return new ActionResponse<FormActionResponse>(formResponse);
            }

            if (result.Any() &&
                (result[0].UniqueId.Equals(voucherManager.PostedStageId)))
            {
                // With a para-only parameter starting with true, StageId is set to the reviewed
                // stage instead of the ClosingId value.
                if (request.Parameters.ContainsKey("para-only") &&
                    request.Parameters["para-only"].StartsWith("true"))
                    extraParam.Jo["StageId"] = voucherManager.ReviewedStageId;
                else
                    extraParam.Jo["StageId"] = value;

                // The journal is stamped only after the balance checks pass.
                var ext = extraParam.Jo["GalmelioTransact_JournalEntries"];
                // Each entry is cast to JournalEntry and its debits and credits are summed. For
                // entries 150/0 and 0/150 both totals are 150 and both checks pass. 150 against
                // 120 fails the match check, and an empty or all-zero list fails the check after
                // it.
                var entries = ext.Select(jToken => jToken.CastAs<JournalEntry>()).ToList();
                var total_debit = entries.Sum(x => x.debit);
                var total_credit = entries.Sum(x => x.credit);
                if (total_debit != total_credit)
                    return await new ActionResponse().Fail(
                        "Voucher cannot be created as debit and credit total do not match",
                        "Create Journal/Voucher Validation",
                        Status.Failed,
                        request.Parameters.ToNonDefaultExpando());

                // Only the debit total is tested because the totals are already equal at this
                // point; a zero or negative total is rejected.
                if (total_debit <= 0)
                    return await new ActionResponse().Fail(
                        "Total Debit and Credit are zero",
                        "Create Journal/Voucher Validation",
                        Status.Failed, request.Parameters.ToNonDefaultExpando());

                await StampJournal(request, extraParam, serial, providerObject, value).ConfigureAwait(false);
                var voucherEntity = await extraParam.CastAs<Journal>().DeSerializeAs<VoucherEntity>();
                var extraVoucherParam = request.Parameters;
                extraVoucherParam["serial"] = $"Voucher/{serial}";
                extraVoucherParam["_extraParameters"] = voucherEntity.ToJObject();

                // The wallet save runs alongside posting, and a failure from either is returned,
                // as in the revert branch.
                var postTask = voucherManager.PostVoucherAsync(value, extraVoucherParam);
                var saveWalletTask = SaveWallets(extraVoucherParam.JsonSerialize());
                await Task.WhenAll(postTask, saveWalletTask).ConfigureAwait(false);
                if (postTask.Result.HasErrors)
                    return await postTask.Result.Fail();
                if (saveWalletTask.Result.HasErrors)
                    return await saveWalletTask.Result.Fail();

                return new ActionResponse<FormActionResponse>(formResponse);
            }

            // Prepared and ready journals are moved to the reviewed stage. updatedObject is
            // rebuilt from the JSON and replaces the request queued on the provider object.
            if (result.Any() && (result[0].UniqueId.Equals(voucherManager.PreparedStageId) ||
                                 result[0].UniqueId.Equals(voucherManager.ReadyStageId)))
            {
                // ClosingId, not StageId, is moved to the reviewed stage, and execution continues
                // to the tenant and series steps below instead of returning.
                extraParam.Jo["ClosingId"] = voucherManager.ReviewedStageId;
                updatedObject = await extraParam.CastAs<ExpandoObject>().DeSerializeAs<ExpandoObject>()
                    .ConfigureAwait(false);
                // journalRequest is the entry queued at the start, so IndexOf finds it and the
                // rebuilt document replaces it in place rather than being added a second time.
                providerObject.Requests[providerObject.Requests.IndexOf(journalRequest)] =
                    DocParameter.Create("GalmelioTransact_Journals", updatedObject);
            }
        }

        // A tenant request returns the voucher manager's search result directly and skips series
        // generation, stamping and the recurring branch; requests already queued on providerObject
        // stay there.
        var isTenant = request.Validate("isTenant");
        if (isTenant)
        {
            // The payload is turned into a dictionary and given the tenant id and hcode from the
            // tenant header, the journals doc id and isSubmit before the search.
            var tenantParameters = await request["_extraParameters"]
                .CastAs<ExpandoObject>()
                .DeSerializeAs<IDictionary<string, object>>()
                .ConfigureAwait(false);

            var tenant_tuple = request.GetTenantHeader();
            tenantParameters.Add("tenantid", tenant_tuple.Item1);
            tenantParameters.Add("hcode", tenant_tuple.Item2);
            tenantParameters.Add("doc_id", "GalmelioTransact_Journals");
            tenantParameters.Add("isSubmit", request["isSubmit"]);
            var searchRes = await voucherManager.SearchAsync(value, tenantParameters).ConfigureAwait(false);
            return searchRes;
        }

        if (!isRecurejournal)
        {
            // Series generation uses the unprefixed serial and the payload's ForUserId as the
            // acting user; an error from it stops the action before any stamping.
            var seriesRequest = new GenerateSeries
            {
                DocId = Journals.Journal.DocumentId, SeriesSerial = serial,
                ActionUserId = extraParam.Jo["ForUserId"].ToLongSilently()
            };
            var seriesResponse = await seriesManager.GenerateAsync(seriesRequest).ConfigureAwait(false);
            if (seriesResponse.HasErrors)
                return await seriesResponse.Fail();
            // Each update gets its own closing state and its own StampJournal call, all with the
            // same serial.
            foreach (var string_value in seriesResponse.Data.Updates)
            {
                var jv = JToken.FromObject(string_value);
                var is_closing = jv["IsClosing"]?.ToStringSilently();
                // Without an IsClosing value the closing state stays 1.
                long closingState = 1;

                if (!string.IsNullOrEmpty(is_closing))
                {
                    // For a closing update, journals of the same DocumentId with a SerialValue
                    // below this serial are fetched and the state becomes their highest UniqueId
                    // plus one. A highest id of 41 gives 42; with no earlier journals the state
                    // stays 1.
                    var search = Filter.And(
                        QueryFilter.Equal(nameof(Journal.DocumentId),
                            extraParam.Jo[nameof(Journal.DocumentId)].ToStringSilently()),
                        QueryFilter.Lesser(nameof(Journal.SerialValue), serial));

                    var journalEntries = (await voucherManager.GetJournalsAsync(search).ConfigureAwait(false)).Data;
                    closingState = journalEntries != null && journalEntries.Any()
                        ? journalEntries.Max(x => x.UniqueId) + 1
                        : closingState;
                }

                extraParam.Jo["ClosingId"] = closingState;

                // StampJournal treats closing states 2 and 5 as unsubscribe and any other value as
                // subscribe, so the derived state also decides the user's subscription.
                await StampJournal(request, extraParam, serial, providerObject, closingState).ConfigureAwait(false);
            }
        }
        else
        {
            // A recurring journal queues the raw payload as a GalmelioTransact_RecurJournals
            // document and also inserts it through the recurring-journal service using the whole
            // request.
            providerObject.Requests.Add(
                DocParameter.Create("GalmelioTransact_RecurJournals", request.Parameters["_extraParameters"]));
            await voucherManager.Svc<RecurJournalEntity>().InsertAsync(request);
        }


        return new ActionResponse<FormActionResponse>(formResponse);
    }

    /// <summary>
    /// Finds the active document_template of the journal app whose Data contains the serial or
    /// jv_id, writes the payload into it, then syncs the user's subscription to it; closingAction
    /// picks subscribe or unsubscribe. ExecuteAsync awaits it at each call site but does not read
    /// the returned response.
    /// </summary>
    private async Task<ActionResponse> StampJournal(ActionRequest request, JToken token, string serial,
        FormActionProviderObject providerObject, long closingAction)
    {
        var journalAppId = Businesses.GalmelioTransactApp;
        var journalNumberField = AppFields.SerialNumber;
        var journalIdField = AppFields.JournalId;
        var voucherManager = Factory.Resolve<IVoucherManager>();
        var appManager = Factory.Resolve<IAppManager>();
        var tmpManager = Factory.Resolve<ITemplateManager>();

        var tmpAppReq = new AppPrivilegeRequest {AppIdType = nameof(IBaseEntity.UniqueId), AppId = journalAppId};
        var jvIdText = token["jv_id"].ToStringSilently();
        // When jv_id is empty, both filter terms use the serial, so the search matches on the
        // serial alone.
        var tmpFilter = Filter.Or(QueryFilter.Contains("Data", serial),
            QueryFilter.Contains("Data", string.IsNullOrEmpty(jvIdText) ? serial : jvIdText));
        var appTemplateResponse =
            await tmpManager.GetTemplatesByTypeAsync("document_template", tmpAppReq, filter: tmpFilter)
                .ConfigureAwait(false);
        // Only templates with StatusId 1 count, and a failed lookup is treated like no match.
        var journals = appTemplateResponse.Validate()
            ? appTemplateResponse.Data.Where(item => item.StatusId == 1).ToList()
            : new List<Template>();
        var token_jv = token["jv_id"];
        // When no template matches, or the payload carries a jv_id token, no template is written.
        // Only a queued recurring-journal request, if present, is saved before an empty response
        // returns.
        if (!journals.Any() || token_jv != null)
        {
            var recurjournal = providerObject.Requests.Find(x => x.DocType == "galmeliotransact_recurjournals");
            if (recurjournal != null)
            {
                var token_rec_inst = token["recur_journal_id"];
                var recurJournalEntity = await recurjournal.Data.CastAs<ExpandoObject>().DeSerializeAs<RecurJournalEntity>();
                var recurJournalId = token_rec_inst == null ? 0 : token["recur_journal_id"].ToLongSilently();
                // A missing or zero recur_journal_id inserts a new recurring journal entity; any
                // other value updates the entity with that id.
                if (recurJournalId == 0)
                {
                    await appManager
                        .InsertAppEntityAsync(
                            DocumentKey.Create("GalmelioTransactApp", "GalmelioTransact_RecurJournals",
                                null, null), recurJournalEntity.ToJObject().JsonSerialize())
                        .ConfigureAwait(false);
                }
                else
                {
                    await appManager
                        .UpdateAppEntityAsync(
                            DocumentKey.Create("GalmelioTransactApp", "GalmelioTransact_RecurJournals",
                                null, null), recurJournalId, recurJournalEntity.ToJObject().JsonSerialize())
                        .ConfigureAwait(false);
                }
            }

            return new ActionResponse();
        }

        // journals is non-empty here, so temp is the first matching template and its Data is the
        // base of the merge.
        var temp = journals.FirstOrDefault();
        var jtoken = temp?.GetData();
        var initialData = await jtoken.DeSerializeAs<IDictionary<string, object>>().ConfigureAwait(false);
        initialData[journalNumberField] = serial;
        initialData[journalIdField] = token["jv_id"];
        var updates = new Dictionary<string, object>
        {
            {journalIdField, token["jv_id"]},
            {journalNumberField, serial}
        };
        // The serial and journal id fields are removed from the payload before it extends the
        // merged data, so the payload cannot supply those two fields; they come from updates.
        var clone = token.CastAs<JObject>();
        clone.Remove(journalIdField);
        clone.Remove(journalNumberField);
        var serializer = await initialData.SerializeAs().ConfigureAwait(false);
        serializer.Merge(updates).Extend(clone);
        var expObject = await serializer.DeSerializeAs<IDictionary<string, object>>().ConfigureAwait(false);
        // The template row in transactdb is updated by UniqueId with the merged JSON, the database
        // DateTime function as modification date and the acting user. The CurrencyId and Signature
        // columns are set only when the merged data contains them.
        var sql = new Update();
        sql.Database("transactdb");
        sql.Set(nameof(Template.ModifiedDate), CFields.Procedure(nameof(FunctionFactory.DateTime)));
        sql.Set(nameof(Template.ModifiedUserId), request.UserId());
        sql.Set(nameof(Template.Data), expObject.JsonSerialize());
        sql.Where(Filter.Equal("UniqueId", journals[0].UniqueId));
        if (expObject.ContainsKey("CurrencyId"))
        {
            sql.Set("CurrencyId", expObject["CurrencyId"]);
        }
        if (expObject.ContainsKey("Signature"))
        {
            sql.Set("Signature", expObject["Signature"]);
        }
        await sql.ExecuteAsync(request.ToConnection("transactdbconn"));
        // The template is reloaded after the write, and its UniqueId and Type form the document
        // key for the subscription.
        var responseslist =
            await tmpManager.GetTemplateAsync(journals[0].UniqueId, new AppPrivilegeRequest()).ConfigureAwait(false);

        if (responseslist.Validate())
        {
            var template = responseslist.Data;
            var subscribeEntity = new SubscribeEntity
            {
                AppEntityDocKey = DocumentKey.Create("GalmelioTransactApp", "GalmelioTransact_Journals",
                    template.UniqueId.ToString(), template.Type),
                SubscriptionState = 1,
                ForInstance = 0
            };
            // The user's existing subscriptions to this journal are looked up with subscription
            // state 1 and instance 0.
            var issubscribesResponse = await appManager.GetUserSubscriptionsAsync(request.UserId(), subscribeEntity)
                .ConfigureAwait(false);
            // Closing actions 2 and 5 remove the first subscription found; when the user has none,
            // nothing changes.
            if (closingAction == 2 || closingAction == 5)
            {
                if (issubscribesResponse.Validate() && issubscribesResponse.Data.Any())
                {
                    subscribeEntity.SubscriptionId = issubscribesResponse.Data.FirstOrDefault().SubscriptionId;
                    var response = await appManager.UnSubscribeAppEntityAsync(request.UserId(), subscribeEntity)
                        .ConfigureAwait(false);
                    if (response.HasErrors)
                        return await response.Fail();
                }
            }
            else
            {
                // Other actions subscribe the user when no subscription exists or when the lookup
                // itself failed, so a lookup error leads to a subscribe attempt.
                if ((issubscribesResponse.Validate() && !issubscribesResponse.Data.Any()) ||
                    issubscribesResponse.HasErrors)
                {
                    var response = await appManager.SubscribeAppEntityAsync(request.UserId(), subscribeEntity)
                        .ConfigureAwait(false);
                    if (response.HasErrors)
                        return await response.Fail();
                }
            }
        }

        return await new ActionResponse().Fail();
    }

    /// <summary>
    /// SaveWallets and RevertWallets differ only in the mode passed to WalletTransaction; an error
    /// from it is returned unchanged, and any other outcome becomes a plain success.
    /// </summary>
    private async Task<ActionResponse> SaveWallets(string response)
    {
        var preResponse = await WalletTransaction(response, "SAVE").ConfigureAwait(false);
        if (preResponse.HasErrors)
            return preResponse;
        return new ActionResponse(StatusCodes.Success);
    }

    private async Task<ActionResponse> RevertWallets(string response)
    {
        var preResponse = await WalletTransaction(response, "REVERT").ConfigureAwait(false);
        if (preResponse.HasErrors)
            return preResponse;
        return new ActionResponse(StatusCodes.Success);
    }

    /// <summary>
    /// Takes the serialized request parameters and rebuilds the voucher entity from the nested
    /// _extraparameters JSON. It then finds the wallets tied to the voucher's wallet series and
    /// rewrites each wallet's voucher list in transactdb. SAVE puts the voucher in those lists and
    /// may create wallets; REVERT only removes it.
    /// </summary>
    private async Task<ActionResponse> WalletTransaction(string response, string mode)
    {
        var walletManager = Factory.Resolve<IWalletManager>();
        var voucherManager = Factory.Resolve<IVoucherManager>();

        var dynamicEntity = await response.JsonParseAs<ExpandoObject>();

        dynamicEntity = await dynamicEntity.GetValue("_extraparameters").JsonParseAs<ExpandoObject>();
        var voucherEntity = await dynamicEntity.CastAs<Journal>().DeSerializeAs<VoucherEntity>();


        // A voucher without a wallet series in its TableDetails needs no wallet work and falls
        // through to success.
        var walletSeries = DocSeries.FindSerialSilently(voucherEntity.TableDetails, SeriesDocTypes.Wallets);
        if (walletSeries != null)
        {
            var walletrequest = new FindWalletsRequest();
            // Without a RootId option the search runs with an empty request; with one, it is
            // narrowed to this journal's doc id, serial value and the decoded root id.
            if (walletSeries.Options?.ContainsKey("RootId") ?? false)
            {
                var rootId = walletSeries.Options.FindDecodedValue("RootId").ToLong();

                walletrequest = new FindWalletsRequest
                {
                    DocId = DocTypes.GalmelioJournal.DocId, SerialValue = voucherEntity.SerialValue, RootId = rootId
                };
            }

            var walletResult = await walletManager.FindWalletsAsync(walletrequest);
            if (walletResult.HasErrors)
                return await walletResult.Fail();

            var wallets = walletResult.Data ?? new List<Wallet>();
            // Only SAVE creates wallets when none are found. The create call reuses the search
            // request, switches RootId to the voucher's owner and adds the journal doc type and
            // voucher date.
            if (!wallets.Any() && mode == "SAVE")
            {
                walletrequest.DocType = DocTypes.GalmelioJournal.DocType;
                walletrequest.RootId = voucherEntity.OwnerId;
                walletrequest.DocDate = voucherEntity.VoucherDate;
                var createResult = await walletManager.CreateWalletsAsync(walletrequest);
                if (createResult.HasErrors)
                    return await createResult.Fail();

                wallets = createResult.Data;
            }

            foreach (var walletRes in wallets)
            {
                // Each wallet's stored vouchers are fetched by the wallet's UniqueId. An error
                // stops the loop, and wallets updated earlier in the loop stay as written.
                var walletResponse = await voucherManager.GetWalletsByRootIdAsync(walletRes.UniqueId);
                if (walletResponse.HasErrors)
                    return await walletResponse.Fail();

                var voucherEntities = walletResponse.Data;
                // Removing before re-adding keeps a single copy on SAVE when the list already
                // holds an equal entity; REVERT leaves the voucher removed.
                voucherEntities.Remove(voucherEntity);

                if (mode == "SAVE")
                {
                    voucherEntities.Add(voucherEntity);
                    // The deactivation decision is made on the full updated list, with a flag set
                    // when this voucher's type is Sales.
                    walletRes.DeActivateIfNotEnabled(voucherEntities, voucherEntity.VoucherType == "Sales");
                }

                var voucherArray = await voucherEntities.SerializeAs<IEnumerable<VoucherEntity>>();
                // The updated list becomes the wallet's TableDetails, and the wallet JSON is
                // written to its row the same way StampJournal updates a template.
                walletRes.Extend(new {TableDetails = voucherArray});
                var jObject = await walletRes.SerializeAs<JObject>();
                var expObject = await jObject.DeSerializeAs<IDictionary<string, object>>().ConfigureAwait(false);
                // The request is parsed again from the JSON on each pass only to get the user id
                // and the connection for the update.
                var request = await response.JsonParseAs<ActionRequest>();
                var sql = new Update();
                sql.Database("transactdb");
                sql.Set(nameof(Template.ModifiedDate), CFields.Procedure(nameof(FunctionFactory.DateTime)));
                sql.Set(nameof(Template.ModifiedUserId), request.UserId());
                sql.Set(nameof(Template.Data), expObject.JsonSerialize());
                sql.Where(Filter.Equal("UniqueId", walletRes.UniqueId));
                if (expObject.ContainsKey("CurrencyId"))
                {
                    sql.Set("CurrencyId", expObject["CurrencyId"]);
                }
                if (expObject.ContainsKey("Signature"))
                {
                    sql.Set("Signature", expObject["Signature"]);
                }
                await sql.ExecuteAsync(request.ToConnection("transactdbconn"));
            }
        }

        var actionResponse = new ActionResponse(StatusCodes.Success);

        return actionResponse;
    }

    /// <summary>
    /// Lists the same action key that UniqueId returns.
    /// </summary>
    public List<UniqueKey> AppliedApps => new List<UniqueKey> {Actions.JournalEntry};
}
