/*
 * These tests exercise loan reads, loan stage change, repayment calculation, the repayment form's
 * save, and the repayment voucher. They go through the host's select, action and form routes and
 * check response JSON and table rows. Two helpers seed an employee with a random code and a 5000
 * loan, with optional installed-app, stage and versionguid values. Each test then adds the
 * disbursal, repayment, stage or ledger rows its route reads. In the repayment tests each call
 * builds on rows left by the previous one, so the sequence within a test matters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.HRMS
{
    /// <summary>023_GalmelioHRMS loans through the host.</summary>
    [Collection("host")]
    public class LoansTests
    {
        /// <summary>
        /// Fixture used for HTTP calls; the SQL and id helpers are imported statically.
        /// </summary>
        private readonly HostFixture _host;

        public LoansTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Names are fixed to "Asha" and "Rao", which GetLoan is expected to join as "Asha Rao".
        /// The code is "E" plus the first six hex digits of a new Guid.
        /// </summary>
        private static Task<long> NewEmployeeAsync() =>
            IdAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, code, statusid, tenantid) values (@e, 'Asha', 'Rao', @c, 1, 1) returning employeeid", ("e", NewId()), ("c", "E" + Guid.NewGuid().ToString("N")[..6]));

        /// <summary>
        /// Every loan is 5000 of type 1 with code LN-1. App and stage default to 0, and a null guid
        /// is replaced by a fresh Guid string.
        /// </summary>
        private static Task<long> NewLoanAsync(long employee, long app = 0, long stage = 0, string guid = null) =>
            IdAsync("insert into galmeliohrms_loans (employeeid, loanamount, loantypeid, installedappid, stageid, code, versionguid, statusid, tenantid) values (@e, 5000, 1, @a, @s, 'LN-1', @g, 1, 1) returning loanid",
                ("e", employee), ("a", app), ("s", stage), ("g", guid ?? Guid.NewGuid().ToString()));

        [Fact]
        public async Task GetLoanGivesTheLoanWithItsEmployeeAndDisbursal()
        {
            var employee = await NewEmployeeAsync();
            var loan = await NewLoanAsync(employee);
            // The disbursal supplies the 10 installments that GetLoan must report.
            await SqlAsync("insert into galmeliohrms_loandisbursals (loanid, installmentstartdate, totalinstallments, statusid, tenantid) values (@l, '2026-01-01', 10, 1, 1)", ("l", loan));
            // Result is a single object here, whereas the list routes below return arrays.
            var result = (JObject)(await _host.GetAsync($"/select/galmelio/hrms/loans/getloan?loanid={loan}"))["Result"];
            Assert.Equal(loan, (long)result["LoanId"]);
            Assert.Equal(employee, (long)result["EmployeeId"]);
            Assert.Equal("Asha Rao", (string)result["EmployeeName"]);
            Assert.Equal(10, (long)result["TotalInstallments"]);
        }

        [Fact]
        public async Task DisbursementDetailsListOnlyTheEmployeesLoansAndKeepUndisbursedOnes()
        {
            var employee = await NewEmployeeAsync();
            var other = await NewEmployeeAsync();
            var loan = await NewLoanAsync(employee);
            // A loan of a second employee must not appear in the first employee's list.
            await NewLoanAsync(other);
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/loans/getdisbursementdetails?employeeid={employee}"))["Result"];
            // Exactly one row must come back, and it must be the employee's own loan.
            Assert.Equal(new[] { loan }, rows.Select(r => (long)r["LoanId"]).ToArray());
            // No disbursal row exists, yet the loan is listed, with LoanDisbursalId 0.
            Assert.Equal(0, (long)rows[0]["LoanDisbursalId"]);
        }

        [Fact]
        public async Task UpdateLoanStageMovesTheLoanToTheActiveStage()
        {
            // The installed-app row is what the two stages below hang off.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values ('Galmelio_Extension_HRMs_Loans_App_Loans', 'galmeliohrms_loans', 1) returning installedappid");
            // Draft and Active stages are created on that app with different stage statuses.
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Draft', @ss, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            var active = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Active', @ss, 1) returning stageid", ("ss", await StageStatusAsync(2)), ("a", app));
            // The loan starts in the Draft stage of the app.
            var loan = await NewLoanAsync(await NewEmployeeAsync(), app, draft);
            // The loan id travels in the query string; no body is posted.
            var result = await _host.PostAsync($"/action/galmelio/hrms/loans/updateloanstage?loanid={loan}");
            Assert.Equal("Stage Change Successfully.", (string)result["Message"]);
            // The loan's stageid must now be the Active stage.
            Assert.Equal(active, await IdAsync("select stageid from galmeliohrms_loans where loanid = @l", ("l", loan)));
        }
    
        [Fact]
        public async Task RepaymentDetailsAreTheLoansOwnInOrder()
        {
            var loan = await NewLoanAsync(await NewEmployeeAsync());
            var other = await NewLoanAsync(await NewEmployeeAsync());
            // Two repayments belong to the loan and one belongs to another loan.
            await SqlAsync("insert into galmeliohrms_loanrepaymentdetails (loanid, amount, statusid, tenantid) values (@l, 500, 1, 1), (@l, 700, 1, 1), (@o, 900, 1, 1)", ("l", loan), ("o", other));
            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/hrms/loans/GetRepaymentDetail?loanid={loan}"))["Result"];
            // Only the loan's own 500 and 700 come back, in that order.
            Assert.Equal(new[] { 500m, 700m }, rows.Select(r => (decimal)r["amount"]).ToArray());
        }

        [Fact]
        public async Task RepaymentCarriesTheRemainingAndTotalAmountsOfTheLoan()
        {
            // A 30000 loan, with a 5000 instalment set on its disbursal below.
            var loan = await IdAsync("insert into galmeliohrms_loans (employeeid, loanamount, code, statusid, tenantid) values (@e, 30000, 'LN-2', 1, 1) returning loanid", ("e", await NewEmployeeAsync()));
            await SqlAsync("insert into galmeliohrms_loandisbursals (loanid, installmentamount, statusid, tenantid) values (@l, 5000, 1, 1)", ("l", loan));
            // First payment: remaining 30000 − 5000 = 25000, total paid 5000.
            var first = (await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LoanRepaymentActionProvider", new { requestObject = new { loanid = loan, repaymentamount = 5000 } }))["Result"]["Obj"];
            Assert.Equal(25000m, (decimal)first["remainingamount"]);
            Assert.Equal(5000m, (decimal)first["totalamount"]);
            // The disbursal's remainingamount is also updated to 25000.
            Assert.Equal(25000m, Convert.ToDecimal(await SqlAsync("select remainingamount from galmeliohrms_loandisbursals where loanid = @l", ("l", loan))));
            // The test stores the first repayment row itself, with the figures just returned, for
            // the second calculation to build on.
            await SqlAsync("insert into galmeliohrms_loanrepaymentdetails (loanid, amount, remainingamount, totalamount, statusid, tenantid) values (@l, 5000, 25000.00, 5000.00, 1, 1)", ("l", loan));
            // Second payment: remaining 25000 − 5000 = 20000, total 5000 + 5000 = 10000.
            var second = (await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LoanRepaymentActionProvider", new { requestObject = new { loanid = loan, repaymentamount = 5000 } }))["Result"]["Obj"];
            Assert.Equal(20000m, (decimal)second["remainingamount"]);
            Assert.Equal(10000m, (decimal)second["totalamount"]);
            // 4000 differs from the 5000 instalment and is refused.
            var wrong = await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LoanRepaymentActionProvider", new { requestObject = new { loanid = loan, repaymentamount = 4000 } }, ok: false);
            Assert.Equal("Pay InstallmentAmount", (string)wrong["Message"]);
        }

        /// <summary>The repayment form's save runs LoanRepayment (a view-type action) before it writes the row: another amount than the
        /// instalment is refused with nothing saved, the instalment is saved with the balances the action computes.</summary>
        [Fact]
        public async Task TheRepaymentFormSavesTheBalancesOfTheInstalmentAndRefusesAnotherAmount()
        {
            const string form = "Galmelio_HRMS_LoanRepayment_Form";
            // The form is set up over the repayment-details table and its key column, and the loan
            // action is attached to it under "Loan".
            await AddFormAsync(form, "galmeliohrms_loanrepaymentdetails", "repaymentdetailid");
            await AddFormActionAsync(form, "Loan", "Galmelio.HRMS.Providers.ActionProviders.LoanRepaymentActionProvider");
            var loan = await IdAsync("insert into galmeliohrms_loans (employeeid, loanamount, code, statusid, tenantid) values (@e, 50000, 'LN-3', 1, 1) returning loanid", ("e", await NewEmployeeAsync()));
            await SqlAsync("insert into galmeliohrms_loandisbursals (loanid, installmentamount, statusid, tenantid) values (@l, 5000, 1, 1)", ("l", loan));
            // remainingamount and totalamount are posted as 0, so any other stored figure must
            // come from the action.
            object Repayment(int amount) => new { repaymentdetailid = 0, loanid = loan, repaymentamount = amount, remainingamount = 0, totalamount = 0 };

            // The refused 4500 save runs first, so the single surviving row can only be the
            // accepted one.
            var refused = await _host.PostAsync($"/forms/{form}/save", Repayment(4500), ok: false);
            await _host.PostAsync($"/forms/{form}/save", Repayment(5000));

            Assert.Equal("Pay InstallmentAmount", (string)refused["Message"]);
            // string_agg over all of the loan's rows must yield exactly one entry: 50000 − 5000 =
            // 45000 remaining, 5000 total.
            Assert.Equal("45000.00|5000.00", await SqlAsync("select string_agg(remainingamount || '|' || totalamount, ',') from galmeliohrms_loanrepaymentdetails where loanid = @l", ("l", loan)));
        }

        [Fact]
        public async Task RepaymentVoucherMovesTheInstallmentFromTheDepositAccountToTheEmployeesLedger()
        {
            // A unique name keeps both the contact and its ledger apart from other runs.
            var name = "Borrower " + Guid.NewGuid();
            var employee = NewId();
            // The contact and the employee share the same id, which ties the employee to the
            // ledger through contactid.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@e, @n, 1, 1)", ("e", employee), ("n", name));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, code, statusid, tenantid) values (@e, 'Borrower', 'EB', 1, 1)", ("e", employee));
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Current assets', @t, 1) returning ledgergroupid", ("t", type));
            // The employee's own ledger is linked to the contact. The deposit ledger below has no
            // contact.
            var own = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values (@n, @g, @c, 1, 1) returning ledgerid", ("n", name), ("g", group), ("c", employee));
            var deposit = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values (@n, @g, 1, 1) returning ledgerid", ("n", "Bank " + Guid.NewGuid()), ("g", group));
            await AppAsync("Galmelio_Extension_Transact_Vouchers_App_Vouchers");
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1)", ("s", Guid.NewGuid().ToString()));
            // The loan code doubles as the journal number used to find the voucher.
            var code = "LN-" + Guid.NewGuid().ToString("N")[..8];
            var loan = await IdAsync("insert into galmeliohrms_loans (employeeid, loanamount, code, statusid, tenantid) values (@e, 30000, @c, 1, 1) returning loanid", ("e", employee), ("c", code));
            // The repayment carries the deposit account, date and reference that the voucher is
            // built from.
            await _host.PostAsync("/form/Galmelio.HRMS.Providers.ActionProviders.LoanRePaymentPreActionProvider", new { requestObject = new { loanid = loan, repaymentamount = 5000, repaymentdate = "2026-03-01", depositaccountid = deposit, referencenumber = "CHQ-1" } });
            var journal = await IdAsync("select journalid from galmeliotransact_journals where journalno = @c", ("c", code));
            // The journal's refid holds the loan id as text.
            Assert.Equal(loan.ToString(), (string)await SqlAsync("select refid from galmeliotransact_journals where journalid = @j", ("j", journal)));
            // 5000 is credited to the deposit ledger.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", deposit))));
            // The same 5000 is debited to the employee's own ledger.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", own))));
        }
    }
}
