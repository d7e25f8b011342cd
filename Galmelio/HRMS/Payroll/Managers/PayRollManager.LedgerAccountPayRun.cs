/*
 * Turns a pay run's salary-component amounts into balanced journal entries and hands them to the
 * payroll journal posting. LedgerAccountPayRunAsync loads the run's component rows. For net pay
 * and for each deduction group (EPF, ESI, PT, post-tax, income tax) it totals the amounts, takes
 * the ledger set on the group's first row, and looks up a named payable ledger through the ledger
 * manager. It then adds a credit to the first ledger and an equal debit to the second. All entries
 * go into one list that is posted in a single call at the end, so an unset component ledger
 * returns an error before anything is posted.
 */
namespace Galmelio.Hrms.Payroll.Managers
{
    using Galmelio.Hrms.Payroll.Entities;
    using Galmelio.Hrms.Payroll.Infos;
    using Galmelio.Hrms.Payroll.Managers.Interfaces;
    using Galmelio.Hrms.Payroll.Requests;
    using Galmelio.Transact.Accounting.Entities;
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Accounting.Managers;
    using Galmelio.Transact.Accounting.Requests;
    using Ledger = Galmelio.Transact.Accounting.Infos.Ledger;
    using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Unibase.Dependency;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Objects;
    using Unibase.Platform.Series.Managers;

    /// <summary>
    /// Represents the payroll manager class.
    /// </summary>
    internal partial class PayRollManager : BaseManager, IPayRollManager
    {
        /// <summary>
        /// Posts the payrun amounts to the ledgers.
        /// </summary>
        /// <param name="aRequest">The request</param>
        /// <param name="PayRunId">PayRunId</param>
        /// <returns>The ledger posting response.</returns>
        public async Task<ActionResponse<LedgerAccoutSetting>> LedgerAccountPayRunAsync(ActionRequest aRequest, long PayRunId)
        {
            // Converted once and reused for the component query and for every ledger lookup below.
            SelectRequest Srequest = SelectRequest.FromRequest(aRequest);
            JournalEntity jEntity = new JournalEntity();

            // Each returned row supplies ComponentTypeId, EarningTypeId, LedgerId, Amount and
            // NetPay, and the sections below select rows by the two type ids.
            var payrunledgersetting = await this.GetPayRunEmployeeComponentsForLedgerAsync(Srequest, PayRunId);
            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var LedgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var SeriesManager = DependencyConfig.Resolve<ISeriesManager>();
            var appManager = DependencyConfig.Resolve<IAppManager>();
            // When no component rows come back, no journal is built and execution falls through to
            // the success response at the end.
            if (payrunledgersetting.Result != null)
            {
                //to add jouranl entries

                List<Galmelio.Transact.Accounting.Requests.JournalEntry> jornalEntries = new List<JournalEntry>();
                // Both ids stay 0 unless the net-pay section runs; they are passed to the final
                // posting call together with the entry list.
                long payrunledgerid = 0;
                // Holds the "Salaries payable" ledger id for the final call; it stays 0 if that
                // lookup returns nothing.
                long secledgerid = 0;
                //earnings payrun
                var earningsamount = payrunledgersetting.Result.FirstOrDefault()?.NetPay ?? 0;
                // Net pay comes from the first row only, not a sum over rows; zero (or no rows)
                // skips the earnings pair, while the deduction sections below still run on their
                // own totals.
                if (earningsamount != 0)
                {
                    // The first component-type-1 row decides which ledger receives the whole
                    // net-pay credit; a ledger id of 0 there returns error code 1 with nothing
                    // posted.
                    payrunledgerid = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 1).FirstOrDefault().LedgerId;
                    if (payrunledgerid == 0)
                    {
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For Earningtypes in SalaryComponents");
                    }
                    var componenttypeid = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 1).FirstOrDefault().ComponentTypeId;
                    // Reading .Result waits synchronously for the lookup, which is asked for
                    // "Salaries payable" in group "Sundry Debtors" with source "PayRun".
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "Salaries payable", "Sundry Debtors", "PayRun", 0);

                    // If the lookup gives no ledger, secledgerid stays 0 and the debit entry below
                    // is built against ledger 0.
                    if (earningledgerInfo.Result.Result != null)
                    {
                        secledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    // Every section adds a credit and a debit of the same amount, so the list
                    // stays balanced: here net pay is credited to the component ledger and debited
                    // to the payable ledger.
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = earningsamount,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = payrunledgerid
                    });

                    // JournalId and JournalEntryId are 0 on both entries; the posting call at the
                    // end receives them in this state.
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = earningsamount,
                        JournalEntryId = 0,
                        LedgerId = secledgerid
                    });
                }

                //preTaxDeduction

                decimal Epf = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 1).Sum(x => x.Amount);
                // EPF totals every row with component type 2 and earning type 1, e.g. amounts 1800
                // and 1200 give 3000, credited to the first such row's ledger and debited to "PF
                // payable".
                if (Epf != 0)
                {

                    // Only the first matching row's ledger is used, so matching rows that name
                    // other ledgers still post under this one.
                    var preledgerid = Convert.ToInt64(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 1).FirstOrDefault().LedgerId);
                    if (preledgerid == 0)
                    {
                        // EPF, ESI and PT return the same message and code, so the error does not
                        // say which of them lacks a ledger.
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For EPF,ESI,PT,IncomeTax in SalaryComponents");
                    }
                    var componenttypeid = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2).FirstOrDefault().ComponentTypeId;
                    // Same blocking lookup pattern as the earnings section; a null result leaves
                    // the debit side on ledger 0.
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "PF payable", "Sundry Debtors", "PayRun", 0);
                    long seconaryledgerid = 0;
                    if (earningledgerInfo.Result.Result != null)
                    {
                        seconaryledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    // Credit to the configured EPF component ledger for the full total.
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = Epf,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = preledgerid
                    });

                    // Matching debit to "PF payable" keeps this pair balanced.
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = Epf,
                        JournalEntryId = 0,
                        LedgerId = seconaryledgerid
                    });
                }

                // ESI follows the EPF steps with earning type 2 and the "ESI payable" ledger.
                decimal ESI = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 2).Sum(x => x.Amount);
                if (ESI != 0)
                {
                    // The ledger again comes from the first row with component type 2 and earning
                    // type 2.
                    var preledgerid = Convert.ToInt64(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 2).FirstOrDefault().LedgerId);
                    if (preledgerid == 0)
                    {
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For EPF,ESI,PT,IncomeTax in SalaryComponents");
                    }
                    var componenttypeid = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2).FirstOrDefault().ComponentTypeId;
                    // Looked up by name "ESI payable" with the same group and source as the other
                    // payable ledgers.
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "ESI payable", "Sundry Debtors", "PayRun", 0);
                    long seconaryledgerid = 0;
                    if (earningledgerInfo.Result.Result != null)
                    {
                        seconaryledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = ESI,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = preledgerid
                    });

                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = ESI,
                        JournalEntryId = 0,
                        LedgerId = seconaryledgerid
                    });
                }
                // Professional tax repeats the pattern with earning type 3 and the "PT payable"
                // ledger.
                decimal ProfessionalTax = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 3).Sum(x => x.Amount);
                if (ProfessionalTax != 0)
                {
                    // A 0 ledger here returns the shared statutory-deduction error.
                    var preledgerid = Convert.ToInt64(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2 && x.EarningTypeId == 3).FirstOrDefault().LedgerId);
                    if (preledgerid == 0)
                    {
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For EPF,ESI,PT,IncomeTax in SalaryComponents");
                    }
                    var componenttypeid = Convert.ToInt32(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 2).FirstOrDefault().ComponentTypeId);
                    // Looked up as "PT payable"; a missing result leaves the debit entry on ledger
                    // 0.
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "PT payable", "Sundry Debtors", "PayRun", 0);
                    long seconaryledgerid = 0;
                    if (earningledgerInfo.Result.Result != null)
                    {
                        seconaryledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = ProfessionalTax,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = preledgerid
                    });

                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = ProfessionalTax,
                        JournalEntryId = 0,
                        LedgerId = seconaryledgerid
                    });
                }

                //Post Tax

                decimal PostTaxDeductions = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 3).Sum(x => x.Amount);

                // Post-tax deductions total every component-type-3 row whatever its earning type,
                // so all of them post as one pair.
                if (PostTaxDeductions != 0)
                {
                    // The first component-type-3 row's ledger takes the whole post-tax credit.
                    var postledgerid = Convert.ToInt64(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 3).FirstOrDefault().LedgerId);
                    if (postledgerid == 0)
                    {
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For PostTaxComponents in SalaryComponents");
                    }
                    var componenttypeid = Convert.ToInt32(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 3).FirstOrDefault().ComponentTypeId);
                    // The debit side goes to "PostTax payable" in the same group as the other
                    // payable ledgers.
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "PostTax payable", "Sundry Debtors", "PayRun", 0);
                    long seconaryledgerid = 0;
                    if (earningledgerInfo.Result.Result != null)
                    {
                        seconaryledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = PostTaxDeductions,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = postledgerid
                    });

                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = PostTaxDeductions,
                        JournalEntryId = 0,
                        LedgerId = seconaryledgerid
                    });
                }

                //incometax

                decimal incomeTax = payrunledgersetting.Result.Where(x => x.ComponentTypeId == 7).Sum(x => x.Amount);

                // Income tax rows are component type 7; their total is credited to the configured
                // ledger and debited to "TDS payable".
                if (incomeTax != 0)
                {

                    // Like the other sections, only the first type-7 row's ledger is checked and
                    // used.
                    var incometaxledgerid = Convert.ToInt64(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 7).FirstOrDefault().LedgerId);
                    if (incometaxledgerid == 0)
                    {

                        // This message names income tax alone, unlike the shared
                        // statutory-deduction message above.
                        return ActionResponse<LedgerAccoutSetting>.CreateErrorResponse("1", "Please Select Ledger For IncomeTax in SalaryComponents");
                    }

                    var componenttypeid = Convert.ToInt32(payrunledgersetting.Result.Where(x => x.ComponentTypeId == 7).FirstOrDefault().ComponentTypeId);
                    // Looked up as "TDS payable", again waited on through .Result.
                    Task<SelectResponse<Ledger>> earningledgerInfo = LedgerManager.GetorCreateLedgerAsync(Srequest, "TDS payable", "Sundry Debtors", "PayRun", 0);
                    long seconaryledgerid = 0;
                    if (earningledgerInfo.Result.Result != null)
                    {
                        seconaryledgerid = earningledgerInfo.Result.Result.LedgerId;
                    }
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = 0,
                        Credit = incomeTax,
                        Debit = 0,
                        JournalEntryId = 0,
                        LedgerId = incometaxledgerid
                    });

                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry
                    {
                        CanInclude = true,
                        ContactId = 0,
                        JournalId = Convert.ToInt64(0),
                        Credit = 0,
                        Debit = incomeTax,
                        JournalEntryId = 0,
                        LedgerId = seconaryledgerid
                    });
                }
                // Posting happens only here, after every section has passed its ledger check. The
                // list may be empty if all totals were zero, and the returned response is not
                // inspected, so the method reports success whatever this call returns.
                var result = await this.PayrunJournalEntriesAsync(aRequest, PayRunId, payrunledgerid, secledgerid, jornalEntries);
            }
            // The success response carries no data, only the "success" message.
            return ActionResponse<LedgerAccoutSetting>.CreateSuccessResponse("success", null);

        }

    }
}
