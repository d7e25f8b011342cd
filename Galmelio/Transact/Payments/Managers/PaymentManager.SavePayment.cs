/*
 * Records a receipt or a payment against one or more invoices by filling in and submitting a
 * dynamic create form. It chooses the form from the payment type and loads it. It then checks that
 * invoices were given and loads their dues. Next it reads the default series, stored as voucher
 * JSON, and finds the ledger from a series setting. From these it builds one journal entry and a
 * field bag, and saves that through the form manager. The returned id is wrapped in a Payment, and
 * every failure, thrown or checked, comes back as an error response rather than an exception.
 */
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using LedgerInfo = Galmelio.Transact.Accounting.Infos.Ledger;
using Galmelio.Transact.Invoices.Infos;
using System.Dynamic;

namespace Galmelio.Transact.Payments.Managers
{
    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>
        /// The checks run in a fixed order: form, invoice list, series, then ledger. Each one
        /// returns early, so nothing is saved unless all of them pass.
        /// </summary>
        public async Task<ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>> SavePaymentAsync(ActionRequest request, global::Galmelio.Transact.Accounting.Requests.PaymentEntryRequest paymentReq)
        {
            try
            {
                // This select request is used only for lookups; the final save at the end receives
                // the original ActionRequest instead.
                SelectRequest sRequest = SelectRequest.FromRequest(request);
                // Managers are resolved from the dependency container on every call rather than
                // held as fields.
                var formManager = DependencyConfig.Resolve<IFormManager>();
                var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                var paymentTerm = DependencyConfig.Resolve<IPaymentTermManager>();
                // Parsing the numeric id as a string gives the enum name for defined values, used
                // in messages. An undefined number still parses, so messages then show the bare
                // number, for example "5 Saved Successfully".
                var paymenttypename = Enum.Parse(typeof(PaymentType), paymentReq.PaymentTypeId.ToString());
                // The receipt form is the default, and only PaymentType.Payment switches to the
                // payments form, so every other type id is saved as a receipt.
                var formname = "Galmelio_Extension_Transact_Receipt_App_Receipt_CreateForm";
                if(paymentReq.PaymentTypeId == (int)PaymentType.Payment)
                {
                    formname = "Galmelio_Extension_Transact_Payments_App_Payments_CreateForm";
                }
                var formResponse = await formManager.GetFormAsync(sRequest, formname);

                // A null Result means the form could not be loaded; that case is answered at the
                // final else with a "Form not found" error.
                if (formResponse.Result != null)
                {
                    // An empty list is rejected here. A null InvoiceIds throws instead and is
                    // turned into a code "1" error by the catch block.
                    if(paymentReq.InvoiceIds.Count==0)
                    {
                        return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("1", "Invoice not found.");
                    }

                    var dueResponse = new SelectResponse<List<Galmelio.Transact.Accounting.Requests.JournalAlloc>>();

                    long branchid = 0;
                    long contactid = 0;
                    // The whole dues response, not just its Result, is later serialized into the
                    // Dues field.
                    dueResponse = await GetDuesComponentDataAsync(sRequest, paymentReq.InvoiceIds);

                    long jentryresponse = 0;
                    // The default series is looked up by both payment type and payment mode.
                    var seriesResponse = await  GetDefaultPaymentSeriesAsync(sRequest, paymentReq.PaymentTypeId, paymentReq.PaymentModeId);

                    // The `as string` cast means a non-string Result is treated the same as a
                    // missing series.
                    if (string.IsNullOrEmpty(seriesResponse.Result as string))
                    {
                        return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("error", $"Default Series For {paymenttypename} is not found.");
                    }

                    // Case-insensitive matching lets lower-case JSON keys such as "seriesid" fill
                    // Voucher.SeriesId.
                    var voucher = JsonSerializer.Deserialize<Voucher>((string)seriesResponse.Result, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    jentryresponse = voucher.SeriesId;
                    // A SeriesId of zero is treated as no series configured, giving the same
                    // message as a missing JSON string.
                    if (jentryresponse == 0)
                    {
                         return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("error", $"Default Series For {paymenttypename} is not found.");
                        
                    }

                    // The setting lookup uses the fixed pair 3 and 1 rather than
                    // paymentReq.PaymentModeId, so every request gets the ledger configured for
                    // that one pair.
                    int transactiontypeid = 3;
                    int paymentmodeid = 1;
                    var paymentAccountRespone = await GetSeriesSettingAsync(sRequest, transactiontypeid, paymentmodeid);
                    long ledgerid = 0;

                    // Without a setting there is no ledger to post to, so the save stops with code
                    // "417".
                    if (paymentAccountRespone.Result != null)
                    {
                        ledgerid = paymentAccountRespone.Result.LedgerId;
                    }
                    else
                    {
                        return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("417", "Ledger is not configured for Paymentmode");
                    }

                    // One journal entry carries the whole payment amount. Its discount, penalty
                    // and TDS accounts are zero, and JournalEntryId 0 marks it as new.
                    List<Galmelio.Transact.Accounting.Infos.JournalEntry> dynamicLists = new();

                    dynamicLists.Add(new Galmelio.Transact.Accounting.Infos.JournalEntry
                    {
                        PaymentModeId = paymentReq.PaymentModeId,
                        RefNo = paymentReq.RefNo,
                        LedgerId = ledgerid,
                        RefDate = paymentReq.RefDate,
                        ChequeNo = paymentReq.BankRefNo,
                        ChequeDate = paymentReq.BankRefDate,
                        BankId = paymentReq.BankId,
                        BankBranch = paymentReq.BankBranch,
                        PaymentAmount = paymentReq.PaymentAmount,
                        JournalEntryId = 0,
                        DiscountAccountId = 0,
                        PenalityAccountId = 0,
                        TDSAccountId = 0,
                        
                    });

                    // The property names are the form's field names. Fields the request does not
                    // supply are sent as the string "0", while numbers, dates and ids from the
                    // request keep their own types.
                    dynamic expando = new ExpandoObject();
                    expando.paymentid = "0";
                    expando.journalid = "0";
                    expando.journalno = "0";
                    expando.journaltypeid = "0";
                    expando.decimalpoints = "0";
                    expando.refno = "0";
                    expando.firstledgerid = "0";
                    expando.secondledgerid = "0";
                    expando.issystemgenerated = "0";
                    expando.journalstatusid = "0";
                    expando.branchid = paymentReq.BranchId;
                    expando.paymenttypeid = paymentReq.PaymentTypeId;
                    expando.tempjournalno = "0";
                    expando.advanceamount = "0";
                    expando.paymentstatusid = "0";
                    expando.stageid = "0";
                    expando.totalamount = "0";
                    expando.paymentamount = "0";
                    expando.journal_paymentmodeid = "0";
                    expando.refdate = paymentReq.RefDate;
                    // The same series id fills both the payment series and the journal series
                    // fields.
                    expando.seriesid = jentryresponse;
                    expando.paymentmodeid = paymentReq.PaymentModeId;
                    expando.journal_seriesid = jentryresponse;
                    expando.payment_contactid = "0";
                    expando.payment_orgcontactid = "0";
                    expando.remoteid = "0";
                    expando.templateid = "0";
                    expando.chequeno = paymentReq.BankRefNo;
                    expando.bankid = paymentReq.BankId;
                    expando.bankrefno = paymentReq.BankRefNo;
                    expando.bankrefdate = paymentReq.BankRefDate;
                    expando.bankbranch = paymentReq.BankBranch;
                    // Both locals are still zero here, so contactid is always sent as 0.
                    expando.contactid = (contactid == 0) ? branchid : contactid;
                    // The journal date is the server's local time at save, independent of the
                    // request's RefDate.
                    expando.journaldate = DateTime.Now;

                    // Nested collections are sent as JSON strings rather than objects.
                    expando.PaymentEntries = JsonSerializer.Serialize(dynamicLists);
                    expando.paymentaccountid = "0";
                    expando.lobid = 0;

                    expando.Wallets = "";
                    expando.Dues = JsonSerializer.Serialize(dueResponse);
                    expando.notes = "";

                    expando.isAnonymousUser = true;
                    expando.journalallocid = 0;
                    expando.refid = paymentReq.RefId;
                    // The save uses the original request and the FormId of the form loaded
                    // earlier.
                    var responses = await formManager.SaveDynFormAsync(request, formResponse.Result.FormId, expando);
                    if (responses.Status == ResponseStatus.Success)
                    {
                        var payment = new global::Galmelio.Transact.Payments.Infos.Payment();
                        // On success, the save's Result is taken as the new payment's id; it is
                        // the only property set on the returned Payment.
                        payment.PaymentId = responses.Result;
                        return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateSuccessResponse($"{paymenttypename} Saved Successfully", payment);
                    }
                    else
                    {
                        return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("417", responses.Message);
                    }


                }
                else
                {
                    return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("1", $"{paymenttypename} Form not found.");
                }

            }
            catch (Exception ex)
            {

                // Any exception, including a failed enum parse or a JSON error, becomes a code "1"
                // error that carries the exception message.
                return ActionResponse<global::Galmelio.Transact.Payments.Infos.Payment>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
