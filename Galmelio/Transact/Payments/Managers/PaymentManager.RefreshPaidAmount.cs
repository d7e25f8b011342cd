/*
 * Recalculates how much of an invoice is settled from the allocations that point at one journal
 * allocation, and serves three contact-scoped payment lists. _RefreshPaidAmountAsync works inside
 * a request transaction. It totals the referencing allocations by the status of their journals and
 * saves those totals on the allocation. It then re-reads the invoice whose id is the allocation's
 * journal id, writes its paid amount and moves its status through the invoice manager, rolling
 * back when it began the transaction and either the over-adjustment check or the status change
 * fails. The three list methods each build a distinct SQL select over payments, journals and stage
 * tables, run it through GetJsonAsync sorted by payment date descending, and deserialize the JSON
 * into Payment objects.
 */
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using InvoiceStatus = Galmelio.Transact.Invoices.Enums.InvoiceStatus;

namespace Galmelio.Transact.Payments.Managers
{
    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>
        /// JournalAllocId names the allocation whose referencing allocations are totalled.
        /// JournalId is used as the invoice id only when that allocation is not found; otherwise it
        /// is replaced by the allocation's own journal id.
        /// </summary>
        public async Task<ActionResponse> _RefreshPaidAmountAsync(ActionRequest request, long JournalAllocId, long JournalId)
        {
            var InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            // Commit and rollback below happen only when StartedLocal is true, so when a caller
            // already owns the transaction, that caller decides the outcome.
            using (var requestTrans = await request.BeginTransactionAsync())
            {


                SelectRequest srequest = SelectRequest.FromRequest(request);

                // May be null; that case skips the allocation update at the journalalloc null
                // check and leaves totalPaidAmount at zero.
                var journalalloc = await _repository.GetAsync<JournalAllocEntity>(srequest, JournalAllocId);
                // A zero id returns success with code "0" before any filter, query or write.
                if (JournalAllocId == 0)
                    return ActionResponse.CreateSuccessResponse("0", "Success");
                // The RefAllocId filter is added to whatever filter srequest already carries, and
                // srequest is reused for every later lookup in this method.
                Exp jallocExp = srequest.Filter();
                jallocExp &= Exp.Eq(JournalAlloc.Property.RefAllocId.ToString(), JournalAllocId);
                srequest.Filter(jallocExp);
                srequest.Filter(Exp.Eq(JournalAlloc.Property.RefAllocId.ToString(), JournalAllocId));
                var paymentItems = await voucherManager.GetJournalAllocsAsync(srequest);
                // Running totals for the allocations that reference JournalAllocId.
                decimal paidamount = 0; decimal ClearanceAmount = 0; decimal DiscountAmount = 0;
                decimal oldadjamt = 0; decimal totalPaidAmount = 0; decimal TdsAmomunt = 0;
                // Example: a Cleared journal with Total 100, Discount 5 and TDS 2 adds 107 to
                // ClearanceAmount. An Approved one with Total 200, Discount 0 and TDS 10 adds 210
                // to paidamount. DiscountAmount ends at 5 and TDS at 12, while missing journals or
                // other statuses add nothing.
                foreach (var payitem in paymentItems.Result)
                {
                    var journal = await voucherManager.GetJournalAsync(srequest, payitem.JournalId);
                    if (journal.Result is not null)
                    {
                        if (journal.Result.JournalStatusId == (int)Accounting.Enums.JournalStatus.Cleared)
                        {
                            // Clearance is gross: discount and TDS are counted inside it as well
                            // as in their own totals.
                            ClearanceAmount += (payitem.TotalAmount + payitem.DiscountAmount + payitem.TDSAmount);
                            DiscountAmount += payitem.DiscountAmount; TdsAmomunt += payitem.TDSAmount;
                        }
                        else if (journal.Result.JournalStatusId == (int)Accounting.Enums.JournalStatus.Approved ||
                              journal.Result.JournalStatusId == (int)Accounting.Enums.JournalStatus.InProgress)
                        {
                            paidamount += (payitem.TotalAmount + payitem.DiscountAmount + payitem.TDSAmount);
                            DiscountAmount += payitem.DiscountAmount; TdsAmomunt += payitem.TDSAmount;
                        }
                    }
                }

                if (journalalloc is not null)
                {
                    Exp exp = srequest.Filter();
                    // A non-null payment for the allocation's journal means the journal is itself
                    // a payment, so older adjustments are not counted.
                    var paymemtinfo = await GetPaymentAsync(srequest, journalalloc.JournalId);
                    // Older adjustment allocations (alloc type 2) are added only when the
                    // allocation's journal is not itself a payment. This filter is added on top of
                    // the RefAllocId filter already set on srequest.
                    if (paymemtinfo.Result == null)
                    {
                        exp &= Exp.Eq(JournalAlloc.Property.AllocTypeId.ToString(), 2);
                        srequest.Filter(exp);
                        var oldadjamtalloc = await voucherManager.GetJournalAllocsAsync(srequest, journalalloc.JournalId);
                        // With no matching allocations, oldadjamt stays 0.
                        if (oldadjamtalloc.Result.Count != 0)
                            oldadjamt = oldadjamtalloc.Result.Sum(m => m.TotalAmount);
                    }
                    // Cleared amounts go only into ClearanceAmount, so AdjustedAmount, and through
                    // it totalPaidAmount, counts approved or in-progress items plus older
                    // adjustments. Example: 50 + 210 = 260.
                    journalalloc.AdjustedAmount = oldadjamt + paidamount;
                    journalalloc.ClearanceAmount = ClearanceAmount;
                    journalalloc.DiscountAmount = DiscountAmount;
                    journalalloc.TDSAmount = TdsAmomunt;
                    // Debit plus Credit is the limit. With Debit 250, Credit 0 and AdjustedAmount
                    // 260 the method returns an error without saving; an equal amount passes.
                    if ((journalalloc.Debit + journalalloc.Credit) < journalalloc.AdjustedAmount)
                    {
                        // The journal is read only to build the error message.
                        var refjournalinfo = await voucherManager.GetJournalAsync(srequest, journalalloc.JournalId);
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse("1", "Invalid Adjustment. Adjustement  " +
                            refjournalinfo.Result.JournalNo + " is Amt." + refjournalinfo.Result.TotalAmount +
                             "can't be greater than Due Amt.");
                    }
                    // Persists the four totals before the invoice is touched; the invoice lookup
                    // below then uses the allocation's journal id as the invoice id.
                    var data = await _repository.SaveAsync(request, journalalloc);
                    JournalId = journalalloc.JournalId;
                    totalPaidAmount = journalalloc.AdjustedAmount;
                }

                // Only totalamount, invoicestatusid, invoicetypeid, invoiceid and versionguid are
                // read from the result.
                var columns = new[] { 
                "galmeliotransact_invoices.invoiceid",
                "galmeliotransact_journals.journaldate AS invoicedate",
                "unibase_stagestatus.refstatusid AS invoicestatusid",
                "galmeliotransact_invoices.invoicetypeid",
                "galmeliotransact_invoices.paymenttermitemid",
                "galmeliotransact_journalallocs.clearanceamount",
                "galmeliotransact_invoices.paidamount",
                "galmeliotransact_invoices.paymenttermid",
                "galmeliotransact_journals.totalamount",
                "galmeliotransact_invoices.assessableamount",
                "galmeliotransact_invoices.duedate",
                "galmeliotransact_invoices.versionguid",
                "galmeliotransact_journalallocs.alloctypeid"};

                // A NOT-equal test is not true for NULL in SQL, so the explicit null check keeps
                // invoices whose left-joined allocation row is missing.
                var inv_filter = Exp.Or(!Exp.Eq(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), (int)JournalAllocType.Adjust),
                     Exp.Null(Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString()));
                // The left join to allocations can return several rows for one invoice, and only
                // the first row is read. The inner joins drop invoices lacking a matching journal,
                // line of business or stage.
                var select = new Select().Columns(columns).From("galmeliotransact_invoices")
                        .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
                        .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid", "galmeliocmn_lobs.lobid"))
                        .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid", "unibase_stages.stageid"))
                        .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
                        .LeftOuterJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
                        .Where(inv_filter)
                        .Where("invoiceid", JournalId);
                var param = select.GetParameters(SqlDialect.Default());
                var inv = await GetDataTableAsync(srequest, select, param);
                // With no invoice row nothing else changes, but the allocation save is still
                // committed and success returned.
                if (inv.Rows.Count > 0)
                {
                    decimal TotalAmount = Convert.ToDecimal(inv.Rows[0]["totalamount"].ToString());
                    int InvoiceStatusId = Convert.ToInt32(inv.Rows[0]["invoicestatusid"].ToString());
                    int invoicetypeid = Convert.ToInt32(inv.Rows[0]["invoicetypeid"].ToString());
                    long invoiceId = Convert.ToInt64(inv.Rows[0]["invoiceid"].ToString());
                    var oldStatusId = InvoiceStatusId;
                    // The status rules run in order and later ones override earlier ones. A
                    // zero-total invoice that is not Returned or Cancelled starts from Unpaid.
                    if (TotalAmount == 0
                        && (oldStatusId != (int)InvoiceStatus.Returned
                        && oldStatusId != (int)InvoiceStatus.Cancelled))
                        InvoiceStatusId = (int)InvoiceStatus.Unpaid;
                    // Example: TotalAmount 1000, totalPaidAmount 400 and status Unpaid give
                    // PartialPaid.
                    if ((InvoiceStatusId == (int)InvoiceStatus.Unpaid
                        || InvoiceStatusId == (int)InvoiceStatus.Paid
                        || InvoiceStatusId == (int)InvoiceStatus.PartialPaid
                        ) && TotalAmount != totalPaidAmount && totalPaidAmount > 0)
                        InvoiceStatusId = (int)InvoiceStatus.PartialPaid;
                    // Equality sets Paid from any prior status, for example 1000 paid on 1000.
                    if (TotalAmount == totalPaidAmount)
                        InvoiceStatusId = (int)InvoiceStatus.Paid;
                    // With nothing paid the status ends as Unpaid. This also undoes the Paid set
                    // just above when both TotalAmount and totalPaidAmount are 0.
                    if (totalPaidAmount == 0 && InvoiceStatusId != (int)InvoiceStatus.Unpaid)
                        InvoiceStatusId = (int)InvoiceStatus.Unpaid;
                    // Any non-zero total is written as the invoice's paid amount.
                    if (totalPaidAmount != 0)
                    {
                        var updateInvoice = new Update("galmeliotransact_invoices")
                             .Value("paidamount", totalPaidAmount).Where(Exp.Eq("invoiceid", invoiceId));
                        await _repository.ExecuteAsync(request, updateInvoice);
                    }
                    else
                    {
                        // Zero is written only when the invoice was Paid or PartialPaid; otherwise
                        // the stored paid amount is left as it was.
                        if (oldStatusId == (int)InvoiceStatus.Paid
                            || oldStatusId == (int)InvoiceStatus.PartialPaid)
                        {
                            var updateInvoice = new Update("galmeliotransact_invoices")
                                 .Value("paidamount", totalPaidAmount).Where(Exp.Eq("invoiceid", invoiceId));
                            await _repository.ExecuteAsync(request, updateInvoice);
                        }
                    }
                    // The status is changed only when it differs, identified by the row's
                    // versionguid; a failure rolls back the allocation save as well when the
                    // transaction is local.
                    if (oldStatusId != InvoiceStatusId)
                    {
                        var statusResult = await InvoiceManager.ChangeInvoiceStatusByGuidAsync(request,
                        (Invoices.Enums.InvoiceType)invoicetypeid, (Invoices.Enums.InvoiceStatus)InvoiceStatusId,
                        inv.Rows[0]["versionguid"].ToString());
                        if (statusResult.Status == ResponseStatus.Error)
                        {
                            if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse("1", "Invoice status could not be changed.");
                        }

                    }
                }
                // Reached on every path that did not return an error, including when no invoice
                // row was found.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("PaidAmount Refreshed Successfully");
            }
        }

        [SelectMethod(ApiName = "getadvancepaymentsbyorgid", ParamName1 = "contactid", AppName = "transact", Description = "getadvancepaymentsbyorgid", UniqueName = "galmelio_transact_payments_getadvancepaymentsbyorgid", MethodName = "getadvancepaymentsbyorgid", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Payment>>> GetAdvancePaymentsByOrgIdAsync(SelectRequest srequest, long ContactId)
        {

            // Result is assigned only when the query returns non-empty data.
            SelectResponse<List<Payment>> infoList = new SelectResponse<List<Payment>>();

            // Keeps advance allocations of this contact whose stage status is not Cancelled.
            var exp = Exp.Eq("ja.alloctypeid", (int)JournalAllocType.Advance);
            exp &= !Exp.Eq("refstatusid", (int)Enums.PaymentStatus.Cancelled);
            exp &= Exp.Eq("p.contactid", ContactId);

            // Both '0' and NULL refno give 'NA': coalesce handles NULL, and a NULL comparison
            // falls to ELSE.
            var Cols = new[]{
                "p.paymentid",
                "p.contactid",
                "p.createddate",
                "CASE WHEN j.refno::text <> '0'::text THEN coalesce(j.refno, 'NA') ELSE 'NA' END AS refno",
                "j.journaldate as paymentdate",
                "j.journalno as paymentno",
                "j.totalamount",
                "ss.refstatusid",
                "ja.adjustedamount"
            };

            // Distinct merges identical rows, but a payment with several advance allocations of
            // different adjusted amounts still appears once per distinct amount.
            var select = new Select()
                .From("GalmelioTransact_Payments p")
                .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "p.paymentid"))
                .InnerJoin("galmeliotransact_journalallocs ja", Exp.EqColumns("ja.journalid", "j.journalid"))
                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "p.stageid"))
                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                .Where(exp)
                .Distinct().Columns(Cols);

            // Sorts by the paymentdate alias, newest first; DefaultSort names the same alias.
            srequest.SortBy(new SortList {
                new Sort ("PaymentDate", SortOrder.Descending)
            });

            // The built SQL and its parameters are handed to GetJsonAsync as text, with no table
            // name.
            var options = new SelectOptions
            {
                DefaultSort = "paymentdate",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = select.ToString(),
                __TableName = "",
            };

            var Payments_Json = await GetJsonAsync(srequest, "", options);


            // With empty data no deserialization runs and Result keeps the fresh response's
            // default.
            if (Payments_Json.Result.Data != "")
            {
                // Case-insensitive matching lets the lowercase column aliases bind to Payment
                // properties.
                List<Payment> infoData = System.Text.Json.JsonSerializer.Deserialize<List<Payment>>(Payments_Json.Result.Data,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new List<Payment>();
                infoList.Result.AddRange(infoData);
            }
            // Only Result is copied into the returned response.
            var dt = new SelectResponse<List<Payment>>();

            dt.Result = infoList.Result;
            return dt;
        }

        [SelectMethod(ApiName = "getallpendingpayments", ParamName1 = "contactid", AppName = "transact", Description = "getallpendingpayments", UniqueName = "galmelio_transact_payments_getallpendingpayments", MethodName = "getallpendingpayments", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Payment>>> GetAllPendingPaymentsAsync(SelectRequest srequest, long ContactId)
        {

            SelectResponse<List<Payment>> infoList = new SelectResponse<List<Payment>>();


            // Only these four statuses count as pending; any other status is excluded.
            int[] PaymentRefStatusIds = { (int)PaymentStatus.Created, (int)PaymentStatus.Deposited, (int)PaymentStatus.Realized, (int)PaymentStatus.Cleared };

            // The status filter uses the unqualified refstatusid, which only the stagestatus join
            // supplies.
            Exp exp = Exp.In("refstatusid", PaymentRefStatusIds);
            exp &= Exp.Eq("p.contactid", ContactId);


            // A NULL refno compares as not true and so falls to 'NA', the same as '0'.
            var Cols = new[]{
                "p.paymentid",
                "p.paymentmodeid",
                "pm.paymentmodename",
                "c.contactname",
                "p.contactid",
                "p.createddate",
                "CASE WHEN j.refno::text <> '0'::text THEN j.refno ELSE 'NA' END AS refno",
                "j.journaldate as paymentdate",
                "j.journalno as paymentno",
                "j.totalamount",
                "s.stagename",
                "s.colorcode as stagecolorcode",
                "ss.refstatusid"
            };

            // Inner joins exclude payments lacking a contact, stage, stage status or payment mode
            // row.
            var select = new Select()
                .From("GalmelioTransact_Payments p")
                .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "p.paymentid"))
                .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "p.contactid"))
                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "p.stageid"))
                .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                .InnerJoin("galmeliotransact_paymentmodes pm", Exp.EqColumns("pm.paymentmodeid", "p.paymentmodeid"))
                .Where(exp)
                .Distinct().Columns(Cols);
            srequest.SortBy(new SortList {
                new Sort ("PaymentDate", SortOrder.Descending)
            });
            var options = new SelectOptions
            {
                DefaultSort = "paymentdate",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = select.ToString(),
                __TableName = "",

            };
            var Payments_Json = await GetJsonAsync(srequest, "", options);

            if (Payments_Json.Result.Data != "")
            {
                List<Payment> infoData = System.Text.Json.JsonSerializer.Deserialize<List<Payment>>(Payments_Json.Result.Data,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new List<Payment>();
                infoList.Result.AddRange(infoData);
            }
            var dt = new SelectResponse<List<Payment>>();

            dt.Result = infoList.Result;
            return dt;
        }
        [SelectMethod(ApiName = "getlastfivepaymentsbycontactid", ParamName1 = "contactid", AppName = "transact", Description = "getlastfivepaymentsbycontactid", UniqueName = "galmelio_transact_payments_getlastfivepaymentsbycontactid", MethodName = "getlastfivepaymentsbycontactid", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Payment>>> GetLastFivePaymentsByContactIdAsync(SelectRequest srequest, long ContactId)
        {

            // Result is filled only when the query returns data, the same as in the other two
            // lists.
            SelectResponse<List<Payment>> infoList = new SelectResponse<List<Payment>>();

            Exp exp = Exp.Eq("p.contactid", ContactId);

            var Cols = new[]{
                "p.paymentid",
                "p.paymentmodeid",
                "pm.paymentmodename",
                "c.contactname",
                "p.contactid",
                "CASE WHEN j.refno::text <> '0'::text THEN j.refno ELSE 'NA' END AS refno",
                "j.journaldate as paymentdate",
                "j.journalno as paymentno",
                "j.totalamount",
                "j.refdate",
                "c_orgc.contactname as orgcontactname"
            };

            // Top(5) and the OrderBy on journaldate are built into the SQL itself. The inner join
            // on orgcontactid drops payments with no matching organisation contact.
            var select = new Select()
                .From("GalmelioTransact_Payments p")
                .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "p.paymentid"))
                .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "p.contactid"))
                .InnerJoin("galmeliocrm_contacts c_orgc", Exp.EqColumns("c_orgc.contactid", "p.orgcontactid"))
                .InnerJoin("galmeliotransact_paymentmodes pm", Exp.EqColumns("pm.paymentmodeid", "p.paymentmodeid"))
                .Where(exp)
                .Distinct().Columns(Cols)
                .Top(5)
                .OrderBy("journaldate", false);
            // This sort is set on srequest separately from the OrderBy inside the query.
            srequest.SortBy(new SortList {
                new Sort ("PaymentDate", SortOrder.Descending)
            });
            var options = new SelectOptions
            {
                DefaultSort = "paymentdate",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = select.ToString(),
                __TableName = "",

            };
            var Payments_Json = await GetJsonAsync(srequest, "", options);

            // An empty result leaves Result at the default of the new response.
            if (Payments_Json.Result.Data != "")
            {
                List<Payment> infoData = System.Text.Json.JsonSerializer.Deserialize<List<Payment>>(Payments_Json.Result.Data,
                new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                infoList.Result = new List<Payment>();
                infoList.Result.AddRange(infoData);
            }
            // As in the other lists, only Result reaches the caller.
            var dt = new SelectResponse<List<Payment>>();

            dt.Result = infoList.Result;
            return dt;
        }
    }
}
