/*
 * Tests that drive the expense action providers and the claim form's save through the shared host,
 * then check the database rows they leave behind. Each test seeds its own installed apps, stages,
 * contacts, ledgers and series with raw SQL through the fixture's static helpers. It then posts to
 * a form action route, a field route or a form save route, and asserts both the returned message
 * and the rows queried back. Guid-based names, codes and version guids keep each test's rows apart
 * from rows other tests write to the same database. AppWithStages, UserInBranch and Employee build
 * the fixtures that more than one test needs.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Expenses (030) through the host.</summary>
    [Collection("host")]
    public class ExpensesTests
    {
        /// <summary>
        /// The collection fixture that xUnit hands to every class in the "host" collection. Tests
        /// share its database, so they match their own rows by unique ids and names rather than
        /// assuming empty tables.
        /// </summary>
        private readonly HostFixture _host;

        public ExpensesTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Route prefix for form actions; appending a provider class name gives the full route,
        /// e.g. F + "ReconciliationActionProvider".
        /// </summary>
        private const string F = "/form/Galmelio.Transact.Expenses.ActionProviders.";

        [Fact]
        public async Task ReconcileKeepsTheItemsAndMovesTheReconciliationToApproval()
        {
            // The later stage assertion filters on this app's id, so stages that other tests add
            // to the same app cannot satisfy it.
            var app = await AppAsync("Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205");
            // The expected stage is found by its status name, "Approval", so the provider has to
            // move the reconciliation to a stage of this app that carries that status.
            var status = await StageStatusAsync(2, "Approval");
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Approval', @s, 2, 1)", ("a", app), ("s", status));
            // The Guid suffix keeps the expense name unique between runs.
            var expense = await IdAsync("insert into galmelioexpense_expenses (expensename, tenantid) values (@n, 1) returning expenseid", ("n", "Expense " + Guid.NewGuid()));
            // An existing item of 1200 with statusid 1; the payload below refers to it by its id.
            var item = await IdAsync("insert into galmelioexpense_expenseitems (expenseid, expamount, tenantid, statusid) values (@e, 1200, 1, 1) returning expenseitemid", ("e", expense));
            var rec = await IdAsync("insert into galmelioexpense_reconciliation (expenseid, tenantid) values (@e, 1) returning reconciliationid", ("e", expense));
            // Doubled braces in the interpolated string come out as literal JSON braces. The first
            // element points at the existing item with a reconciliation amount of 1000, and the
            // second has ExpenseItemId 0 and amount 150, which the assertions treat as a new item.
            var items = $"[{{\"ExpenseItemId\":{item},\"ExpenseId\":{expense},\"ExpAmount\":1200,\"ReconciliationAmount\":1000}},{{\"ExpenseItemId\":0,\"ExpenseId\":{expense},\"ExpAmount\":150,\"ReconciliationAmount\":150}}]";
            // The reconciliation id is sent both as defaultPKValue and inside RequestObj; the JSON
            // list travels as a string under "reconciliation".
            var result = await _host.PostAsync(F + "ReconciliationActionProvider", new { defaultPKValue = rec, requestObject = new { RequestObj = new { reconciletype = 1, reconciliationid = rec, reconciliation = items } } });
            Assert.Equal("Create Reconcile Successfully", (string)result["Message"]);
            // The existing row keeps its id and takes on the reconciliation amount, 1000, from the
            // payload.
            Assert.Equal(1000m, Convert.ToDecimal(await SqlAsync("select reconciliationamount from galmelioexpense_expenseitems where expenseitemid = @i", ("i", item))));
            // Exactly one 150 item under the expense shows that the zero-id element was inserted
            // once and not duplicated.
            Assert.Equal(1L, await IdAsync("select count(*) from galmelioexpense_expenseitems where expenseid = @e and expamount = 150", ("e", expense)));
            // Joins the reconciliation's stage to its status name, and also requires the stage to
            // belong to this app.
            Assert.Equal("Approval", (string)await SqlAsync("select ss.stagestatusname from galmelioexpense_reconciliation r join unibase_stages s on s.stageid = r.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where r.reconciliationid = @r and s.installedappid = @a", ("r", rec), ("a", app)));
        }
        /// <summary>A new installed app with one stage for each stage status name given; returns the app and its stages in that order.</summary>
        private static async Task<(long App, long[] Stages)> AppWithStages(params string[] statusNames)
        {
            // The Guid in the unique name gives each call a new app, so stage ids never collide
            // with another test's stages.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values (@n, 'Expenses', 1) returning installedappid", ("n", "Expenses " + Guid.NewGuid()));
            var stages = new long[statusNames.Length];
            for (int i = 0; i < statusNames.Length; i++)
            {
                // Stage indexes are 1-based in order, e.g. ("Approval", "Reimbursed") gives
                // stages[0] at index 1 and stages[1] at index 2.
                var status = await StageStatusAsync(1, statusNames[i]);
                stages[i] = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, @n, @s, @i, 1) returning stageid", ("a", app), ("n", statusNames[i]), ("s", status), ("i", i + 1));
            }
            return (app, stages);
        }

        /// <summary>A user whose contact works in a branch of its own (the identity's branchid); returns the user and the branch.</summary>
        private static async Task<(long User, long Branch, string Name)> UserInBranch()
        {
            // The branch id is a fresh value with no branch row; the tests only need it to match
            // across contact, user branch and ledger settings rows.
            var branch = NewId();
            var name = "User " + Guid.NewGuid();
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values (@n, @b, 1) returning contactid", ("n", name), ("b", branch));
            // Copies the contact id into userid, so the same number serves as the user id that
            // later requests are posted under.
            await SqlAsync("update galmeliocrm_contacts set userid = contactid where contactid = @u", ("u", user));
            return (user, branch, name);
        }

        /// <summary>An employee (its contact's id) of that name.</summary>
        private static async Task<long> Employee(string first, string last)
        {
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values (@n, 1) returning contactid", ("n", first + " " + last));
            // The employee row reuses the contact id as employeeid, so the returned contact id
            // also names the employee.
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, lastname, tenantid) values (@e, @f, @l, 1)", ("e", contact), ("f", first), ("l", last));
            return contact;
        }

        /// <summary>
        /// A confirm with an expense id posts a 2000 journal and moves the expense to Reimbursed; a
        /// confirm with a reconciliation id posts a second journal and moves the reconciliation.
        /// </summary>
        [Fact]
        public async Task ConfirmExpensePostsTheClaimJournalAndReimbursesTheExpense()
        {
            var (app, stages) = await AppWithStages("Approval", "Reimbursed");
            // The "N" format gives 32 hex digits with no hyphens, making the employee's first name
            // and its ledger name unique.
            var first = Guid.NewGuid().ToString("N");
            var employee = await Employee(first, "Kumar");
            // Ledger linked to the employee; the confirm is expected to debit it.
            var employeeLedger = await AccountingTests.NewLedgerAsync(first + "Kumar", employee);
            var cash = await AccountingTests.NewLedgerAsync("Cash " + Guid.NewGuid());
            // A random six-digit prefix such as "EJ123456-"; the journal queries match on it, so
            // journals from other runs are excluded.
            var prefix = "EJ" + Random.Shared.Next(100000, 999999) + "-";
            // Numbering starts at 1 with padding 3, and installedappid is 0; the setting row below
            // points the expense journals at this series.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('Expense journals', @p, 1, 3, 1, 0, 1, 1) returning seriesid", ("p", prefix));
            await SqlAsync("insert into galmelioexpense_expensesettingseries (settingseriesid, tenantid) values (@s, 1)", ("s", series));
            // Inserts the journal type only when no row with this system name exists, so repeated
            // runs leave a single row.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journals', 'Galmelio_Extension_Transact_Transact_Journals', 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = 'Galmelio_Extension_Transact_Transact_Journals')");
            // createdby is the employee, which ties the claim to the employee's ledger.
            var expense = await IdAsync("insert into galmelioexpense_expenses (code, expensename, installedappid, stageid, fromdate, createdby, tenantid) values ('EXP-1', 'April travel', @a, @s, '2024-04-01', @e, 1) returning expenseid", ("a", app), ("s", stages[0]), ("e", employee));
            // Two items of 1200 and 800, both statusid 3, for a total of 2000.
            await SqlAsync("insert into galmelioexpense_expenseitems (expenseid, expamount, statusid, tenantid) values (@e, 1200, 3, 1), (@e, 800, 3, 1)", ("e", expense));

            // Payment mode 1 with the cash ledger as the paying side.
            var result = await _host.PostAsync(F + "ConfirmExpenseActionProvider", new { defaultPKValue = expense, requestObject = new { expenseid = expense, reason = "Paid", paymentmode = 1, ledgerid = cash } });

            Assert.Equal("Manager Approved Successfully", (string)result["Message"]);
            // The journal is found by the expense id as text in refid plus this test's series
            // prefix.
            var journal = await IdAsync("select journalid from galmeliotransact_journals where refid = @r and journalno like @p", ("r", expense.ToString()), ("p", prefix + "%"));
            // 2000 = 1200 + 800, the sum of both items.
            Assert.Equal(2000m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @j", ("j", journal))));
            // Cash is credited with the full total, and the next check expects the employee ledger
            // to be debited with the same amount.
            Assert.Equal(2000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", cash))));
            Assert.Equal(2000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", employeeLedger))));
            // Success also moves the expense from stages[0] (Approval) to stages[1] (Reimbursed).
            Assert.Equal(stages[1], await IdAsync("select stageid from galmelioexpense_expenses where expenseid = @e", ("e", expense)));

            // Confirming a reconciliation of the expense journals the expense's items and reimburses the reconciliation.
            var recApp = await AppAsync("Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205");
            // A Reimbursed stage at index 6 in the reconciliation app, which the reconciliation's
            // confirm is expected to use.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Reimbursed', @s, 6, 1)", ("a", recApp), ("s", await StageStatusAsync(2, "Reimbursed")));
            // The reconciliation id comes from NewId rather than the table's default.
            var rec = await IdAsync("insert into galmelioexpense_reconciliation (reconciliationid, expenseid, tenantid) values (@r, @e, 1) returning reconciliationid", ("r", NewId()), ("e", expense));
            // Same provider as before; the added reconciliationid makes this the reconciliation's
            // confirm.
            var reconciled = await _host.PostAsync(F + "ConfirmExpenseActionProvider", new { defaultPKValue = rec, requestObject = new { expenseid = expense, reconciliationid = rec, reason = "Paid", paymentmode = 1, ledgerid = cash } });
            Assert.Equal("Manager Approved Successfully", (string)reconciled["Message"]);
            // Two matching journals of 2000: the expense's earlier journal and the one for the
            // reconciliation, both over the same unchanged items.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_journals where refid = @r and journalno like @p and totalamount = 2000", ("r", expense.ToString()), ("p", prefix + "%")));
            Assert.Equal("Reimbursed", (string)await SqlAsync("select ss.stagestatusname from galmelioexpense_reconciliation r join unibase_stages s on s.stageid = r.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where r.reconciliationid = @r and s.installedappid = @a", ("r", rec), ("a", recApp)));
        }

        /// <summary>
        /// Approving marks the listed item 3 and moves the reconciliation to
        /// FinancialManagerForApproved; rejecting marks a flagged item 2 with its description,
        /// another item 3, and moves to Rejected.
        /// </summary>
        [Fact]
        public async Task ReReconciliationApproveAndRejectMarkTheItemsAndMoveTheReconciliation()
        {
            var app = await AppAsync("Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205");
            // Returns the lowest stage id of this app whose status has the given name. coalesce
            // turns "no such stage" into 0, and only then is a new stage inserted at index 3, so
            // repeated runs reuse one stage.
            async Task<long> Stage(string name)
            {
                var existing = await IdAsync("select coalesce((select min(s.stageid) from unibase_stages s join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where s.installedappid = @a and ss.stagestatusname = @n), 0)", ("a", app), ("n", name));
                if (existing != 0) return existing;
                var status = await StageStatusAsync(2, name);
                return await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, @n, @s, 3, 1) returning stageid", ("a", app), ("n", name), ("s", status));
            }
            var approved = await Stage("FinancialManagerForApproved");
            var rejected = await Stage("Rejected");
            // The reconciliation's items carry its id as their expense id.
            var rec = await IdAsync("insert into galmelioexpense_reconciliation (tenantid) values (1) returning reconciliationid");
            // Both items start at statusid 1, with 1200 and 800.
            var first = await IdAsync("insert into galmelioexpense_expenseitems (expenseid, expamount, statusid, tenantid) values (@r, 1200, 1, 1) returning expenseitemid", ("r", rec));
            var second = await IdAsync("insert into galmelioexpense_expenseitems (expenseid, expamount, statusid, tenantid) values (@r, 800, 1, 1) returning expenseitemid", ("r", rec));
            // Renders an item as "statusid:description", with a null description shown as empty,
            // e.g. "3:" or "2:No bill".
            async Task<string> Status(long item) => (string)await SqlAsync("select statusid || ':' || coalesce(description, '') from galmelioexpense_expenseitems where expenseitemid = @i", ("i", item));
            // Kept as one string because it is checked after both the approve and the reject.
            var stage = "select stageid from galmelioexpense_reconciliation where reconciliationid = @r";

            // Only the first item is sent, serialized as a JSON string under RecreconcileApprove.
            var approve = await _host.PostAsync(F + "RecreconcileApproveActionProvider", new { defaultPKValue = rec, requestObject = new { RecreconcileApprove = $"[{{\"ExpenseItemId\":{first},\"ExpenseId\":{rec},\"ExpAmount\":1200}}]" } });
            Assert.Equal("Approve Reconcile Successfully", (string)approve["Message"]);
            // "3:" means status 3 with no description.
            Assert.Equal("3:", await Status(first));
            Assert.Equal(approved, await IdAsync(stage, ("r", rec)));

            // The first item carries Description "No bill" and CheckExpenseItem true. The second
            // has an empty description and no flag, so the two items are expected to end
            // differently.
            var reject = await _host.PostAsync(F + "RecreconcileRejectActionProvider", new { defaultPKValue = rec, requestObject = new { RecreconcileReject = $"[{{\"ExpenseItemId\":{first},\"ExpenseId\":{rec},\"ExpAmount\":1200,\"Description\":\"No bill\",\"CheckExpenseItem\":true}},{{\"ExpenseItemId\":{second},\"ExpenseId\":{rec},\"ExpAmount\":800,\"Description\":\"\"}}]" } });
            Assert.Equal("Reconcile Reject Successfully", (string)reject["Message"]);
            // The flagged item becomes status 2 and keeps the description sent with it.
            Assert.Equal("2:No bill", await Status(first));
            // The unflagged item becomes status 3 with an empty description.
            Assert.Equal("3:", await Status(second));
            Assert.Equal(rejected, await IdAsync(stage, ("r", rec)));
        }

        /// <summary>
        /// Moving an expense from Approval to an approving stage posts a journal that debits the
        /// category's ledger for the branch and credits the employee's ledger, keeping decimal
        /// amounts.
        /// </summary>
        [Fact]
        public async Task StageChangeToAnApprovingStagePostsTheClaimedItemsToTheCategoryLedger()
        {
            var (user, branch, _) = await UserInBranch();
            var first = Guid.NewGuid().ToString("N");
            var employee = await Employee(first, "Rao");
            // Puts the employee in the user's branch, the same branch the category's ledger
            // setting uses.
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (@e, @b, 1)", ("e", employee), ("b", branch));
            var employeeLedger = await AccountingTests.NewLedgerAsync(first + "Rao", employee);
            var travel = await AccountingTests.NewLedgerAsync("Travel " + Guid.NewGuid());
            var category = await IdAsync("insert into galmelioexpense_expensecategories (categoryname, tenantid) values (@n, 1) returning expensecategoryid", ("n", "Travel " + Guid.NewGuid()));
            // Maps this category in this branch to the travel ledger, which is where the claimed
            // items are expected to be debited.
            await SqlAsync("insert into galmelioexpense_expledgersettings (expensecategoryid, branchid, ledgerid, tenantid) values (@c, @b, @l, 1)", ("c", category), ("b", branch), ("l", travel));
            // The vouchers app and its series the claim journal is numbered from.
            var appKey = NewId();
            // Removes any earlier vouchers app with this unique name, so only the app inserted
            // next carries it.
            await SqlAsync("delete from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_Vouchers_App_Vouchers'");
            // The app key links this app to the JV series inserted below.
            var vouchers = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, appkeyid, tenantid) values ('Galmelio_Extension_Transact_Vouchers_App_Vouchers', 'Vouchers', @k, 1) returning installedappid", ("k", appKey));
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, appkeyid, installedappid, statusid, isactive, tenantid) values ('Vouchers', 'JV', 1, 3, @k, @a, 1, 1, 1)", ("k", appKey), ("a", vouchers));
            var (app, stages) = await AppWithStages("Approval");
            // The Approved stage takes the status StageStatusAsync returns for 6, unlike the
            // Approval stage, which is looked up by name.
            var approvedStatus = await StageStatusAsync(6);
            var approved = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Approved', @s, 2, 1) returning stageid", ("a", app), ("s", approvedStatus));
            // The field post identifies the expense only by this version guid.
            var guid = Guid.NewGuid().ToString();
            var code = "EXP-" + Guid.NewGuid();
            // seriesid 0 and ispartial false; createdby is the employee, whose ledger is credited.
            var expense = await IdAsync("insert into galmelioexpense_expenses (code, installedappid, stageid, seriesid, ispartial, createdby, versionguid, tenantid) values (@c, @a, @s, 0, false, @e, @g, 1) returning expenseid", ("c", code), ("a", app), ("s", stages[0]), ("e", employee), ("g", guid));
            // Two status-3 items in the travel category, 500 and 250, for a total of 750.
            await SqlAsync("insert into galmelioexpense_expenseitems (expenseid, expensecategoryid, expamount, claimamount, fromdate, statusid, tenantid) values (@e, @c, 500, 500, '2024-06-02', 3, 1), (@e, @c, 250, 250, '2024-06-03', 3, 1)", ("e", expense), ("c", category));

            // Posted to the field route as the user, naming the old and new stage ids.
            var result = await _host.PostAsync("/field/Galmelio.Transact.Expenses.ActionProviders.ExpenseItemStageChangeActionProvider", new { versionguid = guid, oldId = stages[0], newId = approved }, user);

            // This route reports under "Result" rather than "Message".
            Assert.Equal("Stage Save Successfully", (string)result["Result"]);
            // The journal is matched by the expense id as text in refid and by the expense code in
            // refno.
            var journal = await IdAsync("select journalid from galmeliotransact_journals where refid = @r and refno = @c", ("r", expense.ToString()), ("c", code));
            Assert.Equal(750m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @j", ("j", journal))));
            // Summed, because each item may post its own debit line to the travel ledger; together
            // they must equal 750.
            Assert.Equal(750m, Convert.ToDecimal(await SqlAsync("select sum(debit) from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", travel))));
            Assert.Equal(750m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", employeeLedger))));

            // A claim of 12.50 is posted as 12.50, not rounded to a whole number.
            var guid2 = Guid.NewGuid().ToString();
            // A second expense with its own code and version guid, so its journal is matched
            // separately from the first.
            var expense2 = await IdAsync("insert into galmelioexpense_expenses (code, installedappid, stageid, seriesid, ispartial, createdby, versionguid, tenantid) values (@c, @a, @s, 0, false, @e, @g, 1) returning expenseid", ("c", code + "-2"), ("a", app), ("s", stages[0]), ("e", employee), ("g", guid2));
            await SqlAsync("insert into galmelioexpense_expenseitems (expenseid, expensecategoryid, expamount, claimamount, fromdate, statusid, tenantid) values (@e, @c, 12.50, 12.50, '2024-06-04', 3, 1)", ("e", expense2), ("c", category));
            Assert.Equal("Stage Save Successfully", (string)(await _host.PostAsync("/field/Galmelio.Transact.Expenses.ActionProviders.ExpenseItemStageChangeActionProvider", new { versionguid = guid2, oldId = stages[0], newId = approved }, user))["Result"]);
            var journal2 = await IdAsync("select journalid from galmeliotransact_journals where refid = @r and refno = @c", ("r", expense2.ToString()), ("c", code + "-2"));
            // The debit has to be exactly 12.50; a rounded 12 or 13 fails this check.
            Assert.Equal(12.50m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal2), ("l", travel))));
        }

        /// <summary>
        /// Saving a claim moves an existing expense to Draft, dates it from its items and writes
        /// the posted values to every item; a category with no ledger settings in the branch
        /// refuses the save and writes nothing.
        /// </summary>
        [Fact]
        public async Task TheClaimFormsSaveMovesItsExpenseSavedOrNewToDraftOrRefusesACategoryWithoutLedgerSettings()
        {
            // The name is reused below to create a ledger tied to this user.
            var (user, branch, name) = await UserInBranch();
            await AccountingTests.NewLedgerAsync(name, user);
            // stages[0] is Draft and stages[1] is Approval.
            var (app, stages) = await AppWithStages("Draft", "Approval");
            // The claim form: the expense's items under the expense, with the claim post after the save.
            const string form = "Galmelio_Extension_Transact_Expenses_App_Expenses_ClaimForm";
            // Registers the claim form over the item table keyed by expenseitemid; the next step
            // gives it the expense as parent.
            await AddFormAsync(form, "galmelioexpense_expenseitems", "expenseitemid");
            await SqlAsync("update unibase_forms set parenttablename = 'galmelioexpense_expenses', parentpkcolumn = 'expenseid' where uniquename = @f", ("f", form));
            // Attaches the claim post provider to the form as its "ExpenseItemClaim" action.
            await AddFormActionAsync(form, "ExpenseItemClaim", "Galmelio.Transact.Expenses.ActionProviders.ExpenseItemClaimPostActionProvider");
            // An expense in Approval with two items (400 on 2026-07-01, 100 on 2026-07-03) of a new category, with ledger settings in the user's branch or none; the claim's post of its first item.
            async Task<(long Expense, long Item, string Category, long CategoryId, object Post)> ClaimAsync(bool settings)
            {
                var category = "Category " + Guid.NewGuid();
                var id = await IdAsync("insert into galmelioexpense_expensecategories (categoryname, tenantid) values (@n, 1) returning expensecategoryid", ("n", category));
                // The setting uses ledger 0; the save only needs a settings row for this category
                // in the branch to exist.
                if (settings) await SqlAsync("insert into galmelioexpense_expledgersettings (expensecategoryid, branchid, ledgerid, tenantid) values (@c, @b, 0, 1)", ("c", id), ("b", branch));
                // The expense starts in Approval, so moving it to Draft is visible.
                var expense = await IdAsync("insert into galmelioexpense_expenses (expenseid, code, installedappid, stageid, tenantid) values (@e, 'EXP-3', @a, @s, 1) returning expenseid", ("e", NewId()), ("a", app), ("s", stages[1]));
                var item = await IdAsync("insert into galmelioexpense_expenseitems (expenseid, expensecategoryid, expamount, fromdate, reason, tenantid, statusid) values (@e, @c, 400, '2026-07-01', 'x', 1, 1), (@e, @c, 100, '2026-07-03', '', 1, 1) returning expenseitemid", ("e", expense), ("c", id));
                // The posted values the save is expected to copy: expense limit 3000 and 3 days.
                return (expense, item, category, id, new { expenseitemid = item, expenseid = expense, expensetypeid = 1, installedappid = app, expensecategoryid = id, expenselimit = 3000, nodays = 3 });
            }

            var claim = await ClaimAsync(true);
            // The save runs as the user, whose branch the ledger settings are checked against.
            Assert.Equal("Saved", (string)(await _host.PostAsync($"/forms/{form}/save", claim.Post, user))["Message"]);
            // Draft stage, with fromdate and todate taken from the earliest and latest item dates
            // (2026-07-01 and 2026-07-03).
            Assert.Equal($"{stages[0]}|2026-07-01|2026-07-03", await SqlAsync("select stageid || '|' || to_char(fromdate, 'YYYY-MM-DD') || '|' || to_char(todate, 'YYYY-MM-DD') from galmelioexpense_expenses where expenseid = @e", ("e", claim.Expense)));
            // A count of 2 means both items got 3 days and limit 3000, and the first item's reason
            // "x" was cleared to empty as well.
            Assert.Equal(2L, await IdAsync("select count(*) from galmelioexpense_expenseitems where expenseid = @e and nodays = 3 and expenselimit = 3000 and reason = ''", ("e", claim.Expense)));

            var refused = await ClaimAsync(false);
            // ok: false expects the save to fail; the message names the category that lacks
            // settings.
            Assert.Equal("Please configure the Ledger settings for " + refused.Category, (string)(await _host.PostAsync($"/forms/{form}/save", refused.Post, user, ok: false))["Message"]);
            // The item still has reason "x" and null nodays, so nothing was written before the
            // refusal.
            Assert.Equal("x", await SqlAsync("select reason from galmelioexpense_expenseitems where expenseitemid = @i and nodays is null", ("i", refused.Item)));

            // A claim whose expense is new: the new expense in Draft with its item's dates, its item under it; a category without ledger settings: no expense, no item.
            object NewClaim(long category, string code) => new { expenseitemid = 0, expenseid = 0, expensetypeid = 1, installedappid = app, code, expensename = "New claim", expensecategoryid = category,
                expamount = 70, fromdate = "2026-08-01", reason = "", expenselimit = 1000, nodays = 1 };
            var (code, refusedCode) = ("EXP-" + Guid.NewGuid(), "EXP-" + Guid.NewGuid());
            Assert.Equal("Saved", (string)(await _host.PostAsync($"/forms/{form}/save", NewClaim(claim.CategoryId, code), user))["Message"]);
            // Expects a Draft stage in this app, both dates set to the single item's 2026-08-01,
            // the amount shown with four decimals as 70.0000, 1 day, limit 1000 and an empty
            // reason at the end.
            Assert.Equal($"{stages[0]}|{app}|2026-08-01|2026-08-01|70.0000|1|1000|", await SqlAsync("select e.stageid || '|' || e.installedappid || '|' || to_char(e.fromdate, 'YYYY-MM-DD') || '|' || to_char(e.todate, 'YYYY-MM-DD') || '|' || " +
                "i.expamount || '|' || i.nodays || '|' || i.expenselimit || '|' || i.reason from galmelioexpense_expenses e join galmelioexpense_expenseitems i on i.expenseid = e.expenseid where e.code = @c", ("c", code)));
            Assert.Equal("Please configure the Ledger settings for " + refused.Category, (string)(await _host.PostAsync($"/forms/{form}/save", NewClaim(refused.CategoryId, refusedCode), user, ok: false))["Message"]);
            // The sum of both counts is 0 only if neither the new expense nor its 70 item was
            // stored.
            Assert.Equal(0L, await IdAsync("select (select count(*) from galmelioexpense_expenses where code = @c) + (select count(*) from galmelioexpense_expenseitems where expensecategoryid = @k and expamount = 70)", ("c", refusedCode), ("k", refused.CategoryId)));
        }
    }
}
