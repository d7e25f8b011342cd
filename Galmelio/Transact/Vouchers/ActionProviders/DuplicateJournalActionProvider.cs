/*
 * Duplicates an accounting journal as a form action, with all of its saves run in one request
 * transaction. ExecuteAsync reads the source journal's id, date and app id from the journals doc
 * parameter, and optional duplicate* overrides from the submitted request object. The entries come
 * either from a JSON list in the request or from the source journal's stored entries. Each entry
 * is saved first under the source journal's id, and the source journal row is updated with status
 * 2 and its two main ledgers. A journal record is then built from the source journal with a fresh
 * series number and saved, and the entries are re-saved to point at it. A voucher created for that
 * journal is given the first active voucher template before committing.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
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

namespace Galmelio.Transact.Vouchers.ActionProviders
{
    /// <summary>
    /// Form action for duplicating journal entries; the read-only properties below give its names,
    /// key and type, and ExecuteAsync carries out the work.
    /// </summary>
    public class DuplicateJournalActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Vouchers.DuplicateJournalActionProvider";

        public string FormActionName => "Duplicate Journal Entries";

        public string Description => "Duplicate Journal Entries ActionProvider";

        public UniqueKey UniqueId => Actions.DuplicateJournalEntries;

        public int ActionType => 2;

        /// <summary>
        /// On a failed save, series generation or journal lookup, it rolls back and returns an
        /// error response. Once all steps succeed, it commits and returns a success response built
        /// from the incoming request object and DefaultPKValue.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            // DefaultPKValue is returned unchanged as PkValue in the success response at the end.
            long defaultPKValue = providerObject.DefaultPKValue;
            // The saves below share this transaction; rollback and commit are both issued only
            // when requestTrans.StartedLocal is true, otherwise only the response is returned.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                var contactManager = DependencyConfig.Resolve<IContactManager>();
                var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                var stageManager = DependencyConfig.Resolve<IStageManager>();

                // srequest carries the caller's identity into the manager lookups, and its
                // settings supply the fallback base currency further down.
                var srequest = SelectRequest.FromRequest(request);

                IDictionary<string, object> dictObj = obj as System.Collections.Generic.IDictionary<string, object>;
                // Every duplicate* override read below comes from this nested dictionary of
                // submitted form values.
                IDictionary<string, object> requestObj = dictObj["RequestObj"] as System.Collections.Generic.IDictionary<string, object>;
                var journalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
                List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
                // The journals entry of the doc parameters describes the source journal; Find
                // returns null when no entry has this DocType, and the reads that follow assume
                // one is present.
                DocParameter journalinfo = docParameters.Find(x => x.DocType == "galmeliotransact_journals");
                object journalparameters = new Dictionary<string, object>();
                journalparameters = journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>;
                string pkColumnName = journalinfo.PrimaryKeyColumn;
                string pkColumn = (journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>)["journalid"].ToString();
                // The source journal's id, app id and date are stored as objects and parsed from
                // their string form, so each key must be present and convertible.
                long JournalId = Convert.ToInt64((journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>)["journalid"].ToString());
                long InstalledAppId = Convert.ToInt64((journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>)["installedappid"].ToString());
                DateTime journaldate = Convert.ToDateTime((journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>)["journaldate"].ToString());

                // A duplicatejournaldate in the request replaces the source date as the date of
                // the new journal.
                if (requestObj.ContainsKey("duplicatejournaldate"))
                {
                    journaldate = Convert.ToDateTime(requestObj["duplicatejournaldate"].ToString());
                }

                long CurrencyId = 0;
                decimal ConversionRate = 0;
                long LedegrId = 0;
                long ContactId = 0;

                // Defaults for the optional overrides: the ref date falls back to the current UTC
                // time, while an empty narration or ref no and a zero series id later mean that
                // the source journal's value is kept.
                DateTime duplicaterefdate = DateTime.UtcNow;
                long duplicaterecurtypeid = 0;
                string duplicatenarration = "";
                string duplicaterefno = "";
                long SeriesId = 0;
                long firstledgerid = 0;
                long secondledgerid = 0;
                long recurjournalid = 0;
                bool duplicateisautorecurring = false;
                bool duplicateissingleaccount = false;
                bool duplicateisdefaultnarration = false;

                if (requestObj.ContainsKey("duplicaterefdate"))
                    duplicaterefdate = Convert.ToDateTime(requestObj["duplicaterefdate"].ToString());

                if (requestObj.ContainsKey("duplicatenarration"))
                    duplicatenarration = requestObj["duplicatenarration"].ToString();

                if (requestObj.ContainsKey("duplicaterecurtypeid"))
                    duplicaterecurtypeid = Convert.ToInt64(requestObj["duplicaterecurtypeid"].ToString());

                if (requestObj.ContainsKey("duplicaterefno"))
                    duplicaterefno = requestObj["duplicaterefno"].ToString();

                if (requestObj.ContainsKey("duplicateseriesid"))
                    SeriesId = Convert.ToInt64(requestObj["duplicateseriesid"].ToString());

                if (requestObj.ContainsKey("duplicateisautorecurring"))
                    duplicateisautorecurring = Convert.ToBoolean(requestObj["duplicateisautorecurring"].ToString());

                if (requestObj.ContainsKey("duplicateissingleaccount"))
                    duplicateissingleaccount = Convert.ToBoolean(requestObj["duplicateissingleaccount"].ToString());

                if (requestObj.ContainsKey("duplicaterecurjournalid"))
                    recurjournalid = Convert.ToInt64(requestObj["duplicaterecurjournalid"].ToString());

                if (requestObj.ContainsKey("duplicatetotalamount"))
                {
                    decimal totalamount = Convert.ToDecimal(requestObj["duplicatetotalamount"].ToString());
                }

                if (requestObj.ContainsKey("duplicateisdefaultnarration"))
                    duplicateisdefaultnarration = Convert.ToBoolean(requestObj["duplicateisdefaultnarration"].ToString());

                decimal journalTotalAmount = Convert.ToDecimal((journalinfo.Parameters as System.Collections.Generic.IDictionary<string, object>)["totalamount"].ToString());

                bool IsDuplicateJournalEntries = false;
                SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalEntry>> JournalEntryData = new SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalEntry>>();

                // When the request carries its own entries as a JSON string, those entries are
                // duplicated; otherwise the source journal's stored entries are loaded.
                if (requestObj.ContainsKey("duplicatejournalentries"))
                {
                    string journalEntriesObj = (string)Convert.ChangeType(requestObj["duplicatejournalentries"].ToString(), typeof(object));
                    // The JSON is first read loosely as ExpandoObjects so that CurrencyId and
                    // ConversionRate can be read per element; every element must carry both keys.
                    List<ExpandoObject> deserializeJEntriesObj1 = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<ExpandoObject>>(journalEntriesObj);

                    for (int i = 0; i < deserializeJEntriesObj1.Count; i++)
                    {
                        dynamic data = deserializeJEntriesObj1[i];
                        IDictionary<string, object> DeductionsData = data as System.Collections.Generic.IDictionary<string, object>;
                        dynamic CId = DeductionsData["CurrencyId"].ToString();
                        dynamic Crate = DeductionsData["ConversionRate"].ToString();
                        // Elements with a zero CurrencyId are skipped, so the last element with a
                        // non-zero currency sets both values; for example, currencies 0, 5 and 7
                        // give CurrencyId 7 together with that element's rate.
                        if (Convert.ToInt64(CId) != 0)
                        {
                            CurrencyId = Convert.ToInt64(CId);
                            ConversionRate = Convert.ToDecimal(Crate);
                        }
                    }

                    // The same JSON is read again, this time into typed request entries, which the
                    // copy loop below walks.
                    journalEntries = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.Transact.Accounting.Requests.JournalEntry>>(journalEntriesObj);
                    IsDuplicateJournalEntries = true;
                }
                else
                {
                    // If the lookup yields no result, JournalEntryData keeps its initial Result
                    // and nothing is assigned from the source.
                    var jnalEntryresult = await voucherManager.GetJournalEntriesAsync(srequest, Convert.ToInt64(JournalId));
                    if (jnalEntryresult.Result != null)
                    {
                        JournalEntryData.Result = jnalEntryresult.Result;
                    }
                }

                // Being dynamic, this lets one loop walk either list: request entries from the
                // JSON or stored entries of the source journal, whose members are read by name at
                // run time.
                dynamic journalEntryresult;
                if (IsDuplicateJournalEntries)
                {
                    journalEntryresult = journalEntries;
                }
                else
                {
                    journalEntryresult = JournalEntryData.Result;
                }

                decimal Debit = 0;
                long _JournalId = 0;
                long JournalEntryID = 0;
                // All saving of entries, the journal and the voucher happens only when an entry
                // list exists; otherwise control goes straight to the template step.
                if (journalEntryresult != null)
                {
                    int index = 0;
                    var savedEntries = new List<Galmelio.Transact.Accounting.Entities.JournalEntryEntity>();
                    // journalEntries is rebuilt inside the loop, so the ledger choice below sees
                    // one request per copied entry, whichever source supplied them.
                    journalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
                    foreach (var Jdata in journalEntryresult)
                    {
                        decimal Credit = Convert.ToDecimal(Jdata.Credit);
                        // Entries are first saved with the source JournalId and are moved to the
                        // journal saved later in this method.
                        Galmelio.Transact.Accounting.Entities.JournalEntryEntity inforeq = new Galmelio.Transact.Accounting.Entities.JournalEntryEntity
                        {
                            __IsNewEntity = true,
                            CanInclude = Jdata.CanInclude,
                            Credit = Convert.ToDecimal(Jdata.Credit),
                            Debit = Convert.ToDecimal(Jdata.Debit),
                            Description = Jdata.Description,
                            LedgerId = Jdata.LedgerId,
                            ContactId = Jdata.ContactId,
                            RefNo = Jdata.RefNo,
                            TaxGroupId = (long)Jdata.TaxGroupId,
                            EntryIndex = index,
                            PaymentModeId = Jdata.PaymentModeId,
                            ChequeNo = Jdata.ChequeNo,
                            ChequeDate = Jdata.ChequeDate,
                            RefDate = Jdata.RefDate,
                            BankId = Jdata.BankId,
                            JournalId = Convert.ToInt64(JournalId),
                            BankBranch = Jdata.BankBranch,
                        };

                        // A lighter request copy of the entry, kept only to total the debits and
                        // to pick the two main ledgers after the loop.
                        Galmelio.Transact.Accounting.Requests.JournalEntry JournalReq = new Galmelio.Transact.Accounting.Requests.JournalEntry()
                        {
                            CanInclude = Jdata.CanInclude,
                            Credit = Jdata.Credit,
                            Debit = Jdata.Debit,
                            Description = Jdata.Description,
                            LedgerId = Jdata.LedgerId,
                            ContactId = Jdata.ContactId,
                            InstalledAppId = Jdata.InstalledAppId,
                            JournalId = Convert.ToInt64(JournalId),
                        };

                        // The last entry with a non-zero contact decides the new journal's
                        // ContactId and the ledger later used to look up an entry in the new
                        // journal.
                        if (Jdata.ContactId != 0)
                        {
                            LedegrId = Convert.ToInt64(Jdata.LedgerId);
                            ContactId = Convert.ToInt64(Jdata.ContactId);
                            JournalEntryID = Convert.ToInt64(Jdata.JournalEntryId);
                        }

                        journalEntries.Add(JournalReq);

                        // EntryIndex follows list order from 0. The saved result replaces inforeq,
                        // so savedEntries holds the stored rows with their ids, ready for the
                        // re-save once the new journal exists.
                        var inforeq_new = await _repository.SaveAsync(request, inforeq);
                        inforeq = inforeq_new.Result;
                        index += 1;
                        var journalEntryId = inforeq.__Id;
                        // The first failed entry save rolls back and returns that save's message,
                        // so any later entries are not attempted.
                        if (inforeq_new.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", inforeq_new.Message);
                        }
                        savedEntries.Add(inforeq);
                    }

                    if (journalEntries != null && journalEntries.Count > 0)
                    {
                        // Debit totals every entry's debit and becomes the new journal's
                        // TotalAmount; for example, debits of 100 and 0 give 100.
                        Debit = Convert.ToDecimal(journalEntries.Sum(l => l.Debit));
                        // With no debits at all, the first two entries in list order supply the
                        // ledgers, so this path expects at least two entries.
                        if (Debit == 0)
                        {
                            firstledgerid = journalEntries[0].LedgerId;
                            secondledgerid = journalEntries[1].LedgerId;
                        }
                        else
                        {
                            // Otherwise the entry with the largest debit gives the first ledger
                            // and the one with the largest credit gives the second.
                            // OrderByDescending is stable, so a tie goes to the earlier entry. For
                            // example, (ledger 10, debit 100) and (ledger 20, credit 100) give 10
                            // and 20.
                            firstledgerid = journalEntries.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                            secondledgerid = journalEntries.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;
                        }
                    }

                    // With a non-zero source id, the existing journal row is updated rather than
                    // inserted, because isNewEntity is false: its status becomes 2 and its first
                    // and second ledgers are set from the scan above.
                    if (Convert.ToInt64(JournalId) != 0)
                    {
                        bool isNewEntity = false;
                        EntityOptions options = new EntityOptions
                        {
                            Id = Convert.ToInt64(JournalId),
                            IsIdentity = false,
                            IsNewEntity = isNewEntity,
                            TableName = "galmeliotransact_journals",
                            PkColumn = "journalid",
                            IsExcludeFromAudit = false,
                        };

                        Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>();
                        if (isNewEntity)
                        {
                            parameters.Add("__IsNewEntity", isNewEntity);
                            parameters.Add("__Id", Convert.ToInt64(JournalId));
                        }
                        parameters.Add("journalstatusid", 2);
                        parameters.Add("journalid", Convert.ToInt64(JournalId));
                        parameters.Add("firstledgerid", firstledgerid);
                        parameters.Add("secondledgerid", secondledgerid);

                        var response = await _repository.SaveAsync(request, options, parameters);

                        if (response.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", response.Message);
                        }
                    }

                    Galmelio.Transact.Accounting.Requests.Journal ObjReq = new Galmelio.Transact.Accounting.Requests.Journal();

                    // The source journal is read after that update, within the same transaction,
                    // and supplies every field that is not overridden.
                    var JouInfo = await voucherManager.GetJournalAsync(srequest, JournalId);
                    var JournalsInfo = JouInfo.Result;
                    // When the source journal is not found, ObjReq keeps its defaults and the
                    // journal saved below is built from those.
                    if (JournalsInfo != null)
                    {
                        // JournalId 0 is replaced with the source id further down when the entries
                        // came from the request.
                        ObjReq.JournalId = 0;
                        ObjReq.JournalDate = Convert.ToDateTime(journaldate);
                        ObjReq.TotalAmount = Convert.ToDecimal(Debit);
                        ObjReq.JournalStatusId = JournalsInfo.JournalStatusId;
                        ObjReq.JournalTypeId = JournalsInfo.JournalTypeId;
                        ObjReq.BranchId = JournalsInfo.BranchId;
                        // Each override applies only when given: a zero series id, an empty ref no
                        // or an empty narration keeps the source journal's value.
                        ObjReq.SeriesId = SeriesId == 0 ? JournalsInfo.SeriesId : SeriesId;
                        ObjReq.RefDate = Convert.ToDateTime(duplicaterefdate);
                        ObjReq.RefNo = duplicaterefno == "" ? JournalsInfo.RefNo : duplicaterefno;
                        ObjReq.ReconcileNo = JournalsInfo.ReconcileNo;
                        ObjReq.ReconcileDate = Convert.ToDateTime(JournalsInfo.ReconcileDate);
                        ObjReq.IsSystemGenerated = JournalsInfo.IsSystemGenerated;
                        // A ledger id of 0 from the entry scan falls back to the source journal's
                        // ledger.
                        ObjReq.FirstLedgerId = firstledgerid == 0 ? JournalsInfo.FirstLedgerId : firstledgerid;
                        ObjReq.SecondLedgerId = secondledgerid == 0 ? JournalsInfo.SecondLedgerId : secondledgerid;
                        ObjReq.PaymentModeId = JournalsInfo.PaymentModeId;
                        ObjReq.BankRefNo = JournalsInfo.BankRefNo;
                        ObjReq.BankRefDate = JournalsInfo.BankRefDate;
                        ObjReq.BankId = JournalsInfo.BankId;
                        ObjReq.BankBranch = JournalsInfo.BankBranch;
                        ObjReq.Notes = duplicatenarration == "" ? JournalsInfo.Notes : duplicatenarration;
                        // A rate of 0 means no currency element was found in the request entries,
                        // and it is stored as 1.
                        if (ConversionRate == 0)
                        {
                            ObjReq.ConversionRate = 1;
                        }
                        else
                        {
                            ObjReq.ConversionRate = ConversionRate;
                        }
                        if (CurrencyId != 0)
                        {
                            ObjReq.CurrencyId = CurrencyId;
                        }
                        else
                        {
                            // Without a currency from the entries, the identity's basecurrencyid
                            // setting is used, or 0 when the identity has no settings.
                            ObjReq.CurrencyId = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("basecurrencyid").SettingValue);
                        }

                        string JournalNo = DateTime.Now.ToString("#MMddHHmmssfff");
                        ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                        var generateSeries = new GenerateSeries
                        {
                            SeriesId = ObjReq.SeriesId,
                            SeriesColumnName = "journalno",
                            TableName = "galmeliotransact_journals",
                            TransactionDate = DateTime.Now
                        };
                        // The journal number is generated from the series chosen above, for the
                        // journalno column of the journals table and dated now; a failure rolls
                        // back and returns the series message.
                        var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                        if (seriesInfo.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message.ToString());
                        }
                        String Code = seriesInfo.Result.SeriesCode;
                        ObjReq.JournalNo = Code;
                        ObjReq.ContactId = ContactId;
                    }

                    // With request-supplied entries, the journal below is saved with __IsNewEntity
                    // false and __Id set to the source id, so it targets the same row as the
                    // status update above.
                    if (IsDuplicateJournalEntries)
                    {
                        ObjReq.JournalId = JournalId;
                    }

                    var entity = new JournalEntity
                    {
                        JournalDate = ObjReq.JournalDate,
                        JournalTypeId = ObjReq.JournalTypeId,
                        RefId = ObjReq.RefId,
                        RefNo = ObjReq.RefNo,
                        RefDate = ObjReq.RefDate,
                        JournalNo = ObjReq.JournalNo,
                        IsSystemGenerated = ObjReq.IsSystemGenerated,
                        SeriesId = ObjReq.SeriesId,
                        TotalAmount = Convert.ToDecimal(Debit),
                        FirstLedgerId = ObjReq.FirstLedgerId,
                        SecondLedgerId = ObjReq.SecondLedgerId,
                        BranchId = ObjReq.BranchId,
                        JournalStatusId = ObjReq.JournalStatusId,
                        BankId = ObjReq.BankId,
                        BankBranch = ObjReq.BankBranch,
                        BankRefDate = ObjReq.BankRefDate,
                        BankRefNo = ObjReq.BankRefNo,
                        PaymentModeId = ObjReq.PaymentModeId,
                        TempJournalNo = ObjReq.TempJournalNo,
                        InstalledAppId = InstalledAppId,
                        TaxClassificationId = 0
                    };

                    // Rate and currency are copied only when non-zero and then defaulted again, so
                    // a zero left here still ends as rate 1 and the base currency setting.
                    if (Convert.ToDecimal(ObjReq.ConversionRate) != 0)
                    {
                        entity.ConversionRate = Convert.ToDecimal(ObjReq.ConversionRate);
                    }
                    if (Convert.ToDecimal(ObjReq.CurrencyId) != 0)
                    {
                        entity.CurrencyId = Convert.ToInt64(ObjReq.CurrencyId);
                    }
                    if (entity.ConversionRate == 0)
                    {
                        entity.ConversionRate = 1;
                    }
                    if (entity.CurrencyId == 0)
                    {
                        entity.CurrencyId = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting<long>("basecurrencyid"));
                    }
                    // The contact is set only when some entry had a non-zero contact.
                    if (ObjReq.ContactId != 0)
                        entity.ContactId = ObjReq.ContactId;
                    entity.Notes = ObjReq.Notes;
                    // A non-zero id turns the save into an update of that journal; with 0 the
                    // entity keeps its constructed flags and id.
                    if (ObjReq.JournalId != 0)
                    {
                        entity.__IsNewEntity = false;
                        entity.__Id = ObjReq.JournalId;
                    }
                    // When ObjReq carries no StatusId, the saved journal gets statusid 1.
                    if (ObjReq.StatusId == 0)
                    {
                        entity.statusid = 1;
                    }

                    var entity_new = await _repository.SaveAsync(request, entity);
                    entity = entity_new.Result;

                    // A saved journal with id 0 is treated as rejected and reported, after
                    // rollback, as a debit and credit mismatch.
                    if (entity.__Id == 0)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Debit and Credit Amount Should be Equal");
                    }

                    // Second save of each earlier entry, now as an update with JournalId set to
                    // the saved journal's id; the first failure rolls back and returns its
                    // message.
                    foreach (var savedEntry in savedEntries)
                    {
                        savedEntry.__IsNewEntity = false;
                        savedEntry.JournalId = entity.__Id;
                        var savedEntry_new = await _repository.SaveAsync(request, savedEntry);
                        if (savedEntry_new.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", savedEntry_new.Message);
                        }
                    }

                    // The saved journal is read back, and Result waits on the task synchronously.
                    // An error status is reported with the same mismatch message.
                    var info1 = voucherManager.GetJournalAsync(srequest, entity.__Id);
                    var info = info1.Result;
                    if (info.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Debit and Credit Amount Should be Equal");
                    }

                    var jornal = info.Result;
                    // Looks up the new journal's entry for the ledger of the last contact entry;
                    // JournalEntryID is replaced only when such an entry is found.
                    var jentryinfo = await voucherManager.GetJournalEntryAsync(srequest, jornal.JournalId, LedegrId);

                    var journalentryinfo = jentryinfo.Result;
                    if (journalentryinfo != null)
                    {
                        JournalEntryID = journalentryinfo.JournalEntryId;
                    }

                    // The voucher is looked up by the saved journal's id. Only when none exists is a
                    // voucher created for the saved journal, at stage one of type 2 or at stage 0
                    // when no first stage is found.
                    VoucherEntity _voucherEntity = await _repository.GetAsync<VoucherEntity>(srequest, jornal.JournalId);

                    if (_voucherEntity == null)
                    {
                        long StageId = 0;
                        SelectResponse<Stage> stageInfo = await stageManager.GetFirstStageAsync(srequest, InstalledAppId, 2);
                        if (stageInfo.Result != null)
                        {
                            StageId = stageInfo.Result.StageId;
                        }
                        // The voucher takes the journal's id as its own __Id, which is why
                        // _JournalId, set from it, later selects the voucher row.
                        _voucherEntity = new VoucherEntity() { __IsNewEntity = true, __Id = jornal.JournalId, StageId = StageId, InstalledAppId = InstalledAppId };
                        var result = await _repository.SaveAsync(request, _voucherEntity);
                        if (result.Status == ResponseStatus.Success)
                        {
                            _voucherEntity = result.Result;
                            // _JournalId is set only here, so when a voucher already existed it
                            // stays 0 and the template step below changes nothing.
                            _JournalId = _voucherEntity.__Id;
                        }
                        else
                        {
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Voucher saving failed.");
                        }
                    }
                }

                // Template Update
                long templateid = 0;

                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();

                // Only templates with StatusId 1 count, and the first of them in returned order
                // supplies templateid.
                SelectResponse<List<Template>> templateInfo = await templateManager.GetTemplatesAsync(srequest, "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers");
                if (templateInfo.Result != null && templateInfo.Result.Any(item => item.StatusId == 1))
                {
                    templateInfo.Result = templateInfo.Result.Where(item => item.StatusId == 1).ToList();
                    templateid = templateInfo.Result[0].TemplateId;

                    var chargeupdate = new Update("galmeliotransact_vouchers");
                    dynamic chargeparameters = new Dictionary<string, object>();
                    // The template id is written to the vouchers row whose voucherid matches the
                    // voucher created above.
                    if (_JournalId != 0)
                    {
                        const string vpkColumn = "voucherid";
                        chargeparameters.Add("templateid", templateid);
                        chargeupdate.Values(chargeparameters).Where(Exp.Eq(vpkColumn, _JournalId));
                        var response = await _repository.ExecuteAsync(request, chargeupdate);
                    }
                }
                else
                {
                    // Without any active template the method returns an error here, before the
                    // commit step below is reached.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please configure Template.");
                }


                // Commits only a transaction that requestTrans reports as started locally.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                FormActionResponse returnresponse = new FormActionResponse();
                // The response echoes the incoming request object and DefaultPKValue rather than
                // the new journal's id; Obj is null if dictObj is not an ExpandoObject.
                returnresponse.Obj = dictObj as ExpandoObject;
                returnresponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
            }
        }

        /// <summary>
        /// Returns a new empty list on each read, so this provider lists no applied apps.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
