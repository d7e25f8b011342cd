/*
 * Records a payment or receipt against an existing invoice by filling a dynamic form and saving it
 * through the form manager. The payment type picks the create form, then the invoice, its journal
 * allocations, its payment term and the term item matching the days since the invoice date are
 * loaded in that order; a missing form, invoice or allocation list ends the call with an error
 * response. A late fee is worked out from the term item as a percentage, a flat amount or a
 * day-based amount, and rounded. The default series, the ledger from series settings and the
 * invoice's allocation then feed one payment entry, one advance allocation and one dues
 * allocation, which are serialized into the form payload. Any exception becomes an error response
 * carrying its message.
 */
using Galmelio.CRM.Contacts.Enums;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.CRM.Leads.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Requests;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Dynamic;
using System.Text.Json;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;

using Payment = Galmelio.Transact.Payments.Infos.Payment;
namespace Galmelio.Transact.Payments.Managers
{
    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>
        /// Returns a Payment holding only the id produced by the form save; every failure path
        /// returns an error response instead of throwing.
        /// </summary>
        public async Task<ActionResponse<Payment>> SavePaymentByInvoiceDataAsync(ActionRequest request, Payments.Requests.Payment paymentReq)
        {
            try
            {
                var selectReq = SelectRequest.FromRequest(request);
                IFormManager formManager = DependencyConfig.Resolve<IFormManager>();
                IInvoiceManager invoice = DependencyConfig.Resolve<IInvoiceManager>();
                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                IPaymentTermManager paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
                // Enum.Parse on a numeric string succeeds even for values not declared in
                // PaymentType, so messages built from paymentType may show the bare number; a
                // non-numeric string throws and lands in the catch below.
                var paymentType = Enum.Parse(typeof(PaymentType), paymentReq.PaymentTypeId.ToString());
                string formCode = "Galmelio_Extension_Transact_Receipt_App_Receipt_CreateForm";
                // The receipt form is the default, and only a PaymentTypeId equal to
                // PaymentType.Payment switches to the payments create form.
                if (paymentReq.PaymentTypeId == (int)PaymentType.Payment)
                {
                    formCode = "Galmelio_Extension_Transact_Payments_App_Payments_CreateForm";
                }
                var formRes = await formManager.GetFormAsync(selectReq, formCode);
                if(formRes?.Result != null)
                {
                    // An InvoiceId of zero is rejected before any invoice lookup is made.
                    if(paymentReq.InvoiceId == 0)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("1", $"Invoice not found.");
                    }
                    var invoiceRes = await invoice.GetInvoiceAsync(selectReq, paymentReq.InvoiceId);
                    if (invoiceRes?.Result == null)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("1", $"Invoice not found.");
                    }
                    var contactId = invoiceRes.Result.ContactId;
                    var orgConatctId = invoiceRes.Result.OrgContactId;
                    var lobid = invoiceRes.Result.LobId;
                    // The invoice's journal allocations are needed later to find the allocation
                    // whose Debit and Credit give the payment amount.
                    var journalalloc = await voucherManager.GetJournalAllocsAsync(selectReq, paymentReq.InvoiceId);
                    if (journalalloc?.Result == null)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("1", $"Invoice not found.");
                    }
                    decimal AmountForLateFee = 0;
                    // Tenure is the whole number of days from the invoice date to now, and it
                    // selects which payment term item applies.
                    int tenure = (DateTime.Now.Subtract(Convert.ToDateTime(invoiceRes.Result.InvoiceDate.ToString()))).Days;

                    var paymentTermRes = await paymentTermManager.GetPaymentTermAsync(selectReq, invoiceRes.Result.PaymentTermId);
                    var paymentTermitemRes = await paymentTermManager.GetPaymentTermItemAsync(selectReq, invoiceRes.Result.PaymentTermId, tenure);
                    decimal totalAmount = invoiceRes.Result.TotalAmount;
                    decimal paidAmount = invoiceRes.Result.PaidAmount;
                    decimal clearanceAmount = invoiceRes.Result.ClearanceAmount;
                    decimal assessableAmount = invoiceRes.Result.AssessableAmount;
                    DateTime dueDate = invoiceRes.Result.DueDate;
                    // Net amount is what is still owed on the invoice, e.g. total 1000, paid 300,
                    // clearance 200 gives 500.
                    decimal netAmount = totalAmount - (paidAmount + clearanceAmount);

                    // The late fee stays 0 unless both the payment term and the matching term item
                    // are found.
                    if (paymentTermitemRes?.Result != null && paymentTermRes?.Result!= null)
                    {
                        
                        if (!paymentTermitemRes.Result.EnableAging)
                        {
                            // DueTypeId 1 treats LateFee as a percentage: with LateFee 2 and
                            // netAmount 500 the fee is 10, or a percentage of assessableAmount
                            // when the term's ApplyOnAmount is set.
                            if (paymentTermitemRes.Result.DueTypeId == 1)
                            {
                                AmountForLateFee = paymentTermRes.Result.ApplyOnAmount ?
                                    (paymentTermitemRes.Result.LateFee * assessableAmount) / 100
                                    : (paymentTermitemRes.Result.LateFee * netAmount) / 100;
                            }
                            else if (paymentTermitemRes.Result.DueTypeId == 2)
                            {
                                // DueTypeId 2 takes LateFee as a flat amount; any other DueTypeId
                                // leaves the fee at 0.
                                AmountForLateFee = paymentTermitemRes.Result.LateFee;
                            }
                        }
                        else
                        {
                            decimal feePerDay = 0;
                            if (paymentTermitemRes.Result.LateFee > 0)
                            {
                                // With LateTenure 30, tenure 10, LateFee 18 and netAmount 500 this
                                // gives (20 * 18 * 500) / 36500, about 4.93.
                                feePerDay = ((paymentTermitemRes.Result.LateTenure - tenure) * paymentTermitemRes.Result.LateFee * netAmount) / 36500;
                            }
                            else
                            {
                                // Reached only when LateFee is not positive; tenure is recomputed
                                // as days past the due date and reused in the same formula, so a
                                // LateFee of 0 yields 0.
                                tenure = ((DateTime.Now.Subtract(dueDate)).Days);
                                feePerDay = ((tenure) * paymentTermitemRes.Result.LateFee * netAmount) / 36500;
                            }
                            AmountForLateFee = feePerDay;
                        }
                        // Rounding is applied after every branch, so all three fee kinds are
                        // rounded the same way.
                        AmountForLateFee = RoundHelper.AwayFromZero(selectReq, AmountForLateFee);
                    }
                    // The allocation with AllocTypeId 1 is used; its Debit and Credit are added to
                    // form the amount paid.
                    Galmelio.Transact.Accounting.Infos.JournalAlloc journalAlloc = journalalloc.Result.Find(x => x.AllocTypeId == 1);
                    decimal PaymentAmount = journalAlloc.Debit + journalAlloc.Credit;
                    long paymentSeriesId = 0;
                    var seriesres = await GetDefaultPaymentSeriesAsync(selectReq
                        , paymentReq.PaymentTypeId
                        , paymentReq.PaymentModeId);
                    // The series lookup must return a non-empty JSON string; any other result type
                    // also fails this check.
                    if (string.IsNullOrEmpty(seriesres.Result as string))
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("error", "Default Series For " +paymentType?.ToString()+ " is not found.");
                    }

                    // The series JSON is read case-insensitively into a Voucher, of which only
                    // SeriesId is used.
                    var obj = JsonSerializer.Deserialize<Galmelio.Transact.Accounting.Requests.Voucher>(
                        (string)seriesres.Result,
                        new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        });
                    paymentSeriesId = obj.SeriesId;
                    // A series that deserializes with SeriesId 0 is treated the same as no series.
                    if (paymentSeriesId == 0)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("error", "Default Series For " + paymentType?.ToString() + " is not found.");
                    }
                    var serviceId = 3;
                    var formId = 1;             
                    // The ledger for the payment entry comes from the series settings looked up
                    // with these fixed service and form ids; without settings the call fails with
                    // code 417.
                    var configSeries = await GetSeriesSettingAsync(selectReq, serviceId, formId);
                    long ledgerId = 0;
                    if (configSeries?.Result != null)
                    {
                        ledgerId = configSeries.Result.LedgerId;
                    }
                    else
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("417"
                            , "Ledger is not configured for Paymentmode");
                    }

                    // A single payment entry carries the full payment amount and the bank and
                    // reference details from the request; its id is 0.
                    List<Galmelio.Transact.Accounting.Infos.JournalEntry> Journal = new();
                    Journal.Add(new Galmelio.Transact.Accounting.Infos.JournalEntry()
                    {
                        PaymentModeId = paymentReq.PaymentModeId,
                        RefNo = paymentReq.RefNo,
                        LedgerId = ledgerId,
                        RefDate = paymentReq.RefDate,
                        ChequeNo = paymentReq.BankRefNo,
                        ChequeDate = paymentReq.BankRefDate,
                        BankId = paymentReq.BankId,
                        BankBranch = paymentReq.BankBranch,
                        PaymentAmount = PaymentAmount,
                        JournalEntryId = 0,
                        DiscountAccountId = 0,
                        PenalityAccountId = 0,
                        TDSAccountId = 0
                    });
                    // The advance allocation credits the invoice allocation's ledger with the late
                    // fee amount.
                    List<Galmelio.Transact.Accounting.Requests.JournalAlloc> AdvanceAmount = new();
                    AdvanceAmount.Add(new Galmelio.Transact.Accounting.Requests.JournalAlloc()
                    {
                        JournalAllocId = 0,
                        LedgerId = journalAlloc.LedgerId,
                        Credit = AmountForLateFee,
                        RefAllocId = 0,
                        AllocType = JournalAllocType.Advance,
                        AllocTypeId = 3
                    });
                    List<Galmelio.Transact.Accounting.Requests.JournalAlloc> Dues = new();
                    // The dues allocation adjusts the invoice allocation by the payment minus the
                    // late fee, with the fee recorded as discount: a payment of 500 with a fee of
                    // 10 credits 490.
                    Dues.Add(new Galmelio.Transact.Accounting.Requests.JournalAlloc()
                    {
                        JournalAllocId = 0,
                        Credit = PaymentAmount - AmountForLateFee,
                        RefAllocId = journalAlloc.JournalAllocId,
                        AllocType = JournalAllocType.Adjust,
                        AllocTypeId = 2,
                        Discount = AmountForLateFee,
                        TDSAmount = 0
                    });


                    // The payload is built as an ExpandoObject so its properties can be passed as
                    // named form values; most are set to the string "0", while branch, type, mode,
                    // series, bank, contact and line of business come from the request and
                    // invoice.
                    dynamic incomp = new ExpandoObject();
                    incomp.paymentid = "0";
                    incomp.journalid = "0";
                    incomp.journalno = "0";
                    incomp.journaltypeid = "0";
                    incomp.decimalpoints = "0";
                    incomp.refno = "0";
                    incomp.firstledgerid = "0";
                    incomp.secondledgerid = "0";
                    incomp.issystemgenerated = "0";
                    incomp.journalstatusid = "0";
                    incomp.branchid = invoiceRes.Result.BranchId;
                    incomp.paymenttypeid = paymentReq.PaymentTypeId;
                    incomp.tempjournalno = "0";
                    incomp.advanceamount = "0";
                    incomp.paymentstatusid = "0";
                    incomp.stageid = "0";
                    incomp.totalamount = "0";
                    incomp.paymentamount = "0";
                    incomp.journal_paymentmodeid = "0";
                    incomp.refdate = paymentReq.RefDate;
                    incomp.seriesid = paymentSeriesId;
                    incomp.paymentmodeid = paymentReq.PaymentModeId;
                    incomp.journal_seriesid = paymentSeriesId;
                    incomp.payment_contactid = "0";
                    incomp.payment_orgcontactid = "0";
                    incomp.remoteid = "0";
                    incomp.templateid = "0";
                    incomp.chequeno = paymentReq.BankRefNo;
                    incomp.bankid = paymentReq.BankId;
                    incomp.bankrefno = paymentReq.BankRefNo;
                    incomp.bankrefdate = paymentReq.BankRefDate;
                    incomp.bankbranch = paymentReq.BankBranch;
                    // The organisation contact takes precedence; the invoice's own contact is used
                    // only when OrgContactId is 0.
                    incomp.contactid = orgConatctId == 0 ? contactId : orgConatctId;
                    incomp.journaldate = DateTime.Now;
                    // The entry and allocation lists are serialized to JSON strings, so they
                    // travel as single string values inside the payload.
                    incomp.PaymentEntries = JsonSerializer.Serialize(Journal);
                    incomp.paymentaccountid = "0";
                    incomp.lobid = lobid;
                    incomp.Wallets = JsonSerializer.Serialize(AdvanceAmount);
                    incomp.Dues = JsonSerializer.Serialize(Dues);
                    incomp.notes = "";
                    incomp.isAnonymousUser = true;
                    incomp.journalallocid = 0;
                    incomp.conversionrate = 0;
                    incomp.currencyid = 0;
                    incomp.operatortype = "*";
                    // The save uses the original request rather than the select request, along
                    // with the FormId of the form loaded earlier.
                    var saveRes = await formManager.SaveDynFormAsync(request, formRes.Result.FormId, incomp);
                    if (saveRes.Status == ResponseStatus.Success)
                    {
                        // The success message is prefixed with the payment type text, and the
                        // returned Payment carries only the saved id.
                        return ActionResponse<Payment>.CreateSuccessResponse(paymentType?.ToString() + " Saved Successfully", new Payment()
                        {
                            PaymentId = saveRes.Result
                        });
                    }
                    else
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("417"
                            , saveRes.Message);
                    }
                }
                // Reached only when the create form for the payment type could not be loaded.
                return ActionResponse<Payment>.CreateErrorResponse("1", paymentType?.ToString() + " Form not found.");            
            }
            catch (Exception ex)
            {
                // Errors from parsing, lookups, deserialization or saving are reported with code
                // "1" and the exception message.
                return ActionResponse<Payment>.CreateErrorResponse("1", ex.Message);
            }
        }
    }
}
