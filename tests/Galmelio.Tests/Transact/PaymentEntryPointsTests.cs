/*
 * Exercises the loan-repayment, payment, payment-portability and vlog form actions end to end
 * through the shared host. Each test seeds its own rows with raw SQL through the fixture's static
 * helpers, posts a request object to a form endpoint (sometimes as a seeded contact), and then
 * checks the response's Code, Message or Result and the journal, payment or vlog rows the action
 * wrote. All tests in the "host" collection share one database, so names and system names carry
 * fresh Guids to keep one run's rows apart. BlankLedgerAsync is guarded so that only one ledger
 * with an empty name ever exists.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>024_GalmelioTransactPayments: the form actions of loans and payments through the host.</summary>
    [Collection("host")]
    public class PaymentEntryPointsTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "host" collection, so rows seeded here stay
        /// visible to the other tests.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit supplies the collection's single fixture instance, and the constructor only keeps
        /// it.
        /// </summary>
        public PaymentEntryPointsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task LoanRePaymentPreAction_PostsANewRepaymentFromTheDepositAccountToTheUsersLedger()
        {
            var name = "Borrower " + Guid.NewGuid();
            // This contact is both the ledger owner and the caller of the post below, so the
            // action can find the user's ledger through contactid.
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values (@n, 1, 1) returning contactid", ("n", name));
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Current assets', @t, 1) returning ledgergroupid", ("t", type));
            // This is the user's own ledger, tied to the contact, and the assertions expect it to
            // be debited.
            var own = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values (@n, @g, @c, 1, 1) returning ledgerid", ("n", name), ("g", group), ("c", user));
            // The deposit ledger has no contact, and its id goes into the request as
            // depositaccountid, so this is the side that should be credited.
            var deposit = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values (@n, @g, 1, 1) returning ledgerid", ("n", "Bank " + Guid.NewGuid()), ("g", group));
            await AppAsync("Galmelio_Extension_Transact_Vouchers_App_Vouchers");
            // The random systemname only keeps this journal-type row from matching rows seeded by
            // other runs.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1)", ("s", Guid.NewGuid().ToString()));
            // The code is "LR-" plus the first 8 hex digits of a Guid (11 characters), and it
            // becomes the journal's journalno, which is how the journal is found afterwards.
            var code = "LR-" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // The third argument posts as the seeded contact.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.LoanRePayment, new
            {
                requestObject = new { code, repaymentamount = 1500.50m, repaymentdate = "2024-05-02", paymentmode = 2, depositaccountid = deposit, referencenumber = "CHQ-11" }
            }, user);

            Assert.Equal(code, (string)result["Result"]["Obj"]["code"]);
            // The journal is looked up by the code sent in the request, which proves the code was
            // used as the journal number.
            var journal = await IdAsync("select journalid from galmeliotransact_journals where journalno = @c", ("c", code));
            Assert.Equal(1500.50m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_journals where journalid = @j", ("j", journal))));
            Assert.Equal("CHQ-11", (string)await SqlAsync("select refno from galmeliotransact_journals where journalid = @j", ("j", journal)));
            // A single repayment gives a balanced pair: 1500.50 credited to the deposit ledger and
            // the same 1500.50 debited to the user's ledger.
            Assert.Equal(1500.50m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", deposit))));
            Assert.Equal(1500.50m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", own))));
        }

        /// <summary>The ledger of no name (one for the suite, under a Sundry Debtors group of a new ledger type).</summary>
        private static async Task BlankLedgerAsync()
        {
            // Each call inserts a new ledger type and group, but only the first call's group ever
            // receives the blank ledger, so later calls leave their type and group unused.
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Sundry Debtors', @t, 1) returning ledgergroupid", ("t", type));
            // The insert runs only while no ledger named '' exists, so repeated calls across tests
            // leave exactly one.
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) select '', @g, 1, 1 where not exists (select 1 from galmeliotransact_ledgers where ledgername = '')", ("g", group));
        }

        [Fact]
        public async Task PaymentPortability_FindsAChequesBankByName_RefusesOneNoBankHolds_AndItsFormSavesAnImportAgainUnderItsJournalsKey()
        {
            // The blank-named ledger must exist before the portability action runs, since the
            // second post's message depends on it.
            await BlankLedgerAsync();
            var bank = "Bank " + Guid.NewGuid();
            await SqlAsync("insert into galmeliotransact_banks (bankname, statusid, tenantid) values (@b, 1, 1)", ("b", bank));

            // Only the BankName inside the PaymentEntries JSON string differs between the two
            // posts, so the two messages isolate the bank lookup.
            object Body(string bankName) => new
            {
                requestObject = new
                {
                    journalid = 0, journalno = "", adjustedamount = 100, contactid_cin = "", journaldate = "2024-05-02",
                    PaymentEntries = "[{\"PortabilityPaymentModeName\":\"Cheque\",\"PortabilityRefDate\":\"2024-05-02\",\"PortabilityChequeDate\":\"2024-05-02\",\"ChequeNo\":\"000123\",\"BankBranch\":\"Main\",\"BankName\":\"" + bankName + "\"}]",
                    paymentaccountid = -1, journaltypeid = 5, totalamount = 100, branchid_branchname = "", journalstatusid = 1, paymenttypeid = 1
                }
            };

            // Both posts are made without a user argument.
            var unknown = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.PaymentPortabilityPreAction, Body("No such bank " + Guid.NewGuid()));
            var known = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.PaymentPortabilityPreAction, Body(bank));

            Assert.Equal("Bank Doesn't Exists", (string)unknown["Message"]);
            // A known bank gets past the bank check and stops at ledger configuration. The exact
            // text, double space included, must match.
            Assert.Equal("Ledger  is not configured.", (string)known["Message"]);

            // Through the receipt form (the payment keyed by its journal): an import saved again, the action answering paymentid 0, is the same journal and payment saved again.
            var ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) select @n, ledgergroupid, 1, 1 from galmeliotransact_ledgers where ledgername = '' limit 1 returning ledgerid", ("n", bank));
            var invoice = "INV-" + Guid.NewGuid();
            // The invoice string doubles as this journal type's systemname, which keeps it unique
            // per run.
            var type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Sales', @s, 1) returning journaltypeid", ("s", invoice));
            // This due journal of 1000 uses the bank-named ledger on both sides, and an allocation
            // row carrying the invoice as refno follows it.
            var due = await IdAsync("insert into galmeliotransact_journals (journalno, journaltypeid, firstledgerid, secondledgerid, totalamount, tenantid) values (@n, @t, @l, @l, 1000, 1) returning journalid", ("n", invoice), ("t", type), ("l", ledger));
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, refno, tenantid) values (1, @j, @l, 1000, @n, 1)", ("j", due), ("l", ledger), ("n", invoice));
            var form = "Portability " + Guid.NewGuid();
            // The form maps to the payments table keyed by paymentid, with the journals table as
            // parent keyed by journalid, so one save writes both rows.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, parenttablename, parentpkcolumn, tenantid) values (@f, 'galmeliotransact_payments', 'paymentid', 'galmeliotransact_journals', 'journalid', 1)", ("f", form));
            // The portability provider is attached to this form under the action name
            // "PaymentPortability".
            await AddFormActionAsync(form, "PaymentPortability", "Galmelio.Transact.Payments.ActionProviders.PaymentPortabilityActionProvider");
            // Import sets paymentid and journalid to the same id, and paymentaccountid is the
            // bank's name rather than a number. The RefNo in the entry points at the invoice.
            object Import(long id, int amount) => new
            {
                paymentid = id, journalid = id, journalno = "", adjustedamount = amount, contactid_cin = "", journaldate = "2026-12-12", paymentaccountid = bank, journaltypeid = 5, totalamount = amount,
                branchid_branchname = "", journalstatusid = 1, paymenttypeid = 1,
                PaymentEntries = "[{\"PortabilityPaymentModeName\":\"Cheque\",\"RefNo\":\"" + invoice + "\",\"PortabilityRefDate\":\"2026-12-12\",\"PortabilityChequeDate\":\"2026-12-12\",\"ChequeNo\":\"CHQ-55\",\"BankName\":\"" + bank + "\",\"BankBranch\":\"MG Road\"}]"
            };
            // A save with id 0 creates a new record, and Result carries its new key.
            var import = (long)(await _host.PostAsync($"/forms/{form}/save", Import(0, 200)))["Result"];
            // Saving again with that key and 300 must return the same key, which means an update
            // rather than a second record.
            Assert.Equal(import, (long)(await _host.PostAsync($"/forms/{form}/save", Import(import, 300)))["Result"]);
            // The join on paymentid = journalid relies on the payment sharing its journal's key.
            // The expected "300.0000|300.0000|1" means both amounts were updated and exactly one
            // journal carries the invoice as refno.
            Assert.Equal("300.0000|300.0000|1", (string)await SqlAsync("select j.totalamount || '|' || p.paymentamount || '|' || (select count(*) from galmeliotransact_journals where refno = @n) from galmeliotransact_journals j join galmeliotransact_payments p on p.paymentid = j.journalid where j.journalid = @j", ("j", import), ("n", invoice)));
        }

        [Fact]
        public async Task PaymentPreAction_RefusesAChequeWithAnotherPaymentLine()
        {
            // The action name here is the provider's full type name instead of an Actions
            // constant.
            var result = await _host.PostAsync("/form/" + typeof(Galmelio.Transact.Payments.ActionProviders.PaymentPreActionProvider).FullName, new
            {
                requestObject = new
                {
                    stageid = 0, journalid = 0, journalno = "", paymenttypeid = 1,
                    PaymentEntries = "[{\"PaymentModeId\":2,\"PaymentAmount\":100,\"ChequeNo\":\"0009\"},{\"PaymentModeId\":1,\"PaymentAmount\":50}]"
                }
            });

            // The refusal comes back as Code "417", compared as a string.
            Assert.Equal("417", (string)result["Code"]);
            Assert.Equal("Multiple Payments are not allowed with Cheque", (string)result["Message"]);
        }

        [Fact]
        public async Task VlogPaymentLoad_RefusesAChequeWithAnotherLineAndFillsANewChequeReceiptForTheUsersBranch()
        {
            // NewId only supplies a branch id, and no branch row is inserted. The value just has
            // to come back in the form.
            var branch = NewId();
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, statusid, tenantid) values ('Vlog Cashier', @b, 1, 1) returning contactid", ("b", branch));
            var cheque = Galmelio.Transact.JournalTypes.ChequeReceipt.ToString();
            // The Cheque Receipt type is inserted only if missing, and the lowest id with that
            // systemname is then taken, so the expected id matches even when an earlier run left
            // rows.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Cheque Receipt', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", cheque));
            var type = await IdAsync("select journaltypeid from galmeliotransact_journaltypes where systemname = @s order by journaltypeid limit 1", ("s", cheque));
            // The receipts app, with a stage of the kind a cheque receipt starts in (4).
            const string receipts = "Galmelio_Extension_Transact_Receipts_App_Receipts";
            long app = await AppAsync(receipts);
            // This adds a 'Received' stage to the receipts app only when the app has no stage
            // whose status refers to 4. StageStatusAsync(4) supplies the stagestatusid for the new
            // row.
            await SqlAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, stageindex, tenantid) select 'Received', @a, @s, -1000, 1 where not exists (select 1 from unibase_stages s join unibase_stagestatus t on t.stagestatusid = s.stagestatusid where s.installedappid = @a and t.refstatusid = 4)",
                ("a", app), ("s", await StageStatusAsync(4)));
            await BlankLedgerAsync();
            // The single cheque line is shared by both posts. The refused post adds a mode-1 line
            // after it.
            const string line = "{\"PaymentModeId\":2,\"PaymentAmount\":100,\"ChequeNo\":\"0009\",\"LedgerId\":1}";
            // The event=load query string selects the load event of the vlog provider.
            const string load = "/form/Galmelio.Transact.Payments.ActionProviders.VlogPaymentPreActionProvider?event=load";
            object Form(string entries) => new
            {
                requestObject = new { stageid = 0, journalid = 0, journalno = "", paymenttypeid = 1, seriesid = 1, journaltypeid = 0, branchid = 0, chequeno = "", Wallets = "", Dues = "", PaymentEntries = entries }
            };

            var refused = await _host.PostAsync(load, Form("[" + line + ",{\"PaymentModeId\":1,\"PaymentAmount\":50}]"), user);
            var loaded = await _host.PostAsync(load, Form("[" + line + "]"), user);

            Assert.Equal("417", (string)refused["Code"]);
            Assert.Equal("Multiple Payments are not allowed with Cheque", (string)refused["Message"]);
            var form = loaded["Result"]["Obj"];
            // The loaded form is new, its branch comes from the user's defaultbranchid, its
            // journal type is the cheque receipt type, and its chequeno is copied from the line.
            Assert.True((bool)form["isNew"]);
            Assert.Equal(branch, (long)form["branchid"]);
            Assert.Equal(type, (long)form["journaltypeid"]);
            Assert.Equal("0009", (string)form["chequeno"]);
        }

        [Fact]
        public async Task VlogEntryPost_PostsTheAdjustmentItemsAsAVlogCreditedToTheOrganizationAndDebitedToTheBranchsLedger()
        {
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Vlog Org', 1, 1) returning contactid");
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Sundry Debtors', @t, 1) returning ledgergroupid", ("t", type));
            // This ledger is tied to the organization contact, and the assertions expect the
            // credit here.
            var own = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Vlog Org', @g, @c, 1, 1) returning ledgerid", ("g", group), ("c", org));
            var vlogLedger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values ('Vlog Adjustments', @g, 1, 1) returning ledgerid", ("g", group));
            var branch = NewId();
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, statusid, tenantid) values ('Vlog Clerk', @b, 1, 1) returning contactid", ("b", branch));
            // The vlog settings map the user's default branch to the vlog ledger, which is
            // expected to be debited.
            await SqlAsync("insert into galmeliotransact_vlogsettings (branchid, ledgerid, tenantid) values (@b, @l, 1)", ("b", branch), ("l", vlogLedger));
            var adjustment = await IdAsync("insert into galmeliotransact_orderadjustment (organizationid, totalamount, tenantid, versionguid) values (@o, 100, 1, @g) returning orderadjustmentid", ("o", org), ("g", Guid.NewGuid().ToString()));
            // There are two items, 40 and -15. The 55 asserted below equals 40 + 15 taken as
            // magnitudes, not the adjustment's total of 100 nor the plain sum of 25.
            await SqlAsync("insert into galmeliotransact_orderadjustmentitems (orderadjustmentid, adjustmentamount, tenantid) values (@a, 40, 1), (@a, -15, 1)", ("a", adjustment));
            // Before the vlog app is installed, the vlog has no series to be numbered from.
            var refused = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogEntryPostActionProviders, new
            {
                requestObject = new { RequestObj = new { orderadjustmentid = adjustment, refdate = "2024-05-02", secondledgerid = vlogLedger } }
            }, user);
            // Without an installed vlog app there is no series, so the first post stops with this
            // message.
            Assert.Equal("Series not found", (string)refused["Message"]);
            // The vlog app row (appkeyid 41) is inserted only once across runs.
            await SqlAsync("insert into unibase_installedapps (uniquename, appkeyid, tenantid) select 'Galmelio_Extension_Transact_vlog_App_vlog', 41, 1 where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_vlog_App_vlog')");
            var app = await IdAsync("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_vlog_App_vlog'");
            // The series copies its appkeyid from the app row and is added only if the app has no
            // series yet.
            await SqlAsync("insert into unibase_series (seriesname, prefix, installedappid, appkeyid, tenantid) select 'Vlogs', 'VL-', @a, appkeyid, 1 from unibase_installedapps where installedappid = @a and not exists (select 1 from unibase_series where installedappid = @a)", ("a", app));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogEntryPostActionProviders, new
            {
                requestObject = new { RequestObj = new { orderadjustmentid = adjustment, refdate = "2024-05-02", secondledgerid = vlogLedger } }
            }, user);

            // The exact message text is compared, spelling included.
            Assert.Equal("Sucess", (string)result["Message"]);
            // The vlog is found by refid, which holds the order adjustment's id.
            var vlog = await IdAsync("select vlogid from galmeliotransact_vlog where refid = @a", ("a", adjustment));
            Assert.Equal(55m, Convert.ToDecimal(await SqlAsync("select totalamount from galmeliotransact_vlog where vlogid = @v", ("v", vlog))));
            // The credit is summed because the organization's ledger may carry more than one vlog
            // entry.
            Assert.Equal(55m, Convert.ToDecimal(await SqlAsync("select sum(credit) from galmeliotransact_vlogentry where vlogid = @v and ledgerid = @l", ("v", vlog), ("l", own))));
            Assert.Equal(55m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_vlogentry where vlogid = @v and ledgerid = @l", ("v", vlog), ("l", vlogLedger))));
        }

        [Fact]
        public async Task VlogReceiptPre_FillsTheReceiptOfAnOrderAdjustmentWithItsTotalLessItsItems()
        {
            var org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Receipt Org', 1, 1) returning contactid");
            var guid = Guid.NewGuid().ToString();
            // Each seeded column maps to a field checked below: paymentaccountid 12 to LedgerId,
            // organizationid to contactid, versionguid to refid, paymentmodeid 2, and
            // installedappid 5 to adj_installedappid.
            var adjustment = await IdAsync("insert into galmeliotransact_orderadjustment (organizationid, refdate, paymentmodeid, paymentaccountid, totalamount, installedappid, versionguid, tenantid) values (@o, '2024-05-02', 2, 12, 1000, 5, @g, 1) returning orderadjustmentid", ("o", org), ("g", guid));
            // The expected 800 matches 1000 less 150 and less 50 as magnitudes, not 1000 less the
            // plain sum of 100.
            await SqlAsync("insert into galmeliotransact_orderadjustmentitems (orderadjustmentid, adjustmentamount, tenantid) values (@a, 150, 1), (@a, -50, 1)", ("a", adjustment));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogReceiptPreActionProvider, new
            {
                requestObject = new { orderadjustmentid = adjustment, contactid = 0, refid = "", paymentmodeid = 0 }
            });

            var form = result["Result"]["Obj"];
            Assert.Equal(800m, (decimal)form["PaymentEntries"][0]["PaymentAmount"]);
            Assert.Equal(12L, (long)form["PaymentEntries"][0]["LedgerId"]);
            Assert.Equal(org, (long)form["contactid"]);
            Assert.Equal(guid, (string)form["refid"]);
            Assert.Equal(2L, (long)form["paymentmodeid"]);
            Assert.Equal(5L, (long)form["adj_installedappid"]);
        }
    }
}
