/*
 * Posts a loan repayment as a two-line accounting journal when the loan repayment form action
 * runs. ExecuteAsync loads the loan named by the request's loanid, finds the employee's contact,
 * gets or creates that contact's ledger and picks the active voucher series. It then reads the
 * amount, date, reference and account from the request, each with a fallback key. When the
 * request's code names an existing journal, the new journal copies that journal's header and takes
 * a fresh series number; otherwise it is built from the request values. A loan stage whose
 * RefStatusId is 3 reverses the entry direction, and the saved journal's RefId carries the loan
 * id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Resources = Galmelio.HRMS.Resources;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.HRMS.Managers;
using System.Dynamic;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Forms.Requests;
using Journal = Galmelio.Transact.Accounting.Requests.Journal;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class LoanRePaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns the assembly-qualified name of the runtime type, so a subclass would report its
        /// own type rather than this one.
        /// </summary>
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName
        { get { return "LoanRePayment"; } }
        public string Description => "LoanRePayment PreActionProvider";
        public UniqueKey UniqueId
        {
            get { return Resources.Actions.LoansRepayment; }
        }
        public int ActionType { get { return 1; } }
        /// <summary>
        /// Each call returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>(); } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object idValue = providerObject.IdValue;
            var srequest = SelectRequest.FromRequest(request);
            ExpandoObject RequestObject = providerObject.RequestObject;
            List<DocParameter> DocParametersList = providerObject.DocParametersList;
            long DefaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, dynamic> reqObejct = RequestObject;

            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var loanManager = DependencyConfig.Resolve<ILoanManager>();
            // loanledgerid is only ever set to 0, so every journal and entry built below carries
            // JournalId 0 and is saved as new.
            long ledgerid = 0, loanledgerid = 0, seriesid = 0, employeeid = 0, stageId = 0, branchId = 0;
            int journalTypeId = 0;
            string journalno = string.Empty;
            // The loan id arrives as text and is converted to long for the lookup. The same value
            // is stored as the journal's RefId, which links the saved journal back to the loan.
            dynamic loanid = reqObejct["loanid"].ToString();
            decimal totalamount = default(decimal);
            // If no loan is found, employeeid and stageId stay 0 and journalno stays empty. A
            // stageId of 0 skips every stage lookup below, so no sign flip or _DSB suffix can
            // apply.
            var loanres = await loanManager.GetLoanAsync(srequest, Convert.ToInt64(loanid));
            if (loanres.Result != null)
            {
                employeeid = loanres.Result.EmployeeId;
                stageId = loanres.Result.StageId;
                journalno = loanres.Result.Code;
                totalamount = loanres.Result.LoanAmount;
            }
            var contactres = await contactManager.GetContactAsync(srequest, employeeid);
            string contactname = contactres.Result.ContactName;
            long contactid = contactres.Result.ContactId;
            // Gets the employee's own ledger, keyed by contact name and id under "Current assets".
            // This ledger is the counter side of every entry posted below.
            var ledgerres = await ledgerManager.GetorCreateLedgerAsync(srequest, contactname, "Current assets", "EB", contactid);
            string transtype = "Galmelio_Extension_Transact_Vouchers_App_Vouchers";
            // The installed voucher app supplies the InstalledAppId stamped on the journal and
            // scopes the series lookup. If no active series exists, seriesid stays 0.
            var appres = appManager.GetInstalledAppAsync(srequest, transtype).Result;
            if (ledgerres != null)
            {
                ledgerid = ledgerres.Result.LedgerId;
            }
            if (appres.Result != null)
            {
                var seriesres = await seriesManager.GetActiveSeriesAsync(srequest, appres.Result.InstalledAppId);
                if (seriesres.Result != null)
                {
                    seriesid = seriesres.Result.SeriesId;
                }
            }
            Decimal repamount = 0;
            dynamic repaymentdate = DateTime.Now.Date;
            long accountid = 0;
            object paymentmode = 0;
            string referencenumber = string.Empty;
            // A request code takes precedence over the loan's code as the journal number.
            if (reqObejct.ContainsKey("code"))
            {
                journalno = Convert.ToString(reqObejct["code"].ToString());
            }
            if (reqObejct.ContainsKey("repaymentamount"))
            {
                repamount = Convert.ToDecimal(reqObejct["repaymentamount"].ToString());
            }
            // A zero repayment amount, or a missing key, falls back to installmentamount. A real
            // zero therefore cannot be posted while an installment amount is present.
            if (repamount == 0)
            {
                if (reqObejct.ContainsKey("installmentamount"))
                {
                    repamount = Convert.ToDecimal(reqObejct["installmentamount"].ToString());
                }
            }
            // The date comes from repaymentdate, then from a non-empty installmentstartdate, and
            // otherwise stays as today's date.
            if (reqObejct.ContainsKey("repaymentdate"))
            {
                repaymentdate = Convert.ToDateTime(reqObejct["repaymentdate"].ToString());
            }
            else
            {
                if (reqObejct.ContainsKey("installmentstartdate"))
                {
                    if (!string.IsNullOrEmpty(reqObejct["installmentstartdate"].ToString()))
                    {
                        repaymentdate = Convert.ToDateTime(reqObejct["installmentstartdate"].ToString());
                    }
                }
            }
            if (reqObejct.ContainsKey("referencenumber"))
            {
                referencenumber = Convert.ToString(reqObejct["referencenumber"].ToString());
            }
            // When both keys are present, refno is read second and wins over referencenumber.
            if (reqObejct.ContainsKey("refno"))
            {
                referencenumber = Convert.ToString(reqObejct["refno"].ToString());
            }
            if (reqObejct.ContainsKey("depositaccountid"))
            {
                accountid = Convert.ToInt64(reqObejct["depositaccountid"].ToString());
            }
            // Likewise, accountid overrides depositaccountid. Either one becomes the cash or bank
            // side of the journal.
            if (reqObejct.ContainsKey("accountid"))
            {
                accountid = Convert.ToInt64(reqObejct["accountid"].ToString());
            }
            if (reqObejct.ContainsKey("paymentmode"))
            {
                paymentmode = Convert.ToString(reqObejct["paymentmode"].ToString());
            }
            var journalresult = new SelectResponse<Galmelio.Transact.Accounting.Infos.Journal>();
            // Only a non-empty code triggers a lookup of an existing journal by number. Otherwise
            // journalresult.Result stays null and the new-journal branch below runs.
            if (reqObejct.ContainsKey("code"))
            {
                if (!string.IsNullOrEmpty(reqObejct["code"].ToString()))
                {
                    journalno = Convert.ToString(reqObejct["code"].ToString());
                    var response = await voucherManager.GetJournalAsync(srequest, journalno);
                    journalresult.Result = response.Result;
                }
            }
            var jourtypeslist = await voucherManager.GetJournalTypesAsync(srequest);
            // Falls back to branch 0 when the identity has no settings at all. Otherwise the
            // branchid setting is parsed to a long.
            branchId = (srequest.Identity.Settings == null) ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
            // With an empty type list, journalTypeId stays 0.
            if (jourtypeslist.Result.Count > 0)
            {
                journalTypeId = jourtypeslist.Result.Find(o => o.JournalTypeName == "Journals").JournalTypeId;
            }
            Journal journal = new Journal();
            var journalentries = new List<JournalEntry>();
            var journalAdjustments = new List<JournalAlloc>();
            // This branch handles an existing journal. The new journal reuses its ledgers, total,
            // contact, branch, type and currency, takes the repayment date, and records the old
            // journal number in RefNo.
            if (journalresult.Result != null)
            {
                // The number is cleared first, so if the old journal has no series the new one is
                // saved with an empty number.
                journalno = "";
                if (reqObejct.ContainsKey("repaymentdetailid"))
                {
                    long repaymentdetailid = Convert.ToInt64(reqObejct["repaymentdetailid"].ToString());
                    if (repaymentdetailid == 0)
                    {
                        loanledgerid = 0;
                    }
                }
                if (journalresult.Result.SeriesId != 0)
                {
                    var seriesreq = new GenerateSeries()
                    {
                        SeriesId = journalresult.Result.SeriesId,
                        SeriesColumnName = "journalno",
                        TableName = "galmeliotransact_journals",
                        TransactionDate = journalresult.Result.JournalDate,
                    };
                    // Generates the next code for the old journal's series, dated by the old
                    // journal's date. On failure the action returns the error and nothing is
                    // saved.
                    var response = await seriesManager.GenerateSeriesCodeAsync(request, seriesreq);
                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", response.Message);
                    }
                    else
                    {
                        journalno = response.Result.SeriesCode;
                    }
                }
                journal = new Journal { JournalId = loanledgerid, FirstLedgerId = journalresult.Result.FirstLedgerId, SecondLedgerId = journalresult.Result.SecondLedgerId, TotalAmount = journalresult.Result.TotalAmount, ContactId = journalresult.Result.ContactId, JournalDate = Convert.ToDateTime(repaymentdate.ToString()), JournalNo = journalno, RefNo = journalresult.Result.JournalNo, InstalledAppId = appres.Result.InstalledAppId, JournalStatusId = 2, BranchId = journalresult.Result.BranchId, JournalTypeId = journalresult.Result.JournalTypeId, SeriesId = seriesid, isNew = true, ConversionRate = journalresult.Result.ConversionRate, CurrencyId = journalresult.Result.CurrencyId, RefId = Convert.ToString(loanid) };
                if (stageId != 0)
                {
                    var stageres = await stageManager.GetStageAsync(srequest, stageId);
                    if (stageres.Result != null)
                    {
                        // A stage with RefStatusId 3 negates the amount. The negative value
                        // reverses the debit and credit sides in the two entries below.
                        if (stageres.Result.RefStatusId == 3)
                        {
                            repamount = -repamount;
                            totalamount = -totalamount;
                        }
                    }
                }
                // Both entries post the absolute amount. For example, 500 credits the account and
                // debits the employee ledger by 500, while -500 debits the account and credits the
                // employee ledger by 500.
                journalentries.Add(new JournalEntry { CanInclude = true, JournalId = loanledgerid, Credit = (repamount >= 0) ? repamount : 0, Debit = (repamount < 0) ? -repamount : 0, JournalEntryId = 0, LedgerId = accountid, ContactId = contactid });
                journalentries.Add(new JournalEntry { CanInclude = true, JournalId = loanledgerid, Credit = (repamount < 0) ? -repamount : 0, Debit = (repamount >= 0) ? repamount : 0, JournalEntryId = 0, LedgerId = ledgerid });
                var result = await voucherManager.SaveJournalAsync(request, journal, journalentries, true);
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", result.Message);
                }
            }
            else
            {
                // This branch builds a journal from the request values alone, with a conversion
                // rate of 1 and currency 0.
                if (stageId != 0)
                {
                    var stageres = await stageManager.GetStageAsync(srequest, stageId);
                    if (stageres.Result != null)
                    {
                        if (stageres.Result.RefStatusId == 3)
                        {
                            // At RefStatusId 3 the number gains the suffix _DSB, and the full loan
                            // amount replaces the repayment amount. That amount becomes the
                            // journal's TotalAmount before it is negated below.
                            journalno += "_DSB";
                            repamount = totalamount;
                        }
                    }
                }
                journal = new Journal { JournalId = 0, FirstLedgerId = accountid, SecondLedgerId = ledgerid, TotalAmount = repamount, ContactId = contactid, JournalDate = Convert.ToDateTime(repaymentdate.ToString()), JournalNo = journalno, RefNo = referencenumber, InstalledAppId = appres.Result.InstalledAppId, JournalStatusId = 2, BranchId = branchId, JournalTypeId = journalTypeId, SeriesId = seriesid, isNew = true, ConversionRate = 1, CurrencyId = 0, RefId = Convert.ToString(loanid) };
                // The stage is looked up again, and the same RefStatusId 3 test now negates the
                // amount. This happens after TotalAmount has been set, so the header keeps the
                // positive figure.
                if (stageId != 0)
                {
                    var stageres = await stageManager.GetStageAsync(srequest, stageId);
                    if (stageres.Result != null)
                    {
                        if (stageres.Result.RefStatusId == 3)
                        {
                            repamount = -repamount;
                        }
                    }
                }
                // Sets the ledger order from the sign, overriding the initializer. For example, a
                // loan amount of 10000 at RefStatusId 3 becomes -10000, so the account comes
                // first. A positive repayment puts the employee ledger first.
                if (repamount < 0)
                {
                    journal.FirstLedgerId = accountid;
                    journal.SecondLedgerId = ledgerid;
                }
                else
                {
                    journal.FirstLedgerId = ledgerid;
                    journal.SecondLedgerId = accountid;
                }
                // The two entries mirror the existing-journal branch. Only the account entry
                // carries the contact id.
                journalentries.Add(new JournalEntry { CanInclude = true, JournalId = loanledgerid, Credit = (repamount >= 0) ? repamount : 0, Debit = (repamount < 0) ? -repamount : 0, JournalEntryId = 0, LedgerId = accountid, ContactId = contactid });
                journalentries.Add(new JournalEntry { CanInclude = true, JournalId = loanledgerid, Credit = (repamount < 0) ? -repamount : 0, Debit = (repamount >= 0) ? repamount : 0, JournalEntryId = 0, LedgerId = ledgerid });
                // SaveJournalAsync gets the full request rather than the select request. An error
                // status is returned to the caller as-is.
                var result = await voucherManager.SaveJournalAsync(request, journal, journalentries, true);
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("error", result.Message);
                }
            }
            // On success, the action returns the form's request object and default primary key
            // unchanged, not any journal data.
            var response1 = new FormActionResponse
            {
                Obj = RequestObject,
                PkValue = DefaultPKValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response1);
        }
    }

}
