/*
 * Turns a submitted payment portability form into a journal payload. It reads the form fields from
 * the expando and resolves the contact, branch and ledgers through the CRM and accounting
 * managers. It then rewrites the posted payment entries and validates the cheque entries,
 * returning an error response before any journal data is built. Next it builds one allocation
 * against the reference journal found through the first entry's RefNo, and appends the journal's
 * stored allocations. Journal entries are either built fresh or rebuilt from stored ones, and
 * everything is returned as an expando with the entries and dues serialized to JSON.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
namespace Galmelio.Transact.Payments.ActionProviders
{
    internal partial class PaymentPortabilityActionProvider : BaseManager, IFormActionProvider
    {
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue,
            ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            // One select request built from the action request is passed to every manager call
            // below, so they all share its context and base filter.
            var srequest = SelectRequest.FromRequest(request);
            var o = obj as IDictionary<string, dynamic>;
            // Managers are resolved from the dependency container on each call rather than
            // injected.
            var vManager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
            var contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            var ledgerManager = Unibase.Dependency.DependencyConfig.Resolve<ILedgerManager>();
            var paymentManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentManager>();
            var companyManager = Unibase.Dependency.DependencyConfig.Resolve<ICompanyManager>();

            dynamic res = new ExpandoObject();



            // Every field is read by exact key and turned into text, so a missing key throws and
            // numeric fields are converted again where they are used.
            var journalid = o["journalid"].ToString();
            var journalno = o["journalno"].ToString();
            var adjustedamount = o["adjustedamount"].ToString();
            var cin = o["contactid_cin"].ToString();
            var journaldate = o["journaldate"].ToString();
            var paymententries = o["PaymentEntries"].ToString();
            var paymentaccountid = o["paymentaccountid"].ToString();
            var journaltypeid = o["journaltypeid"].ToString();
            var totalamount = o["totalamount"].ToString();
            int stageId = 0;
            var branchName = o["branchid_branchname"].ToString();
            var journalstatusid = Convert.ToInt32(Convert.ChangeType(o["journalstatusid"].ToString(), typeof(object)).ToString());
            string wallets = "";
            long paymentId = 0;
            long contactId = 0;
            long ledgerId = 0;
            long paymentLedgerId = 0;
            int paymenttypeid = Convert.ToInt32(Convert.ChangeType(o["paymenttypeid"].ToString(), typeof(object)));
            int paymentModeId = 0;
            string latestNotes = "";
            string name = "";
            // Enum.ToObject accepts any integer, so an id with no matching PaymentType member
            // still yields a value instead of failing.
            PaymentType payType = (PaymentType)Enum.ToObject(typeof(PaymentType), paymenttypeid);
            long branchId = 0;

            // Without a CIN, contactId stays 0 and name stays empty, and both still go into the
            // ledger lookup below.
            if (!string.IsNullOrEmpty(cin))
            {
                // The async calls are blocked on with .Result, so they run one after another on
                // the calling thread.
                var contact = contactManager.GetContactByCINAsync(srequest, cin).Result;
                contactId = Convert.ToInt64(contact.Result.ContactId);
                var contactResponse = contactManager.GetContactByUseridAsync(srequest, contactId).Result;
                name = Convert.ToString(contactResponse.Result.ContactName);
            }

            // The branch is matched by its name; if none is found, branchId stays 0 and is copied
            // onto cheque entries and into the response.
            var branch = companyManager.GetBranchAsync(srequest, branchName).Result;
            if (branch.Result != null)
            {
                branchId = branch.Result.BranchId;
            }

            /* ledger */
            string ledgerType = "Sundry Debtors";
            // Outward payments go to a creditors ledger, and every other payment type goes to a
            // debtors ledger.
            if (payType == PaymentType.Outward)
            {
                ledgerType = "Sundry Creditors";
            }


            // The party ledger is fetched or created from the contact's name, the ledger type and
            // the "SAL" code passed as it stands.
            var ledgerResponse = ledgerManager.GetorCreateLedgerAsync(srequest, name, ledgerType, "SAL", contactId).Result;
            ledgerId = ledgerResponse.Result.LedgerId;

            // This deserialization uses default options, so property names must match
            // JournalEntry's casing, unlike the case-insensitive bank lookup below.
            List<JournalEntry> PaEntries = System.Text.Json.JsonSerializer.Deserialize<List<JournalEntry>>(paymententries);
            if (PaEntries.Count > 0)
            {
                int flag = 0;
                PaEntries = PaEntries.Select(x =>
                {
                    // Enum.Parse is case-sensitive here, so the mode name must match a PaymentMode
                    // member name exactly (or be a numeric string); otherwise it throws.
                    x.PaymentModeId = (int)Enum.Parse(typeof(Galmelio.Transact.Payments.Enums.PaymentMode), x.PortabilityPaymentModeName.ToString());
                    x.RefNo = x.RefNo;
                    x.PaymentId = x.PaymentId;
                    // Each entry is given the form's total amount, not an amount of its own.
                    x.PaymentAmount = Convert.ToDecimal(totalamount);
                    x.RefDate = Convert.ToDateTime(x.PortabilityRefDate);
                    x.IsIntegrationData = true;
                    if (x.PaymentModeId == (int)PaymentMode.Cheque)
                    {
                        x.ChequeDate = Convert.ToDateTime(x.PortabilityChequeDate);
                        if (x.ChequeDate.ToString() == "")
                        {
                            DateTime dt = DateTime.Now;
                            x.ChequeDate = Convert.ToDateTime(dt);
                        }
                        x.ChequeNo = x.ChequeNo;
                        x.BankBranch = x.BankBranch;
                        x.BankName = x.BankName;
                        x.BranchId = branchId;

                        // The bank is looked up only when a name is given and no BankId was
                        // posted.
                        if (!string.IsNullOrEmpty(x.BankName) && x.BankId == 0)
                        {
                            var jsonopt = new System.Text.Json.JsonSerializerOptions() { PropertyNameCaseInsensitive = true };
                            var jsonResp = contactManager.GetBankByNameAsync(srequest, x.BankName).Result;
                            // The single lookup result is serialized and read back as JournalEntry
                            // so its BankId can be taken; a null result becomes an empty list and
                            // BankId stays 0.
                            var list = System.Text.Json.JsonSerializer.Deserialize<List<JournalEntry>>(System.Text.Json.JsonSerializer.Serialize(jsonResp.Result == null ? new object[0] : new[] { jsonResp.Result }), jsonopt);
                            if (list.Count > 0)
                            {
                                x.BankId = list.FirstOrDefault().BankId;
                            }
                        }

                        // The checks run in order: cheque number, then bank id, then bank branch.
                        // Only the first failing check sets the flag for an entry. The flag is
                        // never cleared, so a later valid entry keeps an earlier failure, and a
                        // later failing entry overwrites it with its own code.
                        if (x.ChequeNo.ToString() == "")
                        {
                            flag = 1;
                        }
                        else if (x.BankId == 0)
                        {
                            flag = 2;
                        }
                        else if (x.BankBranch.ToString() == "")
                        {
                            flag = 3;
                        }
                    }


                    return x;
                }).ToList();

                // The flag can only be read after ToList, because Select is lazy and the lambda
                // runs only when the list is built.
                if (flag == 1)
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "ChequeNo Required");
                }
                if (flag == 2)
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "Bank Doesn't Exists");
                }
                if (flag == 3)
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "BranchName Required");
                }
            }

            // When a journal number is given, the matching journal's id becomes paymentId, and the
            // payment mode comes from the first posted entry; otherwise both stay 0.
            if (!string.IsNullOrEmpty(journalno))
            {
                var journal = vManager.GetJournalAsync(srequest, journalno).Result;
                if (journal.Result != null)
                {
                    paymentId = journal.Result.JournalId;
                }
                paymentModeId = PaEntries[0].PaymentModeId;
            }

            // The payment account ledger is required; without it the action stops here with an
            // error.
            var paymentLedger = ledgerManager.GetLedgerAsync(srequest, paymentaccountid).Result;
            if (paymentLedger.Result != null)
            {
                paymentLedgerId = paymentLedger.Result.LedgerId;
            }
            else
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "Ledger  is not configured.");
            }

            // The first posted entry's RefNo is used both as the allocation reference and as the
            // number of the reference journal loaded below.
            var refno = PaEntries[0].RefNo;
            var filters = srequest.Filter();
            // The request's own filter is narrowed to allocations whose JournalId equals the
            // form's journal id.
            filters = filters & Exp.Eq(Galmelio.Transact.Accounting.Infos.JournalAlloc.Property.JournalId.ToString(), Convert.ToInt64(journalid));
            var refJournalNo = PaEntries[0].RefNo;
            var journalallocs = vManager.GetJournalAllocsAsync(srequest, filters).Result;
            var refJournal = vManager.GetJournalAsync(srequest, refJournalNo).Result;
            // The reference journal is used only through its first allocation, whose
            // JournalAllocId links the new allocation to it.
            var refJournalId = refJournal.Result.JournalId;
            var refJournalAllocs = vManager.GetJournalAllocsAsync(srequest, refJournalId).Result;
            SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalEntry>> existingEntries = vManager.GetJournalEntriesAsync(srequest, Convert.ToInt64(journalid)).Result;

            List<JournalAlloc> journalAllocs = new List<JournalAlloc>();
            // The incoming form object is flagged as integration data, as are the entries and the
            // response.
            o["IsIntegrationData"] = true;

            JournalAlloc journalAloc = new JournalAlloc();
            journalAloc.JournalId = (long)Convert.ChangeType(journalid.ToString(), typeof(long));


            journalAloc.AllocType = JournalAllocType.Full;
            journalAloc.AllocTypeId = 2;


            journalAloc.LedgerId = paymentLedgerId;

            // A signed adjusted amount is split into credit and debit. For example, "250" gives
            // Credit 250 and Debit 0, while "-40" gives Credit 0 and Debit 40.
            journalAloc.Credit = Convert.ToDecimal(adjustedamount) >= 0 ? Convert.ToDecimal(adjustedamount) : 0;
            journalAloc.Debit = Convert.ToDecimal(adjustedamount) < 0 ? -Convert.ToDecimal(adjustedamount) : 0;
            journalAloc.Notes = "";
            journalAloc.RefNo = refno;
            journalAloc.JournalEntryId = 0;
            journalAloc.RefAllocId = refJournalAllocs.Result[0].JournalAllocId;

            // The new allocation goes first, and the journal's stored allocations are appended
            // after it.
            journalAllocs.Add(journalAloc);

            // Stored allocations are copied field by field into new objects, keeping their
            // original ids and references.
            for (int i = 0; i < journalallocs.Result.Count; i++)
            {
                journalAllocs.Add(
                                 new JournalAlloc()
                                 {
                                     JournalId = journalallocs.Result[i].JournalId,
                                     AllocTypeId = journalallocs.Result[i].AllocTypeId,
                                     Credit = journalallocs.Result[i].Credit,
                                     Debit = journalallocs.Result[i].Debit,
                                     RefNo = journalallocs.Result[i].RefNo,
                                     RefAllocId = journalallocs.Result[i].RefAllocId,
                                     JournalEntryId = journalallocs.Result[i].JournalEntryId,
                                     Notes = journalallocs.Result[i].Notes,
                                     LedgerId = journalallocs.Result[i].LedgerId
                                 });
            }




            List<JournalEntry> journalEntries = new List<JournalEntry>();
            // With no stored entries, a single entry is built from the adjusted amount and the
            // first posted entry's cheque and bank details. Otherwise the stored entries are
            // rebuilt.
            if (existingEntries.Result.Count == 0)
            {
                journalEntries.Add(new JournalEntry()
                {
                    JournalId = Convert.ToInt64(journalid),
                    Credit = Convert.ToDecimal(adjustedamount) >= 0 ? Convert.ToDecimal(adjustedamount) : 0,
                    Debit = Convert.ToDecimal(adjustedamount) < 0 ? -Convert.ToDecimal(adjustedamount) : 0,
                    JournalEntryId = 0,
                    LedgerId = paymentLedgerId,
                    PaymentModeId = Convert.ToInt32(paymentModeId),
                    PaymentAmount = Convert.ToDecimal(totalamount),
                    ContactId = contactId,
                    JournalAllocations = journalAllocs,
                    IsIntegrationData = true,
                    ChequeDate = Convert.ToDateTime(PaEntries[0].ChequeDate),
                    ChequeNo = PaEntries[0].ChequeNo,
                    BankId = PaEntries[0].BankId,
                    BankBranch = PaEntries[0].BankBranch,
                    RefDate = PaEntries[0].RefDate,
                    LedgerName = PaEntries[0].LedgerName


                });
            }
            else
            {



                for (int i = 0; i < existingEntries.Result.Count; i++)
                {
                    // Only stored entries that have a contact are carried over; the others are
                    // left out of the payload.
                    if (existingEntries.Result[i].ContactId > 0)
                    {
                        decimal journalCredit = existingEntries.Result[i].Credit;
                        // The total amount is added only to a side that is already non-zero. For
                        // example, Credit 100 and Debit 0 with a total of 50 gives Credit 150 and
                        // Debit 0.
                        if (journalCredit != 0)
                        {
                            journalCredit += Convert.ToDecimal(totalamount);
                        }
                        decimal journalDebit = existingEntries.Result[i].Debit;
                        if (journalDebit != 0)
                        {
                            journalDebit += Convert.ToDecimal(totalamount);
                        }

                        // Each rebuilt entry gets JournalEntryId 0, the form's contact and the
                        // payment ledger, and its PaymentAmount is set to the new credit. Every
                        // rebuilt entry shares the same journalAllocs list.
                        journalEntries.Add(new JournalEntry()
                        {
                            JournalId = existingEntries.Result[i].JournalId,
                            Credit = journalCredit,
                            Debit = journalDebit,
                            ContactId = contactId,
                            JournalEntryId = 0,
                            LedgerId = paymentLedgerId,
                            PaymentModeId = Convert.ToInt32(paymentModeId),
                            PaymentAmount = journalCredit,
                            JournalAllocations = journalAllocs,
                            IsIntegrationData = true,
                            ChequeDate = existingEntries.Result[i].ChequeDate,
                            ChequeNo = existingEntries.Result[i].ChequeNo,
                            BankId = existingEntries.Result[i].BankId,
                            BankBranch = existingEntries.Result[i].BankBranch,
                            RefDate = existingEntries.Result[i].RefDate,
                            LedgerName = existingEntries.Result[i].LedgerName


                        });
                    }
                }
            }


            // The response repeats the key form values and sets many other fields to fixed "0" or
            // 0 placeholders.
            res.journalid = Convert.ToInt64(journalid);
            res.journalno = journalno;
            res.adjustedamount = adjustedamount;
            res.paymenttypeid_dropdownname = "0";
            res.branchid = branchId;
            res.journalstatusid = journalstatusid;
            res.cin = cin;
            res.journaldate = journaldate;
            res.PaymentAmount = totalamount;
            res.refno = refno;
            res.RefDate = PaEntries[0].RefDate;
            res.bankid = PaEntries[0].BankId;
            res.bankbranch = PaEntries[0].BankBranch;
            res.stageid = stageId;
            res.seriesid = 0;
            res.paymentid = paymentId;
            // Entries and allocations are returned as JSON strings instead of nested objects.
            res.PaymentEntries = System.Text.Json.JsonSerializer.Serialize(journalEntries);
            res.remoteid = "0";
            res.contactid = Convert.ToInt64(contactId);
            res.paymenttypeid = paymenttypeid;
            res.paymentType = payType;
            res.paymentmodeid = paymentModeId;
            res.notes = latestNotes;
            res.totalamount = totalamount;
            res.firstledgerid = "0";
            res.secondledgerid = "0";
            res.paymentamount = totalamount;
            res.tempjournalno = "0";
            res.advanceamount = "0";
            res.paymentstatusid = "0";
            res.journal_paymentmodeid = "0";
            res.payment_contactid = "0";
            res.remoteid = "0";
            res.templateid = "0";
            res.paymentaccountid = "0";
            res.decimalpoints = "0";
            res.Wallets = wallets;
            res.Dues = System.Text.Json.JsonSerializer.Serialize(journalAllocs);
            res.journaltypeid = journaltypeid;
            res.payment_orgcontactid = "0";
            res.bankrefno = 0;
            res.bankrefdate = "0";
            res.IsIntegrationData = true;

            // The same expando that was filled above is returned as the success payload.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Sucess", res as ExpandoObject);
        }
    }
}
