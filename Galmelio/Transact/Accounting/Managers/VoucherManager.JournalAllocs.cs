/*
 * Reads and saves journal allocations and journal entries for the voucher manager, and picks the
 * default voucher series. Most lookups read the request's current filter, AND one equality
 * condition onto it, write it back, and pass the request to the shared list or single readers.
 * Saving runs each allocation in its own transaction. It finds an existing row by reference
 * allocation, journal and ledger, updates or creates the entity, re-reads it, and commits or rolls
 * back only when this call opened the transaction. The batch save then asks the payment manager to
 * refresh paid amounts for allocations that point at a reference allocation.
 */
using System.Linq.Expressions;
using System.Text.Json;

using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;

using Microsoft.Extensions.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Accounting.Managers;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class VoucherManager
    {
        /// <summary>
        /// Returns the default series of the installed vouchers app as a JSON string in Result, or
        /// an empty string when the app is not installed or no series is found.
        /// </summary>
        [SelectMethod(UniqueName = "galmelio_transact_vouchers_getdefaultvoucherseries", PackageName = "galmelio", AppName = "transact", ModuleName = "vouchers", ApiName = "getdefaultvoucherseries", MethodName = "getdefaultvoucherseries", Description = "getdefaultvoucherseries")]
        public async Task<SelectResponse> GetDefaultVoucherSeriesAsync(SelectRequest srequest)
        {
            var appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();
            string vItem = "";
            // A null Result means the app is not installed, and then every series lookup is
            // skipped.
            var appInstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_Vouchers_App_Vouchers");

            if (appInstalledAppInfo.Result != null)
            {

                // The IsDefault filter replaces the request's filter rather than being ANDed onto
                // it. It also stays on the request for the GetSeriesAsync call below.
                var exp = Exp.Eq(Unibase.Platform.Series.Infos.Series.Property.IsDefault.ToString(), 1);
                srequest.Filter(exp);

                var seriesnameinfo = await seriesManager.GetSeriesbyAppkeyAsync(srequest, appInstalledAppInfo.Result.AppKeyId);
                // If no default series row exists, the name falls back to "Vouchers" before the
                // series is fetched by name.
                string seriesname = seriesnameinfo.Result?.FirstOrDefault()?.SeriesName ?? "Vouchers";

                var seriesInfo = await seriesManager.GetSeriesAsync(srequest, appInstalledAppInfo.Result.AppKeyId, seriesname);

                if (seriesInfo.Result != null)
                {
                    // The anonymous object fixes the JSON keys as seriesId, seriesName and
                    // installedAppId, which callers read from the string.
                    var vObj = new
                    {
                        seriesId = seriesInfo.Result.SeriesId,
                        seriesName = seriesInfo.Result.SeriesName,
                        installedAppId = appInstalledAppInfo.Result.InstalledAppId
                    };
                    vItem = JsonSerializer.Serialize(vObj);
                }
                else
                {
                    // The same IsDefault filter is set again before the fallback lookup of the
                    // "Journals" series.
                    srequest.Filter(exp);

                    var jseriesInfo = await seriesManager.GetSeriesAsync(srequest, appInstalledAppInfo.Result.AppKeyId, "Journals");
                    if (jseriesInfo.Result != null)
                    {
                        var jObj = new
                        {
                            seriesId = jseriesInfo.Result.SeriesId,
                            seriesName = jseriesInfo.Result.SeriesName,
                            installedAppId = appInstalledAppInfo.Result.InstalledAppId
                        };
                        vItem = JsonSerializer.Serialize(jObj);
                    }
                }
            }
            SelectResponse resp = new SelectResponse();
            // vItem is already a string, so Result is either the serialized object or "".
            resp.Result = vItem.ToString();
            return resp;
        }

        public async Task<SelectResponse<List<JournalEntry>>> GetJournalEntriesByTaxGroupIdAsync(SelectRequest request, long TaxGroupId)
        {
            // Adds the tax group condition to whatever filter the caller set. The change stays on
            // the request after the call returns.
            var exp = request.Filter();
            exp &= Exp.Eq(JournalEntry.Property.TaxGroupId.ToString(), TaxGroupId);
            request.Filter(exp);
            var data = await GetListAsync<JournalEntry>(request);
            return data;
        }

        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest srequest)
        {
            var data = await GetListAsync<JournalAlloc>(srequest);
            return data;
        }

        /// <summary>
        /// Sets the given expression as the request's filter instead of combining it with the
        /// existing one.
        /// </summary>
        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest srequest, Exp filterExp)
        {
            srequest.Filter(filterExp);
            var data = await GetListAsync<JournalAlloc>(srequest);
            return data;
        }

        [SelectMethod(UniqueName = "galmelio_transact_ledgers_getjournalallocsbyjournalid", PackageName = "galmelio", AppName = "transact", ModuleName = "vouchers", ParamName1 = "journalid", ApiName = "get journal allocs by journalid", MethodName = "getjournalallocs", Description = "get journal allocs by journalid")]
        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest request, long JournalId)
        {
            // Reusing the same request for a second lookup would keep this JournalId condition and
            // AND further ones onto it.
            var exp = request.Filter();
            exp &= Exp.Eq(JournalAlloc.Property.JournalId.ToString(), JournalId);
            request.Filter(exp);
            var data = await GetListAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByJEntryIdAsync(SelectRequest request, long JournalEntryId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalAlloc.Property.JournalEntryId.ToString(), JournalEntryId);
            request.Filter(exp);
            var data = await GetListAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, long RefAllocId, long JournalId, long LedgerId)
        {
            var exp = request.Filter();
            // All three conditions must match: reference allocation, journal and ledger.
            // SaveJournalAllocAsync uses this lookup to find an allocation it should update
            // instead of insert.
            exp &= Exp.And(Exp.Eq(JournalAlloc.Property.RefAllocId.ToString(), RefAllocId), Exp.Eq(JournalAlloc.Property.JournalId.ToString(), JournalId));
            var exp2 = exp & Exp.Eq(JournalAlloc.Property.LedgerId.ToString(), LedgerId);
            request.Filter(exp2);
            var data = await GetSingleAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, long JournalAllocId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalAlloc.Property.JournalAllocId.ToString(), JournalAllocId);
            request.Filter(exp);
            var data = await GetSingleAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<JournalAlloc>> GetJournalAllocAsync(SelectRequest request, string RefNo)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalAlloc.Property.RefNo.ToString(), RefNo);
            request.Filter(exp);
            var data = await GetSingleAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<JournalEntry>> GetJournalEntryAsync(SelectRequest request, long JournalEntryId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(JournalEntry.Property.JournalEntryId.ToString(), JournalEntryId);
            request.Filter(exp);
            var data = await GetSingleAsync<JournalEntry>(request);
            return data;
        }

        /// <summary>
        /// Saves the allocations in order, each in its own call. The returned response is the last
        /// allocation's, and an empty list yields the initial success response with no data.
        /// </summary>
        public async Task<ActionResponse<JournalAlloc>> SaveJournalAllocationsAsync(ActionRequest request, List<Requests.JournalAlloc> jAllocs)
        {
            var paymentManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();

            var result = ActionResponse<JournalAlloc>.CreateSuccessResponse("saved successfully");
            foreach (var alloc in jAllocs)
            {
                result = await SaveJournalAllocAsync(request, alloc);
                // Only allocations tied to a reference allocation trigger a paid amount refresh.
                // This runs after the save so the refresh sees the saved row.
                if (alloc.RefAllocId != 0) await paymentManager._RefreshPaidAmountAsync(request, alloc.RefAllocId, alloc.JournalId);
            }
            return result;
        }

        public async Task<ActionResponse<JournalAlloc>> SaveJournalAllocAsync(ActionRequest request, Requests.JournalAlloc obj)
        {
            // If the caller already holds a transaction, StartedLocal is false. In that case this
            // method neither commits nor rolls back and leaves that to the caller.
            using var requestTrans = await request.BeginTransactionAsync();
            {
                var rrequest = SelectRequest.FromRequest(request);
                // The lookup runs through a select request built from the action request, so it
                // reads within the same transaction context.
                var allocInfo = await GetJournalAllocAsync(rrequest, obj.RefAllocId, obj.JournalId, obj.LedgerId);
                JournalAllocEntity entity;
                // A new entity is created only when no row matches the reference, journal and
                // ledger and no JournalAllocId was supplied.
                if (allocInfo.Result == null && obj.JournalAllocId == 0)
                {
                    entity = new JournalAllocEntity();
                    entity.__IsNewEntity = true;
                }
                else
                {
                    // A supplied JournalAllocId wins. Otherwise the id of the row found by
                    // reference, journal and ledger is used, since reaching this branch with a
                    // zero id means that lookup returned a row.
                    var jounalAllocId = obj.JournalAllocId;
                    if (jounalAllocId == 0 && allocInfo != null)
                    {
                        jounalAllocId = allocInfo.Result.JournalAllocId;
                    }
                    entity = await _repository.GetAsync<JournalAllocEntity>(rrequest, jounalAllocId);
                    entity.__IsNewEntity = false;

                    if (entity.AllocTypeId == 1)
                    {
                        if (obj.PaidAmount == 0)
                        {
                            obj.PaidAmount = entity.AdjustedAmount;
                        }
                    }
                }
                // Every field is copied from the request, so an update overwrites all of them,
                // including with zero or null values.
                entity.AllocTypeId = (int)obj.AllocType;
                entity.Credit = obj.Credit;
                entity.Debit = obj.Debit;
                entity.JournalId = obj.JournalId;
                entity.JournalEntryId = obj.JournalEntryId;
                entity.LedgerId = obj.LedgerId;
                entity.Notes = obj.Notes;
                entity.RefAllocId = obj.RefAllocId;
                entity.RefNo = obj.RefNo;
                entity.DiscountAmount = obj.Discount;
                entity.TDSAmount = obj.TDSAmount;
                entity.InstalledAppId = obj.InstalledAppId;
                entity.DueDays = obj.DueDays;
                // The request's PaidAmount is stored as AdjustedAmount, and Discount is stored as
                // DiscountAmount above.
                entity.AdjustedAmount = obj.PaidAmount;
                entity.ExchangeRateDifference = obj.ExchangeRateDifference;

                var entity_jae = await _repository.SaveAsync<JournalAllocEntity>(request, entity);
                entity = entity_jae.Result;
                // Re-reads the saved row by its id so the response carries the stored allocation
                // rather than the entity.
                var info = await GetJournalAllocAsync(rrequest, entity.__Id);

                JournalAlloc ainfo = info.Result;

                if (ainfo == null)
                {
                    // A missing row after saving is treated as failure, with error code "1".
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<JournalAlloc>.CreateErrorResponse("1", "failed");
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<JournalAlloc>.CreateSuccessResponse("Saved Successfully", ainfo);
            }
        }

        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByRefAsync(SelectRequest request, long RefAllocId)
        {
            var exp = request.Filter();
            // A zero RefAllocId adds no condition, so every allocation matching the existing
            // filter is returned.
            if (RefAllocId != 0)
                exp &= Exp.Eq(JournalAlloc.Property.RefAllocId.ToString(), RefAllocId);
            request.Filter(exp);
            var data = await GetListAsync<JournalAlloc>(request);
            return data;
        }

        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByRefNoAsync(SelectRequest request, string RefNo)
        {
            var exp = request.Filter();
            // Unlike the single-row lookup by RefNo above, this returns every allocation that
            // shares the reference number.
            exp &= Exp.Eq(JournalAlloc.Property.RefNo.ToString(), RefNo);
            request.Filter(exp);
            var data = await GetListAsync<JournalAlloc>(request);
            return data;
        }
    }
}
