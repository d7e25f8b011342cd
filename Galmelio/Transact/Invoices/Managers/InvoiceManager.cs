/*
 * Reads invoice data and moves invoices between workflow stages. Some methods add equality filters
 * to the caller's SelectRequest and call GetListAsync. The others build SQL with
 * Unibase.Data.Sql.Select, joining invoices to journals, lines of business, stages or contacts.
 * They pass the query text and its parameters to GetJsonAsync through SelectOptions and
 * deserialize the JSON into Invoice lists. The status change finds the installed app for the
 * invoice type and picks a target stage. It runs the change inside a request transaction and rolls
 * back only when this call started that transaction.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Galmelio.Transact.Invoices.Enums;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        public async Task<SelectResponse<List<InvoiceTaxAlloc>>> GetInvoiceTaxAllocByInvoiceItemIdAsync(SelectRequest srequest, long InvoiceItemId)
        {
            // The filter is set on the caller's srequest object, so it stays on that request after
            // this call returns.
            srequest.Filter(Exp.Eq(InvoiceTaxAlloc.Property.InvoiceItemId.ToString(), InvoiceItemId));
            return await this.GetListAsync<InvoiceTaxAlloc>(srequest);
        }

        /// <summary>
        /// Moves the invoice identified by VersionGuid to the stage that matches status within the
        /// app installed for type. It returns the stage change's status and message, or the default
        /// success response when that app is not installed.
        /// </summary>
        public async Task<ActionResponse<Infos.InvoiceStatus>> ChangeInvoiceStatusByGuidAsync(ActionRequest request, InvoiceType type, Enums.InvoiceStatus status, string VersionGuid)
        {
            // StartedLocal tells whether this call opened the transaction. Rollbacks below run
            // only in that case, so a transaction owned by an outer caller is left for that caller
            // to handle.
            using var requestTrans = await request.BeginTransactionAsync();
            try
            {
                var sRequest = SelectRequest.FromRequest(request);
                // Every switch branch overwrites this value, and the default branch also maps any
                // unlisted invoice type to the sales invoice app.
                string? appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                switch (type)
                {
                    case InvoiceType.Sales:
                        appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                        break;
                    case InvoiceType.Purchase:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                        break;
                    case InvoiceType.SalesReturn:
                        appUniqueName = "Galmelio_Extension_Transact_SalesReturn_App_SalesReturn";
                        break;
                    case InvoiceType.PurchaseReturn:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn";
                        break;
                    case InvoiceType.CreditNote:
                        appUniqueName = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";
                        break;
                    case InvoiceType.DebitNote:
                        appUniqueName = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                        break;
                    default:
                        appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                        break;
                }
                var appManager = DependencyConfig.Resolve<IAppManager>();

                // When the installed-app response is null, the block below is skipped and the
                // generic success response built on the next line is returned unchanged.
                var InstalledAppInfo = await appManager.GetInstalledAppAsync(sRequest, appUniqueName.ToString());
                var result = ActionResponse.CreateSuccessResponse("Success");
                if (InstalledAppInfo is not null)
                {
                    long _StageId = 0;
                    var stageManager = DependencyConfig.Resolve<IStageManager>();

                    // The status enum is cast to int and passed with the installed app id to find
                    // the first stage for that status in this app.
                    var stageInfo = await stageManager.GetFirstStageAsync(sRequest, InstalledAppInfo.Result.InstalledAppId, (int)status);
                    var info = await GetInvoiceByGuidAsync(sRequest, VersionGuid);
                    // If no stage matches the status, the target falls back to the invoice's
                    // current stage, or stays 0 when the invoice is not found. For example, with
                    // no stage for the status and the invoice at stage 42, both StageId and
                    // OldStageId become 42.
                    if (stageInfo.Result is not null)
                    {
                        _StageId = stageInfo.Result.StageId;
                    }
                    else
                        _StageId = info.Result is not null ? info.Result.StageId : _StageId;

                    var cstageRequest = new Unibase.Platform.Apps.Requests.ChangeStage
                    {
                        VersionGuid = VersionGuid,
                        InstalledAppId = InstalledAppInfo.Result.InstalledAppId,
                        StageId = _StageId

                    };
                    if (info.Result is not null)
                    {
                        // OldStageId is set only when the invoice lookup found a record.
                        cstageRequest.OldStageId = info.Result.StageId;
                    }
                    result = await stageManager.ChangeStageAsync(request, cstageRequest);

                    // A failed stage change is rolled back here when the transaction is local, and
                    // the failure status is still returned to the caller below.
                    if (result.Status == ResponseStatus.Failed)
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                }
                // The stage change's status and message are passed back, so a failed change
                // reaches the caller as a failure.
                return new()
                {
                    Status = result.Status,
                    Message = result.Message
                };
            }
            catch (Exception ex)
            {
                if (requestTrans.StartedLocal)
                    await request.RollbackTransactionAsync();
                // Any exception inside the try, including one from the app or stage lookups,
                // becomes an error response with code "1" and the exception's message.
                return ActionResponse<Infos.InvoiceStatus>.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>
        /// Exposed as a select API taking contactid and isoverdue. It returns a contact's unpaid
        /// invoices in approved, posted, partly paid or paid stage states, oldest first.
        /// </summary>
        [SelectMethod(ApiName = "getpendingsalesinvoicesbycontactid", ParamName1 = "contactid", ParamName2 = "isoverdue", AppName = "transact", Description = "getpendingsalesinvoicesbycontactid", UniqueName = "galmelio_transact_invoices_getpendingsalesinvoicesbycontactid", MethodName = "getpendingsalesinvoicesbycontactid", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Invoice>>> GetPendingSalesInvoicesByContactIdAsync(SelectRequest srequest, long ContactId, bool IsOverDue)
        {
            SelectResponse<List<Invoice>> infoList = new();
            // These two types are excluded only in the non-overdue branch below.
            int[] InvoiceTypeIds = { (int)InvoiceType.CreditNote, (int)InvoiceType.SalesReturn };
            int[] InvoiceStatusIds = { (int)Enums.InvoiceStatus.Approved, (int)Enums.InvoiceStatus.Posted, (int)Enums.InvoiceStatus.PartialPaid, (int)Enums.InvoiceStatus.Paid };
            // Keeps only rows where the total differs from the paid amount. A total of 100 with 40
            // paid is kept; a total of 100 with 100 paid is dropped.
            var exp = !Exp.EqColumns("totalamount", "paidamount");
            exp &= Exp.Eq("contactid", ContactId);
            // Rows whose journal number matches the pattern "#" under Exp.Like are excluded.
            exp &= !Exp.Like("journalno", "#");
            // The status is read from the stage status joined through the invoice's stage, not
            // from a column on the invoice itself.
            exp &= Exp.In("ss.refstatusid", InvoiceStatusIds);
            // In the overdue case only credit notes are excluded, so sales returns stay in. Rows
            // are also limited to a due date on or before today's UTC date, and the date part
            // makes a due date of today count as overdue.
            if (IsOverDue)
            {
                exp &= !Exp.Eq("invoicetypeid", (int)InvoiceType.CreditNote);
                exp &= Exp.Le("duedate", DateTime.UtcNow.Date);
            }
            else
            {
                exp &= !Exp.In("invoicetypeid", InvoiceTypeIds);
            }
            // The sort names refer to the column aliases selected below.
            srequest.SortBy(new SortList() { new("invoicedate", SortOrder.Ascending), new("createddate", SortOrder.Ascending) });
            // The CASE expression returns 'NA' when refno is empty or null.
            string[] Cols = { "invoiceid",
                            "j.journalno as invoiceno",
                            "j.journaldate as invoicedate",
                            "j.totalamount",
                            "i.paidamount",
                             "CASE WHEN j.refno::text <> ''::text THEN coalesce(j.refno, 'NA') ELSE 'NA' END AS refno",
                            "j.refdate",
                            "i.duedate",
                            "l.lobname",
                            "l.shortcode as lobshortcode",
                            "i.invoicetypeid",
                            "ss.refstatusid as invoicestatusid",
                            "i.organizationid as contactid",
                            "i.createddate"
               };
            // Inner joins drop any invoice that lacks a journal, line of business, stage or stage
            // status row.
            var select = new Unibase.Data.Sql.Select()
               .From("GalmelioTransact_Invoices i")
               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.lobid", "i.lobid"))
               .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "i.stageid"))
               .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
               .Where(exp).Distinct().Columns(Cols);

            // The query is handed over as prebuilt text with its parameters, and __TableName is
            // left empty.
            var options = new SelectOptions
            { DefaultSort = "createddate", Parameters = select.GetParameters(SqlDialect.Default()), Query = select.ToString(), __TableName = "" };

            var Invoices_Json = await GetJsonAsync(srequest, "", options);
            // When the data string is empty, Result stays null rather than becoming an empty list.
            if (Invoices_Json.Result.Data != "")
            {
                var infoList1 = JsonSerializer.Deserialize<List<Invoice>>(Invoices_Json.Result.Data, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new();
                infoList.Result.AddRange(infoList1);
            }
            // Only Result is copied into the returned response; no status or message is set here.
            return new()
            {
                Result = infoList.Result
            };
        }

        /// <summary>
        /// Exposed as a select API taking contactid. It returns the contact's credit notes and
        /// sales returns whose total differs from the paid amount.
        /// </summary>
        [SelectMethod(ApiName = "getcreditnotesbycontactid", ParamName1 = "contactid", AppName = "transact", Description = "getcreditnotesbycontactid", UniqueName = "galmelio_transact_invoices_getcreditnotesbycontactid", MethodName = "getcreditnotesbycontactid", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Invoice>>> GetCreditNotesByContactIdAsync(SelectRequest srequest, long ContactId)
        {
            SelectResponse<List<Invoice>> infoList = new();
            int[] InvoiceTypes = { (int)InvoiceType.CreditNote, (int)InvoiceType.SalesReturn };
            var exp = !Exp.EqColumns("totalamount", "paidamount");
            exp &= Exp.Eq("contactid", ContactId);
            exp &= Exp.In("invoicetypeid", InvoiceTypes);
            // Rows with a journal allocation of type Adjust are excluded.
            exp &= !Exp.Eq("ja.alloctypeid", (int)Galmelio.Transact.Accounting.Enums.JournalAllocType.Adjust);

            string[] Cols = { "invoiceid",
                            "j.journalno as invoiceno",
                            "j.journaldate as invoicedate",
                            "j.totalamount",
                            "i.paidamount",
                            "CASE WHEN j.refno::text <> ''::text THEN coalesce(j.refno, 'NA') ELSE 'NA' END AS refno",
                            "j.refdate",
                            "coalesce(ja.clearanceamount, 0) as clearanceamount",
                            "i.duedate",
                            "l.lobname",
                            "l.shortcode as lobshortcode",
                            "i.invoicetypeid",
                            "i.organizationid as contactid",
                            "i.createddate",
                            "ja.alloctypeid"
               };

            // The left join yields one row per allocation. Because allocation columns are
            // selected, Distinct merges only identical rows, so one credit note can appear several
            // times with different clearance amounts.
            var select = new Unibase.Data.Sql.Select()
               .From("GalmelioTransact_Invoices i")
               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.lobid", "i.lobid"))
               .LeftOuterJoin("galmeliotransact_journalallocs ja", Exp.EqColumns("ja.journalid", "j.journalid"))
               .Where(exp).Distinct().Columns(Cols);
            // These sort names are capitalized, unlike the lowercase names used in the other
            // queries.
            srequest.SortBy(new SortList() { new("InvoiceDate", SortOrder.Ascending), new("CreatedDate", SortOrder.Ascending) });

            var options = new SelectOptions
            { DefaultSort = "invoicedate", Parameters = select.GetParameters(SqlDialect.Default()), Query = select.ToString(), __TableName = "" };

            var CreditNotes_Json = await GetJsonAsync(srequest, "", options);
            if (CreditNotes_Json.Result.Data != "")
            {
                var infoList1 = JsonSerializer.Deserialize<List<Invoice>>(CreditNotes_Json.Result.Data, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new();
                infoList.Result.AddRange(infoList1);
            }
            return new()
            {
                Result = infoList.Result
            };
        }

        /// <summary>
        /// Exposed as a select API whose parameter is named orgcontactid, but the value is matched
        /// against i.organizationid.
        /// </summary>
        [SelectMethod(ApiName = "getrecentfiveinvoicesbyspocid", ParamName1 = "orgcontactid", AppName = "transact", Description = "getrecentfiveinvoicesbyspocid", UniqueName = "galmelio_transact_invoices_getrecentfiveinvoicesbyspocid", MethodName = "getrecentfiveinvoicesbyspocid", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Invoice>>> GetRecentFiveInvoicesBySpocIdAsync(SelectRequest srequest, long OrganizationId)
        {
            SelectResponse<List<Invoice>> infoList = new();
            // Only sales and purchase invoices are included.
            int[] InvoiceTypes = { (int)InvoiceType.Sales, (int)InvoiceType.Purchase };
            var exp = Exp.Eq("i.organizationid", OrganizationId);
            exp &= Exp.In("invoicetypeid", InvoiceTypes);
            srequest.SortBy(new SortList() { new("invoicedate", SortOrder.Descending) });
            string[] Cols = { "i.invoiceid",
                            "j.journalno as invoiceno",
                            "j.journaldate as invoicedate",
                            "j.totalamount",
                            "i.paidamount",
                            "CASE WHEN j.refno::text <> ''::text THEN coalesce(j.refno, 'NA') ELSE 'NA' END AS refno",
                            "j.refdate",
                            "l.lobname",
                            "l.shortcode as lobshortcode",
                            "i.invoicetypeid",
                            "i.orgcontactid",
                            "c.contactname as orgcontactname"
               };

            // The inner join to contacts drops invoices with no matching orgcontactid. Top(5) caps
            // the SQL result at five rows, so the OrderBy on journaldate decides which five are
            // returned.
            var select = new Unibase.Data.Sql.Select()
               .From("GalmelioTransact_Invoices i")
               .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.lobid", "i.lobid"))
               .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "i.orgcontactid"))
               .Where(exp).Distinct().Columns(Cols).Top(5).OrderBy("journaldate", false);

            var options = new SelectOptions
            { DefaultSort = "invoicedate", Parameters = select.GetParameters(SqlDialect.Default()), Query = select.ToString(), __TableName = "" };

            var Invoices_Json = await GetJsonAsync(srequest, "", options);
            if (Invoices_Json.Result.Data != "")
            {
                var infoList1 = JsonSerializer.Deserialize<List<Invoice>>(Invoices_Json.Result.Data, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new();
                infoList.Result.AddRange(infoList1);
            }
            return new()
            {
                Result = infoList.Result
            };
        }

        /// <summary>
        /// Returns up to five invoices from GetInvoicesAsync, each trimmed to its id, numbers,
        /// dates, total and line of business name.
        /// </summary>
        [SelectMethod(ApiName = "getlastfiveclearedinvoices", ParamName1 = "orgcontactid", AppName = "transact", Description = "getlastfiveclearedinvoices", UniqueName = "galmelio_transact_invoices_getlastfiveclearedinvoices", MethodName = "getlastfiveclearedinvoices", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Invoice>>> GetLastFiveClearedInvoicesAsync(SelectRequest srequest, long OrgContactId, long OrgId)
        {
            var model = new Invoice();
            var models = new List<Invoice>();
            // Paging and sorting for this list are set inside GetInvoicesAsync on the same
            // srequest.
            var list = await GetInvoicesAsync(srequest, OrgContactId, OrgId);
            foreach (var info in list.Result)
            {
                // Only the fields listed are copied; every other Invoice property keeps its
                // default value.
                model = new()
                {
                    InvoiceId = info.InvoiceId,
                    InvoiceNo = info.InvoiceNo,
                    InvoiceDate = info.InvoiceDate,
                    RefNo = info.RefNo,
                    RefDate = info.RefDate,
                    TotalAmount = info.TotalAmount,
                    LobName = info.LobName
                };
                models.Add(model);
            }

            return new()
            {
                Result = models
            };
        }
        /// <summary>
        /// Adds contact, organization, type and status conditions to the caller's filter and
        /// returns the page of invoices sorted by InvoiceDate descending.
        /// </summary>
        public async Task<SelectResponse<List<Invoice>>> GetInvoicesAsync(SelectRequest srequest, long OrgContactId, long OrgId)
        {
            // The existing filter is read first and combined with the new conditions, so the
            // caller's conditions are kept when the combined filter is set on the request.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Invoice.Property.OrgContactId.ToString(), OrgContactId);
            exp &= Exp.Eq(Invoice.Property.OrganizationId.ToString(), OrgId);
            // Type 1 and status 5 are fixed values compared directly with the invoice columns.
            exp &= Exp.Eq(Invoice.Property.InvoiceTypeId.ToString(), 1);
            exp &= Exp.Eq(Invoice.Property.InvoiceStatusId.ToString(), 5);
            // Paging is fixed at (0, 5) whatever paging the caller had set on srequest.
            srequest.SetPaging(0, 5);
            srequest.Filter(exp);
            srequest.SortBy(new SortList() { new("InvoiceDate", SortOrder.Descending) });
            var infoList = await this.GetListAsync<Invoice>(srequest);
            return infoList;

        }
        /// <summary>
        /// Combines the request's existing filter with a match on DcItemId and returns the matching
        /// batch allocations.
        /// </summary>
        public async Task<SelectResponse<List<InvoiceBatchAllocation>>> GetInvoiceBatchAllocationsAsync(SelectRequest request, long DcItemId)
        {
            var exp = request.Filter();
            request.Filter(exp & Exp.Eq(InvoiceBatchAllocation.Property.DcItemId.ToString(), DcItemId));
            return await this.GetListAsync<InvoiceBatchAllocation>(request);
        }
    }
}
