using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>Expenses (030) through the host.</summary>
    [Collection("host")]
    public class ExpensesTests
    {
        private readonly HostFixture _host;

        public ExpensesTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await Sql(sql, p));

        private const string F = "/form/Galmelio.Transact.Expenses.ActionProviders.";

        [Fact]
        public async Task ReconcileKeepsTheItemsAndMovesTheReconciliationToApproval()
        {
            var app = await Id("select coalesce((select min(installedappid) from unibase_installedapps where uniquename = 'Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205'), 0)");
            if (app == 0) app = await Id("insert into unibase_installedapps (uniquename, apptitle, tenantid) values ('Reconciliation_App_2aaa75cf-10ae-4a1b-8e0f-c1ba2169a205', 'Reconciliation', 1) returning installedappid");
            var status = await Id("insert into unibase_stagestatus (refstatusid, stagestatusname) values (2, 'Approval') returning stagestatusid");
            await Sql("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Approval', @s, 2, 1)", ("a", app), ("s", status));
            var expense = await Id("insert into galmelioexpense_expenses (expensename, tenantid) values (@n, 1) returning expenseid", ("n", "Expense " + Guid.NewGuid()));
            var item = await Id("insert into galmelioexpense_expenseitems (expenseid, expamount, tenantid, statusid) values (@e, 1200, 1, 1) returning expenseitemid", ("e", expense));
            var rec = await Id("insert into galmelioexpense_reconciliation (expenseid, tenantid) values (@e, 1) returning reconciliationid", ("e", expense));
            var items = $"[{{\"ExpenseItemId\":{item},\"ExpenseId\":{expense},\"ExpAmount\":1200,\"ReconciliationAmount\":1000}},{{\"ExpenseItemId\":0,\"ExpenseId\":{expense},\"ExpAmount\":150,\"ReconciliationAmount\":150}}]";
            var result = await _host.PostAsync(F + "ReconciliationActionProvider", new { defaultPKValue = rec, requestObject = new { RequestObj = new { reconciletype = 1, reconciliationid = rec, reconciliation = items } } });
            Assert.Equal("Create Reconcile Successfully", (string)result["Message"]);
            Assert.Equal(1000m, Convert.ToDecimal(await Sql("select reconciliationamount from galmelioexpense_expenseitems where expenseitemid = @i", ("i", item))));
            Assert.Equal(1L, Convert.ToInt64(await Sql("select count(*) from galmelioexpense_expenseitems where expenseid = @e and expamount = 150", ("e", expense))));
            Assert.Equal("Approval", (string)await Sql("select ss.stagestatusname from galmelioexpense_reconciliation r join unibase_stages s on s.stageid = r.stageid join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid where r.reconciliationid = @r and s.installedappid = @a", ("r", rec), ("a", app)));
        }
            [Fact]
        public async Task ClaimPostOfACategoryWithoutLedgerSettingsAsksForThem()
        {
            var category = "Category " + Guid.NewGuid();
            var categoryId = await Id("insert into galmelioexpense_expensecategories (categoryname, tenantid) values (@n, 1) returning expensecategoryid", ("n", category));
            var expense = await Id("insert into galmelioexpense_expenses (expensename, code, tenantid) values ('Claim', 'EXP-1', 1) returning expenseid");
            await Sql("insert into galmelioexpense_expenseitems (expenseid, expensecategoryid, expamount, fromdate, tenantid, statusid) values (@e, @c, 500, now(), 1, 1)", ("e", expense), ("c", categoryId));
            var docs = new object[]
            {
                new { DocType = "galmelioexpense_expenses", Parameters = new { expenseid = expense, expensetypeid = 1, installedappid = 70, versionguid = "v" } },
                new { DocType = "galmelioexpense_expenseitems", Parameters = new { expensecategoryid = categoryId, expenselimit = 5000, nodays = 1 } }
            };
            var result = await _host.PostAsync(F + "ExpenseItemClaimPostActionProvider", new { defaultPKValue = expense, requestObject = new { DocParameters = docs, RequestObj = new { } } }, ok: false);
            Assert.Contains("Please configure the Ledger settings for " + category, (string)result["Message"]);
        }
    }
}
