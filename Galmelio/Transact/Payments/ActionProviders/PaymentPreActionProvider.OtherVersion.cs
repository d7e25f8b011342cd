/*
 * Prepares the data a payment form needs before a receipt, payout or refund is added, or before an
 * existing receivable, payable or refund is modified. ExecuteAsync branches on the inherited
 * _ActionSearchKey. Add keys validate a journal-type mapping, then gather ledgers, prefix and
 * postfix flags, and per-app series and stage data into a dynamic billview before a permission
 * check. Edit keys check permissions against the loaded document, load the journal with its
 * stages, due days and names, and draft a PaymentsRequest from its entries. Results return as a
 * FormActionResponse; unmatched modules or keys get NotAuthorized.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Grids;
using System.Dynamic;
using Unibase.Platform.Apps.Managers;
using Unibase.Helpers;
using Unibase.Platform.Core;
using Galmelio.Transact.Enums;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.States.Enums;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Enums;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Enums;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Templates.Infos;
using Galmelio.CRM.Places.Managers;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using JournalEntry = Galmelio.Transact.Accounting.Infos.JournalEntry;
using PermissionLevel = Unibase.Platform.Data.Enums.PermissionLevel;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class PaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Fixed values exposed through IFormActionProvider. None of them read request state, so
        /// they are the same for every call.
        /// </summary>
        public string ControllerClass => $"Galmelio.Transact.Providers.ActionProviders.Payments.PaymentPreActionProvider";

        public string FormActionName => "Paymentspre";

        public string Description => "Payment Pre ActionProvider";

        public UniqueKey UniqueId => Actions.PaymentsPreAction;

        public int ActionType => 1;

        /// <summary>
        /// The add cases and the edit case all write to one billview. The method reads inherited
        /// state (_ModuleId, _ActionSearchKey, _AppDoc, _LoginUserId, _BranchId, _OrgId and the
        /// maker and checker CRNs) and never assigns any of it, so results depend on how that state
        /// was set before the call.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // An ExpandoObject lets each branch attach only the members it needs, so the BillView
            // shape differs per action. Add cases carry ledgers, flags and InstalledApps, while
            // the edit case carries document details, stage names and, for linked documents,
            // Invoices.
            dynamic billview = new ExpandoObject();
            // Collects the AccountType parameter added by whichever add case runs; it reaches
            // billview only inside those cases.
            List<DocParameter> docParameters = new List<DocParameter>();
            // Stays 0 unless an add case sets it, so every series lookup on the edit path runs
            // with 0.
            long paymentSeriesSettingId = 0;
            // additionalAmount, totalPaymentAmount and paymentModeId are captured by the receipt
            // lambdas and change while those entries are projected.
            decimal additionalAmount = 0;
            decimal totalPaymentAmount = 0;
            int paymentModeId = 0;
            // Left unassigned here; each of the six drafting branches on the edit path assigns it
            // before the final form reads it.
            PaymentsRequest paymentData;

            // Only requests for the payments app are handled; any other module drops to the
            // NotAuthorized return at the end.
            if (_ModuleId == Actions.Payments.AppId)
            {
                // The three add keys are tested through enum names, while the switch below matches
                // the same names as string literals, so renaming an enum member would still pass
                // this test but land in the default case.
                if (this._ActionSearchKey == PaymentAction.ReceiptAdd.ToString() || this._ActionSearchKey == PaymentAction.PayOutAdd.ToString() || this._ActionSearchKey == PaymentAction.RefundAdd.ToString())
                {
                    SelectResponse responses;
                    // Fetched once with the action key and 0; every add case reads
                    // IsPrefixAvailable and IsPostfixAvailable from this response.
                    responses = await _PaymentManager.PaymentInitSetting(_ActionSearchKey, 0);
                    switch (_ActionSearchKey)
                    {
                        case "ReceiptAdd":
                            // Each add case fixes its own journal type id and series-setting id;
                            // here 5 and 20, with 5 also passed literally to the mapping check and
                            // the debit-ledger lookup.
                            long RJournalTypeId = 5;
                            paymentSeriesSettingId = 20;
                            // Only an IsSuccess of true continues; otherwise the case stores an
                            // error message and the method still returns a form.
                            var Validateres = await _LedgerManager.CheckJounalTypeMapValidation(5, "Receipt");
                            if (Validateres.IsSuccess == true)
                            {
                                // Credit accounts for the journal type; the first one's
                                // JournalTypeLabel later becomes the AccountType parameter, so the
                                // list must not be empty.
                                var result = await _CoreAccountingManager.ListCreditAccounts(RJournalTypeId);
                                billview.JournalTypeId = RJournalTypeId;
                                billview.CreditLedgers = result.Item;
                                SelectResponse<JournalType> response1;
                                // Only the first returned journal type supplies
                                // DebitAccountTypeName, so an empty result makes the index throw.
                                response1 = await _JournalManager.GetTypes(null, new int[] { 10, 9, 8, 6 });
                                billview.DebitAccountTypeName = response1.Items[0].JournalTypeName;
                                bool IsPrefixAvailable = responses.Data.GetBool("IsPrefixAvailable");
                                bool IsPostfixAvailable = responses.Data.GetBool("IsPostfixAvailable");
                                // An anonymous object holding the two flags; its member names come
                                // from the local variable names.
                                billview.PaymentInitSetting = new { IsPostfixAvailable, IsPrefixAvailable };
                                SelectResponse<List<InstalledApp>> rest;
                                // Lists installed apps filtered on IsPublished false; each one is
                                // enriched in the loop below.
                                rest = await _InstalledAppManager.Search(new SelectRequest() { Take = -1, Skip = 0, Filters = new { IsPublished = false }.Serialize() });
                                List<InstalledApp> InstalledApps = new List<InstalledApp>();
                                // Each app costs five awaited lookups, run one after another. With
                                // four apps, the loop makes twenty calls before the form is built.
                                foreach (var item in rest.Items)
                                {
                                    long moduleId = item.ModuleId;
                                    var stageRes = await _StageManager.ListStagesByModuleId(moduleId);
                                    // Series settings and stages are read through Items[0], so
                                    // each app needs at least one of each or the indexer throws.
                                    var paymentSettings = await _PaymentManager.SearchSeriesSettings(paymentSeriesSettingId, moduleId);
                                    var modulename = await _AppManager.Get(moduleId);
                                    var seriesResponse = await _InstalledAppManager.ListSeriesById(paymentSeriesSettingId, moduleId);
                                    var seriescodeRes = await _SeriesManager.GetValue(paymentSeriesSettingId, moduleId);
                                    // The InstalledApp objects from the search are changed in
                                    // place and then collected into a new list.
                                    item.ModuleName = modulename.AppName;
                                    item.IsReceivable = paymentSettings.Items[0].IsReceivable;
                                    item.IsPayable = paymentSettings.Items[0].IsPayable;
                                    item.IsExpense = paymentSettings.Items[0].IsExpense;
                                    item.IsInflow = paymentSettings.Items[0].IsInflow;
                                    item.IsPurchase = paymentSettings.Items[0].IsPurchase;
                                    item.IsOutflow = paymentSettings.Items[0].IsOutflow;
                                    // SeriesCode takes the Field value from the series manager,
                                    // and SeriesFeild takes the plain text of the app's series
                                    // list.
                                    item.SeriesCode = seriescodeRes.GetString("Field");
                                    item.SeriesFeild = seriesResponse.PlainText;
                                    // Only the first stage's id and name are kept, as an anonymous
                                    // object.
                                    item.Stages = new { stageRes.Items[0].StageId, stageRes.Items[0].StageName };
                                    InstalledApps.Add(item);
                                }
                                billview.InstalledApps = InstalledApps;
                                SelectResponse<Ledger> response2;
                                response2 = await _LedgerManager.ListDebitLedgersByJournalType(5);
                                billview.DebitLedgers = response2.Items;
                                // AccountType is the first credit account's label, passed to the
                                // form as a document parameter.
                                DocParameter JournalTypeName = new DocParameter() { Parameter = "AccountType", Value = result.Item[0].JournalTypeLabel };
                                docParameters.Add(JournalTypeName);
                                billview.DocParameters = docParameters;
                                // Default levels of 10 for both; only this add case sets a
                                // default, and any permission row found below overwrites it.
                                billview.Levels = new { select = 10, modify = 10 };
                                SelectResponse<List<AppPermission>> res;
                                // Looks up app permissions for the current user and view. An add
                                // passes DocId 0 with OptionType 0, while the edit path also
                                // passes the document's contact, branch and id.
                                res = await _AppPermissionManager.Search(new SelectRequest { Filters = new { AppId = this._ModuleId, AppEParameter = new { ContextId = this._LoginUserId, ModuleId = this._ModuleId, ViewName = this._ActionSearchKey, ActionContactId = this._LoginUserId, AdditionalParameters = new { AppDoc = new { DocId = new { Value = 0, OptionType = 0 } } } } } });
                                // Viewing is allowed unless a permission row denies it, so when
                                // the search returns no rows the check passes.
                                bool IsPermissionView = true;
                                if (res.TotalItems > 0)
                                {
                                    // Levels is overwritten on each pass and ends up holding the
                                    // last row's pair, while IsPermissionView stays false once any
                                    // row fails. Example: a first row with None and a second with
                                    // a wider level leave the view denied but report the wider
                                    // level.
                                    foreach (var permission in res.Items)
                                    {
                                        // Permission keys are built from the form name: a FormName
                                        // of Payments gives Forms.Payments.Page.Select and
                                        // Forms.Payments.Page.Modify.
                                        var SelectLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Select" });
                                        var ModifyLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Modify" });
                                        // A select level denies viewing when it is None, when it
                                        // is Team, or when it is Self and the logged-in user is
                                        // not the document's contact; any other level allows it.
                                        if (SelectLevel == PermissionLevel.None || (SelectLevel == PermissionLevel.Self && this._LoginUserId != this._AppDoc.ContactId) || (SelectLevel == PermissionLevel.Team))
                                        {
                                            IsPermissionView = false;
                                        }
                                        billview.Levels = new { select = SelectLevel, modify = ModifyLevel };
                                    }
                                }
                                // The decision comes only after all data is gathered, so a denied
                                // request still costs every lookup above.
                                if (!IsPermissionView)
                                {
                                    // A denied view returns NotAuthorized at once, and none of the
                                    // gathered billview data is sent.
                                    return new ActionResponse<FormActionResponse>(new ActionError(UnibaseNextKey.NotAuthorized));
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // The failed mapping check leaves billview with only this message;
                                // break then falls through to building and returning the form.
                                billview.ErrorMessage = "Journal Type Mapping not found for Receipt";
                                break;
                            }
                        // Same steps as the receipt case, with journal type 6 and series setting
                        // 16. DebitAccountTypeName is taken from GetTypes with 7, and
                        // JournalTypeName is set to Expense only in this case.
                        case "PayOutAdd":
                            long PJournalTypeId = 6;
                            paymentSeriesSettingId = 16;
                            var Validate = await _LedgerManager.CheckJounalTypeMapValidation(6, "PayOut");
                            if (Validate.IsSuccess == true)
                            {
                                SelectResponse resp;
                                var result1 = await _CoreAccountingManager.ListCreditAccounts(PJournalTypeId);
                                billview.JournalTypeId = PJournalTypeId;
                                var ccDefaultDebitLedgers = await _LedgerManager.ListDebitLedgersByJournalType(6);
                                billview.CreditLedgers = result1.Item;
                                billview.JournalTypeName = "Expense";
                                SelectResponse<JournalType> response1;
                                response1 = await _JournalManager.GetTypes(null, new int[] { 7 });
                                billview.DebitAccountTypeName = response1.Items[0].JournalTypeName;
                                resp = await _PaymentManager.PaymentInitSetting("PayOutAdd", 0);
                                bool IsPrefixAvailable = responses.Data.GetBool("IsPrefixAvailable");
                                bool IsPostfixAvailable = responses.Data.GetBool("IsPostfixAvailable");
                                billview.PaymentInitSetting = new { IsPostfixAvailable, IsPrefixAvailable };
                                SelectResponse<Ledger> response2;
                                response2 = await _LedgerManager.ListDebitLedgersByJournalType(6);
                                billview.DebitLedgers = response2.Items;
                                DocParameter JournalTypeName = new DocParameter() { Parameter = "AccountType", Value = result1.Item[0].JournalTypeLabel };
                                docParameters.Add(JournalTypeName);
                                billview.DocParameters = docParameters;
                                SelectResponse<List<InstalledApp>> rest;
                                rest = await _InstalledAppManager.Search(new SelectRequest() { Take = -1, Skip = 0, Filters = new { IsPublished = false }.Serialize() });
                                List<InstalledApp> InstalledApps = new List<InstalledApp>();
                                // Same enrichment loop as the receipt case, with the same need for
                                // one series setting and one stage per app.
                                foreach (var item in rest.Items)
                                {
                                    long moduleId = item.ModuleId;
                                    var stageRes = await _StageManager.ListStagesByModuleId(moduleId);
                                    var paymentSettings = await _PaymentManager.SearchSeriesSettings(paymentSeriesSettingId, moduleId);
                                    var modulename = await _AppManager.Get(moduleId);
                                    // Here the series lookups pass fixed ids, 8 for the series
                                    // list and 16 for the series code, rather than reading
                                    // paymentSeriesSettingId.
                                    var seriesResponse = await _InstalledAppManager.ListSeriesById(8, moduleId);
                                    var seriescodeRes = await _SeriesManager.GetValue(16, moduleId);
                                    item.ModuleName = modulename.AppName;
                                    item.IsReceivable = paymentSettings.Items[0].IsReceivable;
                                    item.IsPayable = paymentSettings.Items[0].IsPayable;
                                    item.IsExpense = paymentSettings.Items[0].IsExpense;
                                    item.IsInflow = paymentSettings.Items[0].IsInflow;
                                    item.IsPurchase = paymentSettings.Items[0].IsPurchase;
                                    item.IsOutflow = paymentSettings.Items[0].IsOutflow;
                                    item.SeriesCode = seriescodeRes.GetString("Field");
                                    item.SeriesFeild = seriesResponse.PlainText;
                                    item.Stages = new { stageRes.Items[0].StageId, stageRes.Items[0].StageName };
                                    InstalledApps.Add(item);
                                }
                                billview.InstalledApps = InstalledApps;
                                SelectResponse<List<AppPermission>> res;
                                // Same permission search and rule as the receipt case. Because
                                // this case sets no default, Levels stays unset when no rows come
                                // back.
                                res = await _AppPermissionManager.Search(new SelectRequest { Filters = new { AppId = this._ModuleId, AppEParameter = new { ContextId = this._LoginUserId, ModuleId = this._ModuleId, ViewName = this._ActionSearchKey, ActionContactId = this._LoginUserId, AdditionalParameters = new { AppDoc = new { DocId = new { Value = 0, OptionType = 0 } } } } } });
                                bool IsPermissionView = true;
                                if (res.TotalItems > 0)
                                {
                                    foreach (var permission in res.Items)
                                    {
                                        var SelectLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Select" });
                                        var ModifyLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Modify" });
                                        if (SelectLevel == PermissionLevel.None || (SelectLevel == PermissionLevel.Self && this._LoginUserId != this._AppDoc.ContactId) || (SelectLevel == PermissionLevel.Team))
                                        {
                                            IsPermissionView = false;
                                        }
                                        billview.Levels = new { select = SelectLevel, modify = ModifyLevel };
                                    }
                                }
                                if (!IsPermissionView)
                                {
                                    return new ActionResponse<FormActionResponse>(new ActionError(UnibaseNextKey.NotAuthorized));
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                billview.ErrorMessage = "Journal Type Mapping not found for PayOut";
                                break;
                            }
                        // Refund case: journal type 7 and series setting 22, with
                        // DebitAccountTypeName taken from the first type returned for 6, 8 and 10.
                        case "RefundAdd":
                            long RefJournalTypeId = 7;
                            paymentSeriesSettingId = 22;
                            var ValidateRes = await _LedgerManager.CheckJounalTypeMapValidation(7, "Refund");
                            if (ValidateRes.IsSuccess == true)
                            {
                                SelectResponse response;
                                var result1 = await _CoreAccountingManager.ListCreditAccounts(RefJournalTypeId);
                                // Seeds the form with a single empty JournalEntry, which only this
                                // add case does.
                                var _JournalEntries = new List<JournalEntry>();
                                JournalEntry journalEntry = new JournalEntry();
                                _JournalEntries.Add(journalEntry);
                                billview.JournalEntries = _JournalEntries;
                                SelectResponse<JournalType> response1;
                                response1 = await _JournalManager.GetTypes(null, new int[] { 6, 8, 10 });
                                billview.DebitAccountTypeName = response1.Items[0].JournalTypeName;
                                billview.JournalTypeId = RefJournalTypeId;
                                billview.CreditLedgers = result1.Item;
                                response = await _PaymentManager.PaymentInitSetting("RefundAdd", 0);
                                bool IsPrefixAvailable = responses.Data.GetBool("IsPrefixAvailable");
                                bool IsPostfixAvailable = responses.Data.GetBool("IsPostfixAvailable");
                                billview.PaymentInitSetting = new { IsPostfixAvailable, IsPrefixAvailable };
                                SelectResponse<Ledger> response2;
                                response2 = await _LedgerManager.ListDebitLedgersByJournalType(7);
                                // Debit ledgers here come from journal type 7, matching the credit
                                // accounts above.
                                billview.DebitLedgers = response2.Items;
                                DocParameter JournalTypeName = new DocParameter() { Parameter = "AccountType", Value = result1.Item[0].JournalTypeLabel };
                                docParameters.Add(JournalTypeName);
                                billview.DocParameters = docParameters;
                                SelectResponse<List<InstalledApp>> rest;
                                rest = await _InstalledAppManager.Search(new SelectRequest() { Take = -1, Skip = 0, Filters = new { IsPublished = false }.Serialize() });
                                List<InstalledApp> InstalledApps = new List<InstalledApp>();
                                // Enrichment loop identical to the receipt case, using
                                // paymentSeriesSettingId of 22 for both series lookups.
                                foreach (var item in rest.Items)
                                {
                                    long moduleId = item.ModuleId;
                                    var stageRes = await _StageManager.ListStagesByModuleId(moduleId);
                                    var paymentSettings = await _PaymentManager.SearchSeriesSettings(paymentSeriesSettingId, moduleId);
                                    var modulename = await _AppManager.Get(moduleId);
                                    var seriesResponse = await _InstalledAppManager.ListSeriesById(paymentSeriesSettingId, moduleId);
                                    var seriescodeRes = await _SeriesManager.GetValue(paymentSeriesSettingId, moduleId);
                                    item.ModuleName = modulename.AppName;
                                    item.IsReceivable = paymentSettings.Items[0].IsReceivable;
                                    item.IsPayable = paymentSettings.Items[0].IsPayable;
                                    item.IsExpense = paymentSettings.Items[0].IsExpense;
                                    item.IsInflow = paymentSettings.Items[0].IsInflow;
                                    item.IsPurchase = paymentSettings.Items[0].IsPurchase;
                                    item.IsOutflow = paymentSettings.Items[0].IsOutflow;
                                    item.SeriesCode = seriescodeRes.GetString("Field");
                                    item.SeriesFeild = seriesResponse.PlainText;
                                    item.Stages = new { stageRes.Items[0].StageId, stageRes.Items[0].StageName };
                                    InstalledApps.Add(item);
                                }
                                billview.InstalledApps = InstalledApps;
                                SelectResponse<List<AppPermission>> res;
                                // Permission search and check match the other add cases, with no
                                // default Levels beforehand.
                                res = await _AppPermissionManager.Search(new SelectRequest { Filters = new { AppId = this._ModuleId, AppEParameter = new { ContextId = this._LoginUserId, ModuleId = this._ModuleId, ViewName = this._ActionSearchKey, ActionContactId = this._LoginUserId, AdditionalParameters = new { AppDoc = new { DocId = new { Value = 0, OptionType = 0 } } } } } });
                                bool IsPermissionView = true;
                                if (res.TotalItems > 0)
                                {
                                    foreach (var permission in res.Items)
                                    {
                                        var SelectLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Select" });
                                        var ModifyLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Modify" });
                                        if (SelectLevel == PermissionLevel.None || (SelectLevel == PermissionLevel.Self && this._LoginUserId != this._AppDoc.ContactId) || (SelectLevel == PermissionLevel.Team))
                                        {
                                            IsPermissionView = false;
                                        }
                                        billview.Levels = new { select = SelectLevel, modify = ModifyLevel };
                                    }
                                }
                                if (!IsPermissionView)
                                {
                                    return new ActionResponse<FormActionResponse>(new ActionError(UnibaseNextKey.NotAuthorized));
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                billview.ErrorMessage = "Journal Type Mapping not found for refund";
                                break;
                            }
                        // A key that matches none of the literals returns a form with an empty
                        // billview.
                        default:
                            break;
                    }
                    // Every add case that did not return early reaches here. Form carries the
                    // billview and the action key as ProcessName.
                    var addFormActionResponse = new FormActionResponse();
                    addFormActionResponse.Form = new
                    {
                        BillView = billview,
                        ProcessName = this._ActionSearchKey
                    };
                    return new ActionResponse<FormActionResponse>(addFormActionResponse);
                }
                else
                {
                    // Edit keys are ReceivableEdit and PayableEdit through enum names, and
                    // RefundModify as a literal. Any other key in the payments app falls out to
                    // NotAuthorized.
                    if (this._ActionSearchKey == PaymentAction.ReceivableEdit.ToString() || this._ActionSearchKey == PaymentAction.PayableEdit.ToString() || this._ActionSearchKey == "RefundModify")
                    {

                        SelectResponse<List<AppPermission>> resp;
                        // The whole incoming document is sent back to the form as appDoc.
                        billview.appDoc = this._AppDoc;
                        // Unlike the add cases, the permission search carries the document's
                        // contact, branch and id.
                        resp = await _AppPermissionManager.Search(new SelectRequest { Filters = new { AppId = this._ModuleId, AppEParameter = new { ContextId = this._LoginUserId, ModuleId = this._ModuleId, ViewName = this._ActionSearchKey, ActionContactId = this._LoginUserId, AdditionalParameters = new { AppDoc = new { ContactId = this._AppDoc.ContactId, BranchId = this._AppDoc.BranchId, DocId = new { Value = this._AppDoc.DocId, OptionType = 0 } } } } } });
                        bool IsPermissionView = true;
                        // Both flags start true and are cleared by the same None, Team or Self
                        // rule. Only the select result rejects the request below.
                        bool IsPermissionEdit = true;
                        if (resp.TotalItems > 0)
                        {
                            foreach (var permission in resp.Items)
                            {
                                var SelectLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Select" });
                                var ModifyLevel = await _PermissionManager.GetFormPermission(new UniqueKey { UniqueCode = $"Forms.{permission.FormName}.Page.Modify" });
                                if (SelectLevel == PermissionLevel.None || (SelectLevel == PermissionLevel.Self && this._LoginUserId != this._AppDoc.ContactId) || (SelectLevel == PermissionLevel.Team))
                                {
                                    IsPermissionView = false;
                                }
                                if (ModifyLevel == PermissionLevel.None || (ModifyLevel == PermissionLevel.Self && this._LoginUserId != this._AppDoc.ContactId) || (ModifyLevel == PermissionLevel.Team))
                                {
                                    IsPermissionEdit = false;
                                }
                                // As in the add cases, the form receives the last row's levels.
                                billview.Levels = new { select = SelectLevel, modify = ModifyLevel };
                            }
                        }
                        if (!IsPermissionView)
                        {
                            return new ActionResponse<FormActionResponse>(new ActionError(UnibaseNextKey.NotAuthorized));
                        };
                        SelectResponse<Journal> response;
                        // Loads the journal for this module and document id; the rest of the path
                        // depends on response.Item.
                        response = await _JournalManager.Get(_ModuleId, _AppDoc.DocId);
                        // A missing journal or a reported exception is returned as is, wrapped in
                        // the action response, before anything reads Item.
                        if (response.Item == null || response.Exception != null)
                        {
                            return new ActionResponse<FormActionResponse>(response);
                        }
                        // A single-condition AND expression on JournalId, passed to
                        // ListAdditionalData below.
                        var Filter1 = new Unibase.Data.Expressions.Exp("AND", new Unibase.Data.Expressions.Cnd("JournalId", "=", response.Item.JournalId), null, null);
                        var getstageIds = await _StageManager.Search(new SelectRequest { Filters = new { JournalId = response.Item.JournalId } });
                        // StageId arrives as strings and is parsed one by one, so {"3","7"}
                        // becomes [3, 7]. A non-numeric value makes int.Parse throw, as does a
                        // non-numeric StageCategoryName on the next call.
                        int[] int_Array = Array.ConvertAll(getstageIds.Item.StageId, int.Parse);
                        var getstagename = await _StageManager.GetStatusByCategories(int.Parse(getstageIds.Item.StageCategoryName), int_Array);
                        // The statuses for those stage ids go to the form as
                        // billview.getstagename.
                        billview.getstagename = getstagename.Items;
                        // Both branches subtract the current time from DueDate in days, so the
                        // sign shows the side. A due date three days ahead gives about 3.0, and
                        // one two days past gives about -2.0; only the label differs.
                        if (response.Item.DueDate > DateTime.Now)
                        {
                            billview.ddtext = "Upcoming Payment Report";
                            billview.DueDay = (response.Item.DueDate - DateTime.UtcNow).TotalDays;
                        }
                        else
                        {
                            billview.ddtext = "No Of Days OverDue";
                            billview.DueDay = (response.Item.DueDate - DateTime.UtcNow).TotalDays;
                        }
                        // Extra data for the journal, narrowed by Filter1, is sent to the form as
                        // billview.results.
                        var result = await _CoreAccountingManager.ListAdditionalData(response.Item, Filter1, new SelectRequest() { });
                        billview.Info = response.Item;
                        // InfoId and the doctypeid for Receipt, Payment and Refund documents share
                        // the value 55; any other DocumentType gets 0.
                        billview.InfoId = 55;
                        billview.DocumentType = response.Item.DocumentType;
                        if (response.Item.DocumentType == "Receipt")
                        {
                            billview.doctypeid = 55;
                        }
                        else if (response.Item.DocumentType == "Payment")
                        {
                            billview.doctypeid = 55;
                        }
                        else if (response.Item.DocumentType == "Refund")
                        {
                            billview.doctypeid = 55;
                        }
                        else
                        {
                            billview.doctypeid = 0;
                        }
                        billview.results = result;
                        if (response.Item != null && response.Exception == null)
                        {
                            SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalAlloc>> jourallocres;
                            // Allocations are searched by journal id and type, and the first
                            // allocation's ContactId is preferred over the journal's own. Example:
                            // allocations for contact 42 on a journal for contact 17 give 42; no
                            // allocations give 17.
                            jourallocres = await _JournalManager.SearchAlloc(new SelectRequest { Filters = new { JournalId = response.Item.JournalId, JournalTypeId = response.Item.JournalTypeId } });
                            long ContactId;

                            if (jourallocres.Items.Count > 0)
                            {
                                ContactId = jourallocres.Items[0].ContactId;
                            }
                            else
                            {
                                ContactId = response.Item.ContactId;
                            }

                            SelectResponse<JournalType> response1;
                            // Reads the journal's own type. Its JournalTypeName chooses the
                            // Receipt, Payment or other branch and the init settings below.
                            response1 = await _JournalManager.GetTypes(response.Item.JournalTypeId, null);
                            SelectResponse<OrgContact> orgcontact;
                            // AccountName comes from this contact search, and each drafted request
                            // takes ContactId from its Items[0], so the search must find the
                            // contact.
                            orgcontact = await _OrgContactManager.Search(new SelectRequest { Filters = new { ContactId = ContactId } });
                            SelectResponse<OrgContact> orgcontact1;
                            // The branch is looked up as a contact whose ContactId equals the
                            // journal's BranchId.
                            orgcontact1 = await _BranchManager.Search(new SelectRequest { Filters = new { ContactId = response.Item.BranchId } });
                            // Names are joined as first name, a space and last name.
                            var Branchname = orgcontact1.Item.FirstName + ' ' + orgcontact1.Item.LastName;
                            if (Branchname == "" || Branchname == null)
                            {
                                var orgName = await _OrgContactManager.Get(response.Item.BranchId);
                                Branchname = orgName.FirstName + ' ' + orgName.LastName;
                            }
                            else
                            {
                                Branchname = orgcontact1.Item.FirstName + ' ' + orgcontact1.Item.LastName;

                            }
                            billview.DocumentNumber = response.Item.DocNo;
                            // DocDate is formatted with the current culture's short date pattern.
                            billview.DocumentDate = response.Item.DocDate.ToShortDateString();
                            billview.Amount = response.Item.TransactionAmount;
                            billview.BranchName = Branchname;
                            billview.AccountName = orgcontact.Item.FirstName + ' ' + orgcontact.Item.LastName;
                            billview.JournalTypeLabel = response1.Item.JournalTypeLabel;
                            // Same per-app enrichment as the add cases, but paymentSeriesSettingId
                            // is still 0 here, and the series code comes from the journal's
                            // SeriesId.
                            SelectResponse<System.Collections.Generic.List<InstalledApp>> rest;
                            rest = await _InstalledAppManager.Search(new SelectRequest() { Take = -1, Skip = 0, Filters = new { IsPublished = false }.Serialize() });
                            List<InstalledApp> InstalledApps = new List<InstalledApp>();
                            foreach (var items in rest.Items)
                            {
                                long moduleId = items.ModuleId;
                                var stageRes = await _StageManager.ListStagesByModuleId(moduleId);
                                var paymentSettings = await _PaymentManager.SearchSeriesSettings(paymentSeriesSettingId, moduleId);
                                
                                var modulename = await _AppManager.Get(moduleId);
                                var seriesResponse = await _InstalledAppManager.ListSeriesById(paymentSeriesSettingId, moduleId);
                                var seriescodeRes = await _SeriesManager.GetValue(response.Item.SeriesId, moduleId);
                                items.ModuleName = modulename.AppName;
                                items.IsReceivable = paymentSettings.Items[0].IsReceivable;
                                items.IsPayable = paymentSettings.Items[0].IsPayable;
                                items.IsExpense = paymentSettings.Items[0].IsExpense;
                                items.IsInflow = paymentSettings.Items[0].IsInflow;
                                items.IsPurchase = paymentSettings.Items[0].IsPurchase;
                                items.IsOutflow = paymentSettings.Items[0].IsOutflow;
                                items.SeriesCode = seriescodeRes.GetString("Field");
                                items.SeriesFeild = seriesResponse.PlainText;
                                items.Stages = new { stageRes.Items[0].StageId, stageRes.Items[0].StageName };
                                InstalledApps.Add(items);
                            }
                            SelectResponse resr;
                            // Init settings are fetched by journal type name, not by action key as
                            // in the add cases.
                            resr = await _PaymentManager.PaymentInitSetting(response1.Item.JournalTypeName, 0);
                            bool IsPrefixAvailable = resr.Data.GetBool("IsPrefixAvailable");
                            bool IsPostfixAvailable = resr.Data.GetBool("IsPostfixAvailable");
                            // Receipt journals look for an entry linked to a receivable invoice;
                            // without one, the draft request carries no allocation.
                            if (response1.Item.JournalTypeName == "Receipt")
                            {
                                // Find returns null when no entry carries that DocKeyDescr, which
                                // selects the unlinked branch.
                                var getApps = response.Items.Find(x => x.DocKeyDescr == "Apps.ReceivableInvioces");
                                if (getApps != null)
                                {
                                    // The linked invoice journal and its contact are read through
                                    // .Result, blocking until each call finishes.
                                    var getJournal = _JournalManager.Get(getApps.DocId).Result;
                                    OrgContact getOrgContact = _OrgContactManager.Get(getJournal.ContactId).Result;
                                    // ContactId is written into the incoming request's query
                                    // string, and actionRequest becomes the same object. The
                                    // receivable search is then scoped by that contact, and the
                                    // caller's request keeps the value.
                                    request.QueryString.Set("ContactId", getOrgContact.ContactId);
                                    ActionRequest actionRequest = new ActionRequest();
                                    actionRequest = request;
                                    var res = await _PaymentManager.ReceivableSearch(actionRequest);
                                    // Invoices keeps only rows whose TransactionTypeCode is the
                                    // receivable invoice code.
                                    billview.Invoices = res.Items.Where(m => m.TransactionTypeCode == "Apps.ReceivableInvioces").ToList();
                                    // ContactId and DocumentType on billview are overwritten with
                                    // the invoice contact and the journal type name.
                                    billview.ContactId = getOrgContact.ContactId;
                                    billview.DocumentType = response1.Item.JournalTypeName;
                                    billview.PaymentMode = paymentModes();
                                    // A linked receipt replaces the due-day label and count set
                                    // earlier with Partial Payment and 0.
                                    billview.ddtext = "Partial Payment";
                                    billview.DueDay = 0;
                                    // The allocation amount is the first matching row's
                                    // AdditionalAmount, so at least one matching row must exist or
                                    // the indexer throws.
                                    additionalAmount = System.Convert.ToDecimal(res.Items.Where(m => m.TransactionTypeCode == "Apps.ReceivableInvioces").ToList()[0].AdditionalAmount);
                                    // flag is written inside the lambda below and ends up holding
                                    // the last problem found across all entries.
                                    int flag = 0;
                                    // Object initializer members run in order. The JournalEntries
                                    // lambda runs during ToList, before JournalAlloc and Amount
                                    // are evaluated, so those members see the paymentModeId left
                                    // by the last entry and the summed totalPaymentAmount.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            // Enum.Parse maps the mode name to a PaymentMode and
                                            // throws ArgumentException for a name with no matching
                                            // member.
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = x.PaymentAmount;
                                            // The request Amount is the sum of all entry amounts.
                                            totalPaymentAmount += x.PaymentAmount;
                                            paymentModeId = x.PaymentModeId;
                                            // A zero amount sets PayIsZero; a later cheque check
                                            // on this or a following entry can overwrite it.
                                            if (x.PaymentAmount == decimal.Zero)
                                            {
                                                flag = (int)CashError.PayIsZero;
                                            }
                                            if (x.PaymentModeId == (int)PaymentMode.Cheque)
                                            {
                                                // For cheques the date is converted in place; when
                                                // its text form is empty, the current local time
                                                // takes its place.
                                                x.ChequeDate = Convert.ToDateTime(x.ChequeDate);
                                                if (x.ChequeDate.ToString() == "")
                                                {
                                                    DateTime currentdate = DateTime.Now;
                                                    x.ChequeDate = Convert.ToDateTime(currentdate);
                                                }
                                                  
                                                x.ChequeNo = x.ChequeNo;
                                                x.BankBranch = x.BankBranch;
                                                // BankName is converted to a number for BankId. Text
                                                // that is not a number makes Convert throw, and a
                                                // result of 0 is reported as BankNotPresent.
                                                x.BankId =Convert.ToInt64(x.BankName);
                                                // Cheque checks stop at the first failure, in this
                                                // order: missing cheque number, BankId of 0, empty
                                                // bank branch.
                                                if (x.ChequeNo.ToString()=="")
                                                {
                                                    flag = (int)CashError.ChequeNotFound;
                                                }
                                                else if(x.BankId==0)
                                                {
                                                    flag = (int)CashError.BankNotPresent;
                                                }
                                                else if (x.BankBranch.ToString() == "")
                                                {
                                                    flag = (int)CashError.BranchNotFound;
                                                }
                                            }
                                            // The projected entries are the same objects held in
                                            // response.Items, so their new PaymentModeId values
                                            // also reach the form through Response.
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>()
                                        { new JournalAlloc { AllocTypeId = (int)AllocType.Invoice, ContactId = getOrgContact.ContactId, BranchId = this._BranchId, OrgId = this._OrgId, IsMultiAlloc = false, DocNo = getJournal.DocNo, DocDate = getJournal.DocDate, FlowTypeId = (int)getJournal.FlowTypeId, PaymentModeId = paymentModeId, LedgerId = getJournal.DebitLedgerId, SubLedgerId = getJournal.DebitSubLedgerId, Amount = additionalAmount, Invoice = new JournalAlloc() } },
                                        ReferenceDocId = getApps.DocId,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.ReceiptAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = getJournal.DueDate,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = true,
                                        Amount = totalPaymentAmount,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                }
                                else
                                {
                                    // An unlinked receipt still sums every entry into Amount but
                                    // leaves JournalAlloc empty, ReferenceDocId at 0 and DueDate
                                    // at the current UTC time. Example: entries of 100 and 250
                                    // give an Amount of 350.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = x.PaymentAmount;
                                            totalPaymentAmount += x.PaymentAmount;
                                            paymentModeId = x.PaymentModeId;
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>(),
                                        ReferenceDocId = 0,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.ReceiptAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = DateTime.UtcNow,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = true,
                                        Amount = totalPaymentAmount,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                }
                            }
                            else if (response1.Item.JournalTypeName == "Payment")
                            {
                                // Payment journals look for a payable invoice link instead.
                                var getApps = response.Items.Find(x => x.DocKeyDescr == "Apps.PayableInvoices");

                                if (getApps != null)
                                {
                                    var getJournal = _JournalManager.Get(getApps.DocId).Result;

                                    OrgContact getOrgContact = _OrgContactManager.Get(getJournal.ContactId).Result;
                                    request.QueryString.Set("ContactId", getOrgContact.ContactId);
                                    ActionRequest actionRequest = new ActionRequest();
                                    actionRequest = request;
                                    // The same query-string scoping applies to the payable search.
                                    var res = await _PaymentManager.PayableSearch(actionRequest);

                                    billview.ContactId = getOrgContact.ContactId;
                                    billview.DocumentType = response1.Item.JournalTypeName;
                                    billview.PaymentMode = paymentModes();
                                    // Entry amounts are not summed here. Both the allocation and
                                    // the request Amount take the first returned payable row's
                                    // AdditionalAmount, while the allocation's mode and credit
                                    // ledger come from the linked journal.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            // Entries here only get their PaymentModeId; the
                                            // shared totals captured by the receipt lambdas are
                                            // left untouched.
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = x.PaymentAmount;
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>()
                                        { new JournalAlloc { AllocTypeId = (int)AllocType.Invoice, ContactId = getOrgContact.ContactId, BranchId = this._BranchId, OrgId = this._OrgId, IsMultiAlloc = false, DocNo = getJournal.DocNo, DocDate = getJournal.DocDate, FlowTypeId = (int)getJournal.FlowTypeId, PaymentModeId = (int)getJournal.PaymentModeId, LedgerId = getJournal.CreditLedgerId, SubLedgerId = getJournal.CreditSubLedgerId, Amount = res.Items[0].AdditionalAmount, Invoice = new JournalAlloc() } },
                                        ReferenceDocId = getApps.DocId,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.PayOutAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = getJournal.DueDate,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = true,
                                        Amount = res.Items[0].AdditionalAmount,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                    // Invoices is filtered after the draft is built and keeps only
                                    // payable invoice rows.
                                    billview.Invoices = res.Items.Where(m => m.TransactionTypeCode == "Apps.PayableInvoices").ToList();
                                }
                                else
                                {
                                    // Without a link, the payment draft has an Amount of 0, no
                                    // allocation and IsMultiAlloc false.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = x.PaymentAmount;
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>(),
                                        ReferenceDocId= 0,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.PayOutAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = DateTime.UtcNow,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = false,
                                        Amount = 0,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                }

                            }
                            else
                            {

                                // Every journal type other than Receipt or Payment goes through
                                // this refund drafting, which also looks for a payable invoice
                                // link.
                                var getApps = response.Items.Find(x => x.DocKeyDescr == "Apps.PayableInvoices");
                                if (getApps != null)
                                {
                                    var getJournal = _JournalManager.Get(getApps.DocId).Result;
                                    OrgContact getOrgContact = _OrgContactManager.Get(getJournal.ContactId).Result;
                                    request.QueryString.Set("ContactId", getOrgContact.ContactId);
                                    ActionRequest actionRequest = new ActionRequest();
                                    actionRequest = request;
                                    var res = await _PaymentManager.PayableSearch(actionRequest);
                                    billview.ContactId = getOrgContact.ContactId;
                                    billview.DocumentType = response1.Item.JournalTypeName;
                                    billview.PaymentMode = paymentModes();
                                    // A linked refund allocates as a credit note with mode NonCash
                                    // against the linked journal's credit ledger. It uses the
                                    // first payable row's AdditionalAmount as both the allocation
                                    // and the request amount.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            // Linked refund entries keep their amounts as stored,
                                            // without Math.Abs.
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = x.PaymentAmount;
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>()
                                        { new JournalAlloc { AllocTypeId = (int)AllocType.CreditNote, ContactId = getOrgContact.ContactId, BranchId = this._BranchId, OrgId = this._OrgId, IsMultiAlloc = false, DocNo = getJournal.DocNo, DocDate = getJournal.DocDate, FlowTypeId = (int)getJournal.FlowTypeId, PaymentModeId = (int)PaymentMode.NonCash, LedgerId = getJournal.CreditLedgerId, SubLedgerId = getJournal.CreditSubLedgerId, Amount = res.Items[0].AdditionalAmount, Invoice = new JournalAlloc() } },
                                        ReferenceDocId = getApps.DocId,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.RefundAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = DateTime.UtcNow,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = true,
                                        Amount = res.Items[0].AdditionalAmount,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                }
                                else
                                {
                                    // An unlinked refund stores each entry amount as its absolute
                                    // value, so -250 becomes 250, while Amount stays 0.
                                    paymentData = new PaymentsRequest
                                    {
                                        JournalEntries = response.Items.Select(x =>
                                        {
                                            x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PaymentModeName.ToString());
                                            x.PaymentAmount = Math.Abs(x.PaymentAmount);
                                            return x;
                                        }).ToList(),
                                        JournalAlloc = new List<JournalAlloc>(),
                                        ReferenceDocId = 0,
                                        BranchId = this._BranchId,
                                        OrgId = this._OrgId,
                                        JournalId = 0,
                                        PaymentType = PaymentType.RefundAdd,
                                        JournalTypeId = response1.Item.JournalTypeId,
                                        DueDate = DateTime.UtcNow,
                                        ContactId = orgcontact.Items[0].ContactId,
                                        IsMultiAlloc = false,
                                        Amount = 0,
                                        TaxAmount = 0,
                                        CheckerCRN = _CheckerCRN,
                                        CheckerRemarks = string.Empty,
                                        MakerCRN = _MakerCRN
                                    };
                                }
                            }
                            // These are set once, for all three journal-type branches, after
                            // paymentData is drafted.
                            billview.PaymentInitSetting = new { IsPostfixAvailable, IsPrefixAvailable };
                            billview.InstalledApps = InstalledApps;
                            var formActionResponse = new FormActionResponse();
                            // Besides the billview, the edit form carries the draft request as
                            // AccountItems and the raw journal response as Response.
                            formActionResponse.Form = new
                            {
                                BillView = billview,
                                ProcessName = this._ActionSearchKey,
                                AccountItems = paymentData,
                                Response = response
                            };
                            return new ActionResponse<FormActionResponse>(formActionResponse);
                        }
                        else
                        {
                            return new ActionResponse<FormActionResponse>(response);
                        }
                    }
                }
            }
            // This is reached when the module or action key is not handled by any branch above.
            return new ActionResponse<FormActionResponse>(new ActionError(UnibaseNextKey.NotAuthorized));

        }

        /// <summary>
        /// Expression-bodied, so each read builds a new list holding only Actions.Payments.
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Actions.Payments };
    }
}
