/*
 * Turns an integration payment request into a voucher payload that settles one or more credit
 * notes, and passes any other request through unchanged. It reads the payment fields and the
 * Credit_Note JSON array, then validates and parses the dates. For each credit note it either
 * reuses an existing credit-note journal or builds and saves a new one from its coupon submission.
 * Each credit note adds a Received allocation and a submission record. Finally it resolves the
 * series number and the payment ledger, and packs everything into an ExpandoObject for the form
 * response.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Requests;
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System.Linq;
using System.Data;
using System.Text.Json;
using System.Collections.Generic;
using Galmelio.CRM.Companies.Managers;

namespace Galmelio.Transact.Payments.ActionProviders
{

    /// <summary>
    /// This class contains the 'SAP_Payment' action
    /// </summary>
    public class SAP_PaymentActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Shape of one element of the request's Credit_Note JSON array; the same type is reused
        /// for the couponsubmission output list, where only Credit_Note_No, Payment_Txn_No and
        /// CSreferenceNumber are filled.
        /// </summary>
        public class CreditNote
        {
            public string Credit_Note_No { get; set; }
            public string Credit_Note_Issue_Date { get; set; }
            public string CSreferenceNumber { get; set; }
            /// <summary>
            /// Amount of this credit note settled by the payment; the sum over all elements must be
            /// non-zero, and for a new credit note it must equal the coupon submission's redeem
            /// value exactly.
            /// </summary>
            public decimal Adjusted_Amount { get; set; }
            /// <summary>
            /// Not read from the input; set on the output records to the request's
            /// SAP_Payment_Txn_No.
            /// </summary>
            public string Payment_Txn_No { get; set; }
        }
        /// <summary>
        /// Registration metadata for the form action; AppliedApps returns a new empty list on every
        /// read.
        /// </summary>
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.SAP_PaymentActionProvider";
        public string FormActionName => "SAP Payment";
        public string Description => "SAP_Payment ActionProvider";
        public UniqueKey UniqueId => Actions.SAP_Payment;
        public int ActionType => (int)ActionProviderType.Form;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };

        /// <summary>
        /// Produces the form response for the SAP_Payment action. When the request object has an
        /// isintegration key, it returns a rebuilt object on success and an error response with
        /// code "1" on the first failed check. The rebuilt object carries journal fields,
        /// PaymentEntries, Dues and couponsubmission. Without that key, it echoes the request
        /// object with the default primary key.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var DocParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> requestObj = obj;
            IDictionary<string, dynamic> eObj = new ExpandoObject();
            var _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var _contactManager = DependencyConfig.Resolve<IContactManager>();
            var _paymentManager = DependencyConfig.Resolve<IPaymentManager>();
            var _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var _voucherManager = DependencyConfig.Resolve<IVoucherManager>();

            // Branch is 0 when the identity has no settings; otherwise the "branchid" setting is
            // converted to long, which throws if that setting's value is not numeric.
            long branchId = selectRequest.Identity.Settings == null ? 0 : Convert.ToInt64(selectRequest.Identity.GetSetting("branchid").SettingValue);
            // Only the presence of the key matters; its value is not read here, and the output
            // always sets isintegration to true.
            if (requestObj.ContainsKey("isintegration"))
            {
                // Working state shared by the credit-note loop and the payment build:
                // customerFixed becomes 1 once a customer is pinned, and customerMismatchMessage
                // says which source pinned it.
                long firstledgerid = 0;
                long contactId = 0, secondLedgerId = 0, customerContactId = 0;
                string customerMismatchMessage = "";
                int customerFixed = 0;
                string sStageName = "Confirmed";
                string refAllocRefNo = "";

                // Each field is read through the dictionary indexer, so a missing key throws
                // KeyNotFoundException and a null value throws on ToString; the ChangeType to
                // string leaves the text unchanged.
                string paymentTxnno = Convert.ChangeType(requestObj["SAP_Payment_Txn_No"].ToString(), typeof(string)).ToString();
                var paymentDate = Convert.ChangeType(requestObj["SAP_Payment_Date "].ToString(), typeof(string)).ToString();
                var creditNoteNo = Convert.ChangeType(requestObj["SAP_Payment Document_Number"].ToString(), typeof(string)).ToString();
                var creditNoteDate = Convert.ChangeType(requestObj["SAP_Payment_Document_Date"].ToString(), typeof(string)).ToString();
                var paymentStatus = Convert.ChangeType(requestObj["Status"].ToString(), typeof(string)).ToString();
                var creditNoteArray = requestObj["Credit_Note"].ToString();
                // Deserializes the credit-note array text into typed records; everything after
                // this depends on the list being non-null.
                var creditNotes = JsonHelper.DeserializeJson<List<CreditNote>>(creditNoteArray) as List<CreditNote>;

                long seriesId = 0;
                var creditNoteJournal = new SelectResponse<Galmelio.Transact.Accounting.Infos.Journal>();
                var paymentJournal = new SelectResponse<Galmelio.Transact.Accounting.Infos.Journal>();
                List<Galmelio.Transact.Accounting.Requests.JournalAlloc> allocs = new List<Galmelio.Transact.Accounting.Requests.JournalAlloc>();

                List<decimal> PaymentAdjAmt = new List<decimal>();
                // Sums the Adjusted_Amount of all credit notes, e.g. 300 and 200 give 500; an
                // empty array sums to 0 and is rejected below.
                PaymentAdjAmt = creditNotes.Select(x => x.Adjusted_Amount).ToList();
                decimal sumOfCNAdjAmt = PaymentAdjAmt.Sum();
                // Running amount of credit notes actually settled: the adjusted amount for reused
                // journals, the journal credit total for new ones.
                decimal totalAmt = 0;

                // Collects one record per settled credit note, emitted as couponsubmission.
                List<CreditNote> couponSubmissions = new List<CreditNote>();

                #region Validations

                // Required-field checks compare against the empty string only; they stop at the
                // first missing field and return a message naming it.
                if (paymentTxnno == "")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter SAP_Payment_Txn_No");
                }
                if (paymentDate == "")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter SAP_Payment_Date");
                }
                if (creditNoteNo == "")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter SAP_Payment Document_Number");
                }
                if (creditNoteDate == "")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter SAP_Payment_Document_Date");
                }
                if (paymentStatus == "")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter Status");
                }

                // Rejects an empty credit-note list and also lists whose amounts cancel out, e.g.
                // 100 and -100.
                if (sumOfCNAdjAmt == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter CreditNote Amount");
                }

                #endregion

                // Picks a date pattern from the separator and the length of the third part:
                // "05-03-2024" gives dd-MM-yyyy, "05/03/24" gives dd/MM/yy. Text with neither
                // separator keeps the default dd-MM-yy.
                int strlength = 0;
                string formate = "dd-MM-yy";
                if (paymentDate.Contains("-"))
                {
                    formate = "dd-MM-yy";
                    strlength = paymentDate.Split("-")[2].ToCharArray().Length;
                    if (strlength == 4)
                        formate = "dd-MM-yyyy";
                }
                else if (paymentDate.Contains("/"))
                {
                    formate = "dd/MM/yy";
                    strlength = paymentDate.Split("/")[2].ToCharArray().Length;
                    if (strlength == 4)
                        formate = "dd/MM/yyyy";
                }

                // The payment date's pattern is saved before formate is reused for the document
                // date. If the document date has no separator, it inherits the payment date's
                // pattern.
                string journalFormate = formate;

                if (creditNoteDate.Contains("-"))
                {
                    formate = "dd-MM-yy";
                    strlength = creditNoteDate.Split("-")[2].ToCharArray().Length;
                    if (strlength == 4)
                        formate = "dd-MM-yyyy";
                }
                else if (creditNoteDate.Contains("/"))
                {
                    formate = "dd/MM/yy";
                    strlength = creditNoteDate.Split("/")[2].ToCharArray().Length;
                    if (strlength == 4)
                        formate = "dd/MM/yyyy";
                }

                // Parses with the invariant culture and normalises to yyyy-MM-dd before converting
                // to DateTime. Text that does not match the chosen pattern throws FormatException
                // here.
                string sJournalDate = System.DateTime.ParseExact(paymentDate, journalFormate, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                var d_journalDate = Convert.ToDateTime(sJournalDate);

                string sLastReceiptDate = System.DateTime.ParseExact(creditNoteDate, formate, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                var d_creditNoteDate = Convert.ToDateTime(sLastReceiptDate);

                // Filled only when a payment journal with this document number as remote id
                // already exists.
                bool journalExists = false;
                long journalId = 0;
                string sJournalNo = "";

                #region Existing Payment

                // Looks up a payment journal by remote id equal to the document number. If one
                // exists, its id, number, series and contact are reused, and its contact pins the
                // customer for every credit note that follows.
                if (creditNoteNo != "")
                {
                    paymentJournal = await _voucherManager.GetJournalByRemoteIdAsync(selectRequest, creditNoteNo);
                    if (paymentJournal.Result != null)
                    {
                        journalExists = true;
                        journalId = paymentJournal.Result.JournalId;
                        sJournalNo = paymentJournal.Result.JournalNo;
                        seriesId = paymentJournal.Result.SeriesId;
                        eObj["journalid"] = journalId;
                        eObj["paymentid"] = journalId;
                        eObj["journalno"] = sJournalNo;
                        eObj["tempjournalno"] = sJournalNo;
                        eObj["refdate"] = d_creditNoteDate;
                        customerContactId = paymentJournal.Result.ContactId;
                        customerFixed = 1;
                        customerMismatchMessage = "This payment transaction already has a customer and entire transaction should belong to the same customer.";
                    }
                    else
                    {
                        // No existing payment: ids are 0 so the payload describes a new payment.
                        eObj["journalid"] = 0;
                        eObj["paymentid"] = 0;
                        eObj["refdate"] = d_creditNoteDate;
                    }
                }

                #endregion

                // Holds one message per credit note skipped as already paid; the request fails
                // only if every credit note was skipped.
                List<string> errors = new List<string>();

                #region Credit Notes

                if (creditNotes.Count > 0)
                {
                    // debitTotal and creditTotal live outside the loop; they are recomputed only
                    // for newly built journals and keep their previous values for reused ones.
                    var ledgerResult = new SelectResponse<Galmelio.Transact.Accounting.Infos.Ledger>();
                    decimal debitTotal = 0, creditTotal = 0;

                    foreach (var creditNote in creditNotes)
                    {
                        var journal = new Galmelio.Transact.Accounting.Requests.Journal();
                        var journalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
                        var journalInfo = new Galmelio.Transact.Accounting.Infos.Journal();
                        refAllocRefNo = creditNote.Credit_Note_No;
                        string csReferenceNumber = creditNote.CSreferenceNumber;
                        string creditNoteNumber = creditNote.Credit_Note_No;
                        string creditNoteIssueDate = creditNote.Credit_Note_Issue_Date;
                        decimal adjustedAmount = creditNote.Adjusted_Amount;

                        // A journal whose number equals the credit note number means the credit
                        // note already exists and only needs an allocation against it.
                        creditNoteJournal = await _voucherManager.GetJournalAsync(selectRequest, creditNoteNumber);
                        if (creditNoteJournal.Result != null)
                        {
                            // A non-zero adjusted amount on the credit note's allocation marks it
                            // as already paid; it is recorded in errors and skipped.
                            var creditNoteAlloc = await _voucherManager.GetJournalAllocAsync(selectRequest, creditNoteNumber);
                            if (creditNoteAlloc.Result != null)
                            {
                                if (creditNoteAlloc.Result.AdjustedAmount != 0)
                                {
                                    errors.Add("Payment already done for this Credit Note " + creditNoteNumber);
                                    continue;
                                }
                            }

                            eObj["journaldate"] = d_journalDate;
                            eObj["refno"] = csReferenceNumber;
                            eObj["refdate"] = d_creditNoteDate;
                            secondLedgerId = creditNoteJournal.Result.SecondLedgerId;

                            // Restricts allocations to AllocTypeId 1. The filter is set on the
                            // shared selectRequest and stays on it for the calls that follow.
                            var allocFilter = Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 1);
                            selectRequest.Filter(allocFilter);
                            var existingAllocs = await _voucherManager.GetJournalAllocsAsync(selectRequest, creditNoteJournal.Result.JournalId);

                            // Due for an existing credit note: the note's full TotalAmount, linked
                            // to its first type-1 allocation. Indexing [0] throws if the journal
                            // has no such allocation.
                            Galmelio.Transact.Accounting.Requests.JournalAlloc existingDue = new Galmelio.Transact.Accounting.Requests.JournalAlloc
                            {
                                JournalAllocId = 0,
                                LedgerId = secondLedgerId,
                                Debit = creditNoteJournal.Result.TotalAmount,
                                Credit = 0,
                                AllocType = JournalAllocType.Received,
                                AllocTypeId = (int)JournalAllocType.Received,
                                RefAllocId = existingAllocs.Result[0].JournalAllocId
                            };
                            allocs.Add(existingDue);

                            var existingSubmission = new CreditNote();
                            existingSubmission.Credit_Note_No = creditNoteJournal.Result.JournalNo;
                            existingSubmission.Payment_Txn_No = paymentTxnno;
                            existingSubmission.CSreferenceNumber = csReferenceNumber;
                            couponSubmissions.Add(existingSubmission);
                            // Counts the requested adjusted amount, not the journal total, toward
                            // the payment total.
                            totalAmt += adjustedAmount;
                            continue;
                        }

                        string notes = "Credit Note Issued";

                        // Looks for any journal already holding this coupon submission number as
                        // RefNo. If the first match carries a different journal number, the
                        // submission belongs to another credit note and the request fails.
                        var refSelect = new Select().AllColumns().From(new string[] { journalInfo.__TableName }).Where("RefNo", csReferenceNumber);
                        var refParams = new List<Parameter>();
                        refParams.Add(new Parameter("RefNo", csReferenceNumber));
                        var refTable = await GetDataTableAsync(selectRequest, refSelect, refParams);
                        if (refTable.Rows.Count != 0)
                        {
                            if (refTable.Rows[0]["journalno"].ToString() != creditNoteNumber)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "This coupon submission " + csReferenceNumber + " has another credit note " + refTable.Rows[0]["journalno"]?.ToString());
                            }
                        }
                        if (creditNoteJournal.Result != null)
                            requestObj["journalid"] = creditNoteJournal.Result.JournalId;

                        // Same separator and year-length rule as the payment date. An issue date
                        // with neither separator keeps whatever pattern formate last held.
                        if (creditNoteIssueDate.Contains("-"))
                        {
                            formate = "dd-MM-yy";
                            strlength = creditNoteIssueDate.Split('-')[2].ToCharArray().Length;
                            if (strlength == 4)
                                formate = "dd-MM-yyyy";
                        }
                        else if (creditNoteIssueDate.Contains("/"))
                        {
                            formate = "dd/MM/yy";
                            strlength = creditNoteIssueDate.Split('/')[2].ToCharArray().Length;
                            if (strlength == 4)
                                formate = "dd/MM/yyyy";
                        }
                        string sIssueDate = System.DateTime.ParseExact(creditNoteIssueDate, formate, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                        var d_issueDate = Convert.ToDateTime(sIssueDate);

                        // A new credit note can be built only from a coupon submission; with no
                        // reference number, journalEntries stays empty and the save step below
                        // returns an error.
                        if (csReferenceNumber != null && csReferenceNumber != "")
                        {
                            #region Coupon Submission

                            // Reads the payout request whose code equals the reference number,
                            // joined to its contact for the customer name. It also returns the
                            // redeem value, the linked credit note number and the version guid.
                            var submissionSelect = new Select().AllColumns().From(new string[] { "(select galmeliotransact_payoutrequest.payoutrequestdate as submissiondate,galmeliotransact_payoutrequest.code as submissionno,galmeliotransact_payoutrequest.creditnotenumber as creditnotenumber, galmeliotransact_payoutrequest.redeemvalue as totalcouponvalue,GalmelioCrm_Contacts.contactid, GalmelioCrm_Contacts.contactname as customername,galmeliotransact_payoutrequest.versionguid  from   galmeliotransact_payoutrequest inner join GalmelioCrm_Contacts on galmeliotransact_payoutrequest.contactid=GalmelioCrm_Contacts.contactid)q" }).Where("submissionno", csReferenceNumber);
                            var submissionParams = new List<Parameter>();
                            submissionParams.Add(new Parameter("submissionno", csReferenceNumber));
                            var submissionTable = await GetDataTableAsync(selectRequest, submissionSelect, submissionParams);

                            long submissionContactId = 0;
                            string customerName = "";
                            decimal totalCouponValue = 0;
                            string versionGuid = "";
                            string linkedCreditNoteNo = "";
                            DateTime submissionDate = DateTime.MinValue;

                            if (submissionTable != null)
                            {
                                if (submissionTable.Rows.Count != 0)
                                {
                                    // When several rows match, the values of the last row are the
                                    // ones kept.
                                    foreach (DataRow row in submissionTable.Rows)
                                    {
                                        submissionContactId = (long)row["contactid"];
                                        contactId = (long)row["contactid"];
                                        totalCouponValue = (decimal)row["totalcouponvalue"];
                                        customerName = row["customername"].ToString();
                                        submissionDate = (DateTime)row["submissiondate"];
                                        versionGuid = row["versionguid"].ToString();
                                        linkedCreditNoteNo = row["creditnotenumber"].ToString();
                                        // The first submission seen pins the customer unless an
                                        // existing payment already did. Later credit notes must
                                        // then match that contact.
                                        if (customerFixed == 0)
                                        {
                                            customerContactId = (long)row["contactid"];
                                            customerMismatchMessage = "All Credit Notes should belong to the same customer";
                                        }
                                    }
                                    customerFixed = 1;

                                    // Compares the pinned customer with this submission's contact.
                                    // The error text depends on the source: the existing-payment
                                    // message or the same-customer message.
                                    if (customerContactId != submissionContactId)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", customerMismatchMessage);
                                    }
                                    // A submission already tied to a credit note may only be
                                    // settled under that same credit note number.
                                    if (linkedCreditNoteNo != null && linkedCreditNoteNo != "")
                                    {
                                        if (linkedCreditNoteNo != creditNoteNumber)
                                        {
                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "This coupon submission " + csReferenceNumber + " has another credit note " + linkedCreditNoteNo);
                                        }
                                    }
                                    // The adjusted amount must equal the coupon value exactly;
                                    // e.g. a value of 500 with 450 requested fails with the "less
                                    // than" message, and with 550 it fails with the "more than"
                                    // message.
                                    if (totalCouponValue < adjustedAmount)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Payment Amount " + adjustedAmount.ToString() + " is more than Credit Note Value " + totalCouponValue.ToString());
                                    }
                                    if (totalCouponValue > adjustedAmount)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Payment Amount " + adjustedAmount.ToString() + " is less than Credit Note Value " + totalCouponValue.ToString());
                                    }

                                    // Writes the submission's contact onto the incoming request
                                    // object, adding the key if absent.
                                    if (requestObj.ContainsKey("contactid"))
                                        requestObj["contactid"] = contactId;
                                    else
                                        requestObj.Add("contactid", contactId);

                                    // Two balanced lines: the customer is credited and the coupons
                                    // ledger is debited by the coupon value. For 500 that is
                                    // credit 500 and debit 500.
                                    var ledgerEntry = new Galmelio.Transact.Accounting.Requests.JournalEntry
                                    {
                                        JournalEntryId = 0,
                                        JournalId = 0,
                                        LedgerName = customerName,
                                        LedgerGroup = "Sundry Debitors",
                                        Debit = 0,
                                        Credit = totalCouponValue,
                                        ContactId = contactId
                                    };
                                    journalEntries.Add(ledgerEntry);

                                    ledgerEntry = new Galmelio.Transact.Accounting.Requests.JournalEntry
                                    {
                                        JournalEntryId = 0,
                                        JournalId = 0,
                                        LedgerName = "Coupons Credit Note",
                                        LedgerGroup = "Sundry Creditors",
                                        Debit = totalCouponValue,
                                        Credit = 0,
                                        ContactId = 0
                                    };
                                    journalEntries.Add(ledgerEntry);
                                }
                                else
                                {
                                    // A non-null but empty result means the submission number is
                                    // unknown and the request fails. A null table skips this block
                                    // and later fails on the empty-entries check.
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Coupon SubmissionNo. " + csReferenceNumber + " Does Not Exist ");
                                }
                            }

                            #endregion

                            #region Ledgers

                            // Resolves a ledger id for each entry in place. Entries with a contact
                            // are looked up by contact, the others by ledger name.
                            int index = 0;
                            foreach (var journalEntry in journalEntries)
                            {
                                long ledgerId = 0;
                                if (journalEntry.ContactId != 0)
                                    ledgerResult = await _ledgerManager.GetLedgerByContactIdAsync(selectRequest, journalEntry.ContactId);
                                else
                                    ledgerResult = await _ledgerManager.GetLedgerAsync(selectRequest, journalEntry.LedgerName);

                                if (ledgerResult.Result == null)
                                {
                                    // A missing ledger is created under the named group, itself
                                    // got or created under the "Assets" ledger type. With several
                                    // matching rows the last id wins, and no rows is an error.
                                    int ledgerTypeId = 0;
                                    var ledgerTypeSelect = new Select().Columns(new string[] { "ledgertypeid" })
                                                    .From(new string[] { "galmeliotransact_ledgertypes" }).Where("ledgertypename", "Assets");
                                    var ledgerTypeParams = new List<Parameter>();
                                    ledgerTypeParams.Add(new Parameter("ledgertypename", "Assets"));
                                    var ledgerTypeTable = await GetDataTableAsync(selectRequest, ledgerTypeSelect, ledgerTypeParams);
                                    if (ledgerTypeTable.Rows.Count != 0)
                                    {
                                        foreach (DataRow row in ledgerTypeTable.Rows)
                                        {
                                            ledgerTypeId = Convert.ToInt32(row[0]);
                                        }
                                    }
                                    else
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "LedgerType Assets Does Not Exist.");
                                    }
                                    var ledgerGroup = await _ledgerManager.GetorCreateLedgerGroupAsync(selectRequest, journalEntry.LedgerGroup, ledgerTypeId);
                                    var ledger = await _ledgerManager.GetorCreateLedgerAsync(selectRequest, journalEntry.LedgerName, journalEntry.LedgerGroup, "", journalEntry.ContactId);
                                    ledgerId = ledger.Result.LedgerId;
                                    // contactId is overwritten with the ledger's contact. The
                                    // value already written to requestObj stays as set above.
                                    contactId = ledger.Result.ContactId;
                                }
                                else
                                {
                                    ledgerId = ledgerResult.Result.LedgerId;
                                    contactId = ledgerResult.Result.ContactId;
                                }

                                journalEntries[index].LedgerId = ledgerId;
                                journalEntries[index].ContactId = contactId;
                                // Only entries whose ledger has a contact get a New allocation
                                // carrying the entry's own debit and credit; the coupons line
                                // normally gets none.
                                if (contactId != 0)
                                {
                                    var entryAlloc = new Galmelio.Transact.Accounting.Requests.JournalAlloc
                                    {
                                        JournalAllocId = 0,
                                        LedgerId = ledgerId,
                                        Debit = journalEntries[index].Debit,
                                        Credit = journalEntries[index].Credit,
                                        AllocType = JournalAllocType.New,
                                        AllocTypeId = (int)JournalAllocType.New,
                                        RefAllocId = 0
                                    };
                                    var entryAllocs = new List<Galmelio.Transact.Accounting.Requests.JournalAlloc>();
                                    entryAllocs.Add(entryAlloc);
                                    journalEntries[index].JournalAllocations = entryAllocs;
                                }
                                index++;
                            }

                            #endregion

                            // The ledger with the largest debit becomes the first ledger and the
                            // one with the largest credit the second. For the pair above, the
                            // coupons ledger is first and the customer ledger second.
                            long journalFirstLedgerId = 0, journalSecondLedgerId = 0;
                            if (journalEntries != null && journalEntries.Count > 0)
                            {
                                debitTotal = Convert.ToDecimal(journalEntries.Sum(l => l.Debit));
                                creditTotal = Convert.ToDecimal(journalEntries.Sum(l => l.Credit));
                                // Rejects unbalanced entries before anything is saved.
                                if (debitTotal != creditTotal)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Credit Total and Debit Total Should be Equal");
                                }
                                // With all-zero amounts the ordering is meaningless, so both
                                // ledgers fall back to the first entry.
                                if (debitTotal == 0)
                                {
                                    journalFirstLedgerId = journalEntries[0].LedgerId;
                                    journalSecondLedgerId = journalEntries[0].LedgerId;
                                }
                                else
                                {
                                    journalFirstLedgerId = journalEntries.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                                    journalSecondLedgerId = journalEntries.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;
                                }
                            }

                            // The credit-note journal takes the credit note number as JournalNo,
                            // the submission number as RefNo and the submission's version guid as
                            // RefId. Its date is the parsed issue date and its RefDate is the
                            // submission date.
                            journal = new Galmelio.Transact.Accounting.Requests.Journal
                            {
                                JournalId = 0,
                                RefNo = csReferenceNumber,
                                FirstLedgerId = journalFirstLedgerId,
                                SecondLedgerId = journalSecondLedgerId,
                                TotalAmount = creditTotal,
                                ContactId = submissionContactId,
                                JournalDate = d_issueDate,
                                JournalNo = creditNoteNumber,
                                Notes = notes,
                                ReconcileDate = DateTime.MinValue,
                                BankId = 0,
                                BankRefDate = DateTime.MinValue,
                                IsSystemGenerated = false,
                                RefId = versionGuid,
                                PaymentModeId = 0,
                                DecimalPoints = 0,
                                JournalTypeId = (int)JournalApplyType.CreditNote,
                                RefDate = submissionDate
                            };
                            totalAmt += creditTotal;
                        }

                        #region Save

                        // Also reached when the submission query returned null, since no entries
                        // were added.
                        if (journalEntries.Count == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Enter CSreferenceNumber for Credit Note " + creditNoteNumber);
                        }

                        // Saves the new credit-note journal with its entries before any payment
                        // data is built; this runs once per new credit note inside the loop.
                        var saveResponse = await _voucherManager.SaveJournalAsync(request, journal, journalEntries, true);

                        // Reads the saved journal back by credit note number to get the id and
                        // second ledger it was stored with. If it cannot be found, the request
                        // fails.
                        if (creditNoteJournal.Result == null)
                        {
                            creditNoteJournal = await _voucherManager.GetJournalAsync(selectRequest, creditNoteNumber);
                        }
                        if (creditNoteJournal.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Credit Note " + creditNoteNumber + " could not be saved.");
                        }

                        Exp filter;
                        // Adds the AllocTypeId 1 condition to whatever filter selectRequest
                        // already carries, then loads the saved journal's allocations.
                        filter = selectRequest.Filter();
                        filter &= Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalAlloc.Property.AllocTypeId.ToString(), 1);
                        selectRequest.Filter(filter);
                        var savedAllocs = await _voucherManager.GetJournalAllocsAsync(selectRequest, creditNoteJournal.Result.JournalId);
                        secondLedgerId = creditNoteJournal.Result.SecondLedgerId;

                        // Due for a new credit note: debitTotal from this journal's entries,
                        // linked to the first type-1 allocation of the saved journal.
                        Galmelio.Transact.Accounting.Requests.JournalAlloc newJAlloc = new Galmelio.Transact.Accounting.Requests.JournalAlloc
                        {
                            JournalAllocId = 0,
                            LedgerId = secondLedgerId,
                            Debit = debitTotal,
                            Credit = 0,
                            AllocType = JournalAllocType.Received,
                            AllocTypeId = (int)JournalAllocType.Received,
                            RefAllocId = savedAllocs.Result[0].JournalAllocId
                        };
                        allocs.Add(newJAlloc);

                        // Records the saved journal's number with the payment transaction and
                        // submission number for the output list.
                        var submission = new CreditNote();
                        submission.Credit_Note_No = creditNoteJournal.Result.JournalNo;
                        submission.Payment_Txn_No = paymentTxnno;
                        submission.CSreferenceNumber = csReferenceNumber;
                        couponSubmissions.Add(submission);

                        #endregion
                    }

                    // Fails only when every credit note was skipped as already paid. Other
                    // failures have already returned, and a partial skip continues with the
                    // remaining notes.
                    if (errors != null && errors.Count == creditNotes.Count)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("Error", errors);
                    }
                }

                #endregion

                // Replaces the per-credit-note journaldate, refno and refdate written in the loop
                // with the payment-level values.
                eObj["journaldate"] = d_journalDate;
                eObj["refno"] = paymentTxnno;
                eObj["refdate"] = d_creditNoteDate;

                List<Galmelio.Transact.Accounting.Requests.JournalEntry> le = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();
                int mode = 0;
                var paymentMode = new Galmelio.Transact.Accounting.Requests.JournalEntry();
                string modeStr = "Upi";
                // The mode name is fixed to "Upi". Enum.Parse throws if PaymentMode has no such
                // member, and a member whose value is 0 is rejected below.
                int modeVal = (int)System.Enum.Parse(typeof(PaymentMode), modeStr);

                if (modeVal != 0)
                {
                    mode = modeVal;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "PaymentMode Does Not Exist.");
                }

                #region Series

                // A new payment gets its number from the series named "Payment", generated for the
                // journalno column of the journals table at the current time. An existing payment
                // keeps the number and series read earlier.
                if (paymentJournal.Result == null)
                {
                    var type = "Payment";
                    var select = new Select().Columns(new string[] { "seriesid" })
                    .From(new string[] { "unibase_series" }).Where("seriesname", type);
                    var para = new List<Parameter>();
                    para.Add(new Parameter("seriesname", type));
                    var dt = await GetDataTableAsync(selectRequest, select, para);

                    if (dt.Rows.Count > 0)
                    {
                        seriesId = Convert.ToInt64(dt.Rows[0][0]);
                        var gen = new GenerateSeries
                        {
                            SeriesId = seriesId,
                            SeriesColumnName = "journalno",
                            TableName = "galmeliotransact_journals",
                            TransactionDate = DateTime.Now
                        };
                        var res = await _seriesManager.GenerateSeriesCodeAsync(request, gen);
                        // A series generation error is passed back using the manager's message.
                        if (res.Status == ResponseStatus.Error)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("error", res.Message);

                        sJournalNo = res.Result.SeriesCode;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series does not exist.");
                    }
                }

                #endregion

                // The payment side always posts to the "CreditNote Payments" ledger in the "Bank
                // Accounts" group, both got or created under the "Assets" type; its id becomes
                // firstledgerid.
                string paymentModeType = "Bank Accounts";
                string paymentTypeName = "CreditNote Payments";
                int ledtypid = 0;
                var selmstret = new Select().Columns(new string[] { "ledgertypeid" })
                                .From(new string[] { "galmeliotransact_ledgertypes" }).Where("ledgertypename", "Assets");
                var param = new List<Parameter>();
                param.Add(new Parameter("ledgertypename", "Assets"));
                var dmstret = await GetDataTableAsync(selectRequest, selmstret, param);
                if (dmstret.Rows.Count != 0)
                {
                    foreach (DataRow row in dmstret.Rows)
                    {
                        ledtypid = Convert.ToInt32(row[0]);
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "LedgerType Assets Does Not Exist.");
                }
                var lGroup = await _ledgerManager.GetorCreateLedgerGroupAsync(selectRequest, paymentModeType, ledtypid);
                SelectResponse<Galmelio.Transact.Accounting.Infos.Ledger> mstret = await _ledgerManager.GetorCreateLedgerAsync(selectRequest, paymentTypeName, paymentModeType, "", 0);

                firstledgerid = mstret.Result.LedgerId;

                // The single payment entry carries the mode and the payment ledger; its amounts
                // depend on whether the payment already exists.
                paymentMode.PaymentModeId = mode;
                paymentMode.LedgerId = firstledgerid;

                #region Paymententries

                // For an existing payment, the entry on the payment ledger supplies its entry id,
                // contact and amounts, and the totals of the existing allocations are added to
                // totalAmt. For example, 500 settled now plus 300 already allocated gives 800.
                if (journalExists)
                {
                    var ents = await _voucherManager.GetJournalEntriesAsync(selectRequest, journalId);
                    var tjentries = ents.Result;
                    var allocs1 = await _voucherManager.GetJournalAllocsAsync(selectRequest, journalId);
                    var allocslist = allocs1.Result;
                    if (tjentries != null)
                    {
                        var jentry = tjentries.Find(x => x.LedgerId == firstledgerid);
                        if (jentry != null)
                        {
                            paymentMode.JournalEntryId = jentry.JournalEntryId;
                            paymentMode.ContactId = jentry.ContactId;
                            paymentMode.Credit = jentry.Credit;
                            paymentMode.Debit = jentry.Debit;
                        }
                    }

                    if (allocslist != null)
                    {
                        var aacAmts = allocslist.Select(x => x.TotalAmount).ToList();
                        totalAmt = totalAmt + aacAmts.Sum();
                    }

                    paymentMode.TotalAmount = totalAmt;
                    paymentMode.PaymentAmount = totalAmt;
                }
                else
                {
                    // A new payment uses the requested sum of adjusted amounts for the entry,
                    // while paymentamount and totalamount below use totalAmt.
                    paymentMode.TotalAmount = sumOfCNAdjAmt;
                    paymentMode.PaymentAmount = sumOfCNAdjAmt;
                }

                le.Add(paymentMode);

                #endregion

                // Builds the payload: the document number as remoteid, the status text as notes,
                // secondledgerid from the last credit-note journal read, and the resolved series,
                // number and mode.
                eObj["paymentamount"] = totalAmt;
                eObj["totalamount"] = totalAmt;
                eObj["remoteid"] = creditNoteNo;
                eObj["notes"] = paymentStatus;
                eObj["isintegration"] = true;
                eObj["journalno"] = sJournalNo;
                eObj["tempjournalno"] = sJournalNo;
                eObj["decimalpoints"] = 0.00;
                eObj["paymenttypeid"] = (int)PaymentType.PaymentAdjusment;
                eObj["firstledgerid"] = firstledgerid;
                eObj["secondledgerid"] = secondLedgerId;
                eObj["issystemgenerated"] = false;
                // journalstatusid is assigned twice; the later assignment leaves it Confirmed.
                eObj["journalstatusid"] = (int)JournalStatus.Draft;
                eObj["paymentmodeid"] = mode;
                eObj["advanceamount"] = 0;
                eObj["paymentstatusid"] = (int)Payments.Enums.PaymentStatus.ReceiptAdvancePartiallyAdjusted;
                eObj["journalstatusid"] = (int)JournalStatus.Confirmed;
                eObj["journaltypeid"] = (int)JournalApplyType.Voucher;
                eObj["seriesid"] = seriesId;
                // All three contact fields come from the last credit-note journal read in the
                // loop, which the customer checks above keep consistent across credit notes.
                eObj["contactid"] = creditNoteJournal.Result.ContactId;
                eObj["payment_orgcontactid"] = creditNoteJournal.Result.ContactId;
                eObj["payment_contactid"] = creditNoteJournal.Result.ContactId;
                eObj["paymentaccountid"] = 0;
                eObj["refallocrefno"] = refAllocRefNo;
                eObj["stageid"] = 0;
                eObj["PaymentEntries"] = le;
                eObj["Wallets"] = "";
                eObj["refno"] = paymentTxnno;
                eObj["stagename"] = sStageName;
                // Dues holds one Received allocation per settled credit note, each linked to that
                // note's original allocation.
                eObj["Dues"] = allocs;
                eObj["couponsubmission"] = couponSubmissions;

                eObj["journal_seriesid"] = seriesId;
                eObj["journal_paymentmodeid"] = mode;

                eObj["branchid"] = branchId;

                object cObj = new ExpandoObject();
                // Serializes the dictionary and deserializes it back as an ExpandoObject, so the
                // typed entry, allocation and submission lists come out as plain nested data.
                string json_str = JsonSerializer.Serialize(eObj);
                cObj = JsonHelper.DeserializeJson(json_str, typeof(ExpandoObject), null);

                var feedBackForm1 = new FormActionResponse();
                feedBackForm1.Obj = cObj as ExpandoObject;
                feedBackForm1.PkValue = defaultPKValue;

                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", feedBackForm1);
            }
            else
            {

                // Non-integration requests are returned as received, keyed by the default primary
                // key value.
                var feedBackForm = new FormActionResponse();
                feedBackForm.Obj = obj as ExpandoObject;
                feedBackForm.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", feedBackForm);
            }
        }

    }

}
