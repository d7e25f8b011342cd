/*
 * End-to-end tests of the payments endpoints, run against one shared host and database. Most tests
 * seed rows with raw SQL through the fixture's static helpers, call a single route (select,
 * action, form, field or provider), then check the JSON reply and the rows the call left behind.
 * Tests share the database, so keys come from NewId, Guid tokens or random numbers to keep each
 * test's rows apart. Tests that rely on the system payment modes and their journal types call
 * refreshpaymentmodes first. Expected failures are posted with ok: false so the error reply comes
 * back for its Message.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>024_GalmelioTransactPayments through the host.</summary>
    [Collection("host")]
    public class PaymentsTests
    {
        /// <summary>
        /// Host shared by every test class in the "host" collection; it carries state across tests,
        /// so no test may assume an empty database.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit injects the collection fixture here, so all tests in this class post to the same
        /// running host.
        /// </summary>
        public PaymentsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GetPaymentTermItemsByInvoiceId_runs_the_report_for_that_invoice_only()
        {
            // The guarded insert adds the report once and leaves it alone on later runs. Its query
            // has no invoice filter, so the single row asserted below has to be narrowed by the
            // invoice id the request passes.
            await SqlAsync("insert into unibase_reports (reportname, uniquename, query, statusid, tenantid) " +
                "select 'Payment term items', 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems', " +
                "'select * from galmeliotest_paymentterms', 1, 1 " +
                "where not exists (select 1 from unibase_reports where uniquename = 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems')");
            // The scratch table persists between runs, which is why its rows are keyed by a fresh
            // id rather than a fixed one.
            await SqlAsync("create table if not exists galmeliotest_paymentterms (invoiceid bigint, termname varchar(50))");
            long invoice = NewId();
            // The row for invoice + 1 is the decoy: if the endpoint ignored the invoice id, both
            // rows would come back and Assert.Single would fail.
            await SqlAsync("insert into galmeliotest_paymentterms values (@i, 'Advance'), (@o, 'Balance')", ("i", invoice), ("o", invoice + 1));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymenttermitemsbyinvoiceid?invoiceid={invoice}");

            // Result is an array whose first element is a JSON string, so it is parsed a second
            // time into the report's rows.
            var rows = JArray.Parse((string)read["Result"][0]);
            Assert.Single(rows);
            Assert.Equal("Advance", (string)rows[0]["termname"]);
        }

        [Fact]
        public async Task RefreshPaymentModes_writes_the_ten_modes_with_their_journal_types()
        {
            // The refresh has no reply to check; the assertions that follow read the tables it
            // writes.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");

            // Ids 1 to 10 must all exist and carry the system-generated flag; a missing mode or an
            // unflagged one lowers the count below ten.
            Assert.Equal(10L, await IdAsync("select count(*) from galmeliotransact_paymentmodes where paymentmodeid between 1 and 10 and issystemgenerated"));
            // Mode 1 is the cash mode; its receipt journal type is followed through to the journal
            // types table.
            long receipts = await IdAsync("select receiptjournaltypeid from galmeliotransact_paymentmodes where paymentmodeid = 1");
            // Only the suffix is checked, so the system name may carry any prefix before
            // "CashReceipt".
            Assert.EndsWith("CashReceipt", (string)await SqlAsync("select systemname from galmeliotransact_journaltypes where journaltypeid = @j", ("j", receipts)));
            Assert.Equal("Cheque", (string)await SqlAsync("select paymentmodename from galmeliotransact_paymentmodes where paymentmodeid = 2"));
        }

        [Fact]
        public async Task PaymentModeAutocomplete_offers_the_modes_matching_the_term_but_never_the_combined_mode()
        {
            // The autocomplete reads the modes the refresh writes, so this test does not depend on
            // another test having run first.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");

            // The lowercase term "cas" still finds "Cash", so matching ignores case; authtoken is
            // sent empty.
            var cash = await _host.PostAsync("/select/galmelio/transact/payments/paymentmodeautcomplete?term=cas&authtoken=");
            Assert.Contains("Cash", cash["Result"].ToString());
            Assert.DoesNotContain("Cheque", cash["Result"].ToString());

            var multiple = await _host.PostAsync("/select/galmelio/transact/payments/paymentmodeautcomplete?term=Multiple&authtoken=");
            // "Multiple" matches the combined mode's name, yet the reply is empty, showing that
            // mode is filtered out before matching rather than merely ranked low.
            Assert.Empty((JArray)multiple["Result"]);

            // In a combined entry a cheque already chosen leaves only the cheque; outside one every mode but the combined one.
            var cheque = (JArray)(await _host.PostAsync("/select/galmelio/transact/payments/newpaymentmodeautcomplete?paymentmodeid=2&ismultipaymentmode=true&term=&authtoken="))["Result"];
            // With mode 2 already chosen and ismultipaymentmode true, only the cheque itself is
            // offered, even though the term is empty.
            Assert.Equal("Cheque", (string)Assert.Single(cheque)["Label"]);
            var all = (JArray)(await _host.PostAsync("/select/galmelio/transact/payments/newpaymentmodeautcomplete?paymentmodeid=2&ismultipaymentmode=false&term=&authtoken="))["Result"];
            // Outside a combined entry the reply must hold every mode except MultiplePayments, so
            // its size is compared with a live count rather than a fixed ten.
            Assert.Equal(await IdAsync("select count(*) from galmeliotransact_paymentmodes where paymentmodename <> 'MultiplePayments'"), all.Count);
            Assert.DoesNotContain("MultiplePayments", all.ToString());
        }

        [Fact]
        public async Task GetPaymentByRemoteId_gives_the_payment_rows_of_that_remote_id()
        {
            // A Guid makes the remote id unique on every run, so earlier rows cannot match the
            // lookup.
            var remote = "pg-" + Guid.NewGuid();
            long payment = NewId();
            // Only the columns the lookup needs are filled; paymentid comes from NewId because no
            // journal is created here.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, remoteid, paymenttypeid, statusid, tenantid) values (@p, 250, @r, 1, 1, 1)", ("p", payment), ("r", remote));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentbyremoteid?remoteid={remote}");

            // Result is itself a JSON string of rows and is parsed before the row count is
            // checked.
            var rows = JArray.Parse((string)read["Result"]);
            Assert.Single(rows);
            Assert.Equal(payment, (long)rows[0]["paymentid"]);
        }

        [Fact]
        public async Task GetLastFivePayments_gives_the_contacts_five_latest_payments_newest_first()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            // The payer owns the payments; the second contact fills orgcontactid so each payment
            // row has a contact point.
            long contact = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Payer', 1, 1) returning contactid");
            long spoc = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Spoc', 1, 1) returning contactid");
            // Six payments one day apart, numbered RCT-1 to RCT-6 with amounts 100 to 600, give
            // one more than the endpoint should return.
            for (int day = 1; day <= 6; day++)
            {
                // The journal carries the number and date the endpoint reports; refno '0' is what
                // later comes back as "NA".
                long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, statusid, tenantid) values (@d, @d, @n, '0', @a, 1, 1) returning journalid",
                    ("d", new DateTime(2026, 3, day)), ("n", "RCT-" + day), ("a", 100m * day));
                // Each payment's id is its journal's id, which is how the two rows are tied
                // together.
                await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, paymentmodeid, paymentamount, statusid, tenantid) values (@j, @c, @s, 1, @a, 1, 1)",
                    ("j", journal), ("c", contact), ("s", spoc), ("a", 100m * day));
            }

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getlastfivepaymentsbycontactid?contactid={contact}");

            var payments = (JArray)read["Result"];
            // Five of the six come back, so the list is capped.
            Assert.Equal(5, payments.Count);
            // The newest journal date comes first: day 6 gives RCT-6.
            Assert.Equal("RCT-6", (string)payments[0]["PaymentNo"]);
            // A stored refno of '0' is shown as "NA".
            Assert.Equal("NA", (string)payments[0]["RefNo"]);
            // The oldest payment, day 1, is the one the cap drops.
            Assert.DoesNotContain(payments, p => (string)p["PaymentNo"] == "RCT-1");
        }

        [Fact]
        public async Task ReconcileEntry_locks_the_payment_once_an_entry_of_its_journal_is_reconciled()
        {
            // The journal id doubles as the payment id on the next insert, as elsewhere in this
            // file.
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, statusid, tenantid) values (now(), 'RCT-R', 10, 1, 1) returning journalid");
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, statusid, tenantid) values (@j, 10, 1, 1)", ("j", journal));
            // One entry is unreconciled (null reconcileno) and one is reconciled ('1'); the lock
            // must follow from the reconciled one alone.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, reconcileno, statusid, tenantid) values (@j, null, 1, 1), (@j, '1', 1, 1)", ("j", journal));

            // The payment id passed is the journal id, since the two are the same here.
            await _host.PostAsync($"/action/galmelio/transact/payments/reconcileentry?paymentid={journal}");

            // issystemlock is read back as a bool; true means the reconcile step locked the
            // payment.
            Assert.True((bool)await SqlAsync("select issystemlock from galmeliotransact_payments where paymentid = @j", ("j", journal)));
        }

        [Fact]
        public async Task ApprovedPaymentProcess_moves_the_process_to_its_apps_first_stage_and_marks_it_approved()
        {
            // The installed app gets a Guid-suffixed unique name so its stages are not shared with
            // other runs; its table name points at the payment process table.
            long app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@u, 'galmeliotransact_paymentprocess', 1) returning installedappid", ("u", "PaymentProcess " + Guid.NewGuid()));
            // Stage index 1 is the app's first stage, which approval is expected to move the
            // process to.
            long first = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Requested', @ss, 1, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            // The process starts at the index 2 stage, so a move back to index 1 is observable.
            long second = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Review', @ss, 2, 1) returning stageid", ("ss", await StageStatusAsync(3)), ("a", app));
            var guid = Guid.NewGuid().ToString();
            // Amount 0 with organization 77 is the simple case checked first; the 77 later
            // reappears as the approval id.
            long process = await IdAsync("insert into galmeliotransact_paymentprocess (organizationid, installedappid, stageid, amount, versionguid, statusid, tenantid) values (77, @a, @s, 0, @g, 1, 1) returning paymentprocessid",
                ("a", app), ("s", second), ("g", guid));

            await _host.PostAsync($"/action/galmelio/transact/payments/approvedpaymentprocess?id={process}");

            // Approval moved the process from the second stage to the first.
            Assert.Equal(first, await IdAsync("select stageid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", process)));
            // approvalid equals the organization id 77 given to the process.
            Assert.Equal(77L, await IdAsync("select approvalid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", process)));

            // An amount makes each approver of the rules of its band (over 15 crore here) a follower, as the rule's creator;
            // with no rule of its band, the process is refused and left as it is.
            long over15cr = await IdAsync("insert into galmeliotransact_paymentprocess (organizationid, installedappid, stageid, amount, versionguid, statusid, tenantid) values (78, @a, @s, 200000000, @g, 1, 1) returning paymentprocessid",
                ("a", app), ("s", second), ("g", Guid.NewGuid().ToString()));
            // ok: false lets the refusal come back as a reply instead of failing the post.
            var refused = await _host.PostAsync($"/action/galmelio/transact/payments/approvedpaymentprocess?id={over15cr}", ok: false);
            Assert.Equal("Rules Not Configured.", (string)refused["Message"]);
            // The refused call left the stage as it was, so the refusal happens before any stage
            // change.
            Assert.Equal(second, await IdAsync("select stageid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", over15cr)));
            // Two consecutive fresh ids stand for the two approvers of the rule.
            long approver = NewId();
            // Employee ids are pipe-joined in one column; the rule's amount 160000000 puts it in
            // the same band as the 200000000 process, and createdby 5 is the creator the followers
            // should name.
            await SqlAsync("insert into galmeliotransact_financeapprovalrules (employeeids, employeeids_text, financeapprovalamount, createdby, statusid, tenantid) values (@e, 'Asha|Ravi', 160000000, 5, 1, 1)",
                ("e", approver + "|" + (approver + 1)));
            // The same call is repeated, now with a rule in place, and is expected to succeed.
            await _host.PostAsync($"/action/galmelio/transact/payments/approvedpaymentprocess?id={over15cr}");
            // Both approvers become followers with contactid 5, the rule's creator, so the count
            // is exactly 2.
            Assert.Equal(2L, await IdAsync("select count(*) from unibase_followers where followid in (@e, @f) and contactid = 5", ("e", approver), ("f", approver + 1)));
            // Once the rule exists, the process moves to the first stage like the zero-amount one.
            Assert.Equal(first, await IdAsync("select stageid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", over15cr)));
        }

        [Fact]
        public async Task PaymentBanksAutocomplete_offers_the_active_banks_matching_the_term()
        {
            // A Guid-based token makes both bank names unique, so matches from other rows cannot
            // leak in.
            var token = "Bank" + Guid.NewGuid().ToString("N");
            // Status 1 marks the active bank and status 2 the closed one; only the first should be
            // offered.
            await SqlAsync("insert into galmeliotransact_banks (bankname, statusid, tenantid) values (@a, 1, 1), (@b, 2, 1)", ("a", token + "Active"), ("b", token + "Closed"));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/paymentbanksautcomplete?term={token}&authtoken=");
            Assert.Contains(token + "Active", read["Result"].ToString());
            Assert.DoesNotContain(token + "Closed", read["Result"].ToString());

            // Prefixing "No" turns the token into a term that matches nothing.
            var none = await _host.PostAsync($"/select/galmelio/transact/payments/paymentbanksautcomplete?term=No{token}&authtoken=");
            // An empty match returns a placeholder item with "No item found" rather than an empty
            // list.
            Assert.Contains("No item found", none["Result"].ToString());
        }

        [Fact]
        public async Task VoidPayment_zeroes_the_payment_its_journal_and_entries_and_marks_them_void()
        {
            // The ledger and journal type exist only so the journal entries and the journal have
            // valid references.
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Cash', 1) returning ledgerid");
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            // The journal starts at journal status 2 with total 40; voiding should set status 3
            // and total 0.
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'RCT-V', 40, 2, 1, 1) returning journalid", ("t", type));
            // The payment starts at payment status 4 with amount 40; voiding should set status 7
            // and amount 0.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, paymentstatusid, statusid, tenantid) values (@j, 40, 4, 1, 1)", ("j", journal));
            // A balanced pair, 40 debit and 40 credit on the same ledger, so debit + credit sums
            // to 80 before the void.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, statusid, tenantid) values (@j, @l, 40, 0, 1, 1), (@j, @l, 0, 40, 1, 1)", ("j", journal), ("l", ledger));

            await _host.PostAsync($"/action/galmelio/transact/payments/voidpayment?paymentid={journal}");
            // An id that cannot exist checks the not-found reply; ok: false keeps the error reply
            // available.
            var missing = await _host.PostAsync("/action/galmelio/transact/payments/voidpayment?paymentid=-999", ok: false);

            Assert.Equal("Payment Not Found.", (string)missing["Message"]);

            // The '|' concatenation checks status and amount in one string; the amount's text
            // shows four decimal places, hence "0.0000".
            Assert.Equal("7|0.0000", (string)await SqlAsync("select paymentstatusid || '|' || paymentamount from galmeliotransact_payments where paymentid = @j", ("j", journal)));
            Assert.Equal("3|0.0000", (string)await SqlAsync("select journalstatusid || '|' || totalamount from galmeliotransact_journals where journalid = @j", ("j", journal)));
            // After the void, debit + credit over all entries sums to 0, so every entry was
            // zeroed, not just one side.
            Assert.Equal(0m, Convert.ToDecimal(await SqlAsync("select sum(debit + credit) from galmeliotransact_journalentries where journalid = @j", ("j", journal))));
        }

        [Fact]
        public async Task VoidPayment_of_a_paid_bill_whose_stage_the_platform_will_not_change_voids_nothing()
        {
            // The purchase return app keeps no table of its records here, so the platform refuses to move the bill's stage.
            long app = await AppAsync("Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn");
            // Stage status 5 makes this the Paid stage of the purchase return app.
            long paid = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Paid', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(5)));
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Retail', 1) returning lobid");
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Creditors', 1) returning ledgergroupid");
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values ('Supplier', @g, 1) returning ledgerid", ("g", group));
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Payments', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            long bill = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'PR-1', 100, 2, 1, 1) returning journalid", ("t", type));
            // Invoice type 4 at the Paid stage with paidamount 100 is the paid bill that voiding
            // would have to move out of Paid.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, invoicetypeid, lobid, stageid, paidamount, versionguid, tenantid) values (@i, 4, @l, @s, 100, @g, 1)", ("i", bill), ("l", lob), ("s", paid), ("g", Guid.NewGuid().ToString()));
            // Alloc type 1 is the bill's due: debit 100, fully adjusted at 100.
            long due = await IdAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, adjustedamount, tenantid) values (1, @i, @l, 100, 100, 1) returning journalallocid", ("i", bill), ("l", ledger));
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'PAY-PR', 100, 2, 1, 1) returning journalid", ("t", type));
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, paymentstatusid, statusid, tenantid) values (@j, 100, 4, 1, 1)", ("j", journal));
            // Alloc type 2 is the payment's settlement of that due through refallocid, which is
            // what links the payment back to the bill.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, refallocid, credit, tenantid) values (2, @j, @l, @d, 100, 1)", ("j", journal), ("l", ledger), ("d", due));

            // The void is expected to fail because the bill's stage cannot be changed.
            var result = await _host.PostAsync($"/action/galmelio/transact/payments/voidpayment?paymentid={journal}", ok: false);

            Assert.Equal("Invoice status could not be changed.", (string)result["Message"]);
            // The payment still reads status 4 and amount 100.0000, so the refusal left the
            // payment as it was.
            Assert.Equal("4|100.0000", (string)await SqlAsync("select paymentstatusid || '|' || paymentamount from galmeliotransact_payments where paymentid = @j", ("j", journal)));
        }

        [Fact]
        public async Task GetPaymentItems_gives_the_allocations_of_the_payment_with_what_they_settle()
        {
            // The contact is also registered as an organization on the next line, the case the
            // first half of the test covers.
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Buyer Org', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Debtors', 1) returning ledgerid");
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, statusid, tenantid) values (now(), 'INV-9', 100, 1, 1) returning journalid");
            // Alloc type 1 on the invoice journal is the due of 100 that the payment partly
            // settles.
            long due = await IdAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, tenantid) values (1, @i, @l, 100, 1) returning journalallocid", ("i", invoice), ("l", ledger));
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, contactid, statusid, tenantid) values (now(), 'RCT-I', 60, @o, 1, 1) returning journalid", ("o", org));
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymentamount, statusid, tenantid) values (@j, @o, 60, 1, 1)", ("j", journal), ("o", org));
            // The allocation's entry names the organization, which has two e-mail addresses.
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, contactid, credit, tenantid) values (@j, @l, @o, 60, 1) returning journalentryid", ("j", journal), ("l", ledger), ("o", org));
            // With two addresses for the organization, Assert.Single below checks that the item is
            // not repeated once per address.
            await SqlAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@o, 'accounts@buyer.test', 1), (@o, 'owner@buyer.test', 1)", ("o", org));
            // Alloc type 2 credits 60 against the due through refallocid and names the entry that
            // carries the organization.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, journalentryid, ledgerid, refallocid, credit, tenantid) values (2, @j, @e, @l, @d, 60, 1)", ("j", journal), ("e", entry), ("l", ledger), ("d", due));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentitemsbypaymentid?paymentid={journal}");

            var items = (JArray)read["Result"];
            Assert.Single(items);
            // Credit is the 60 settled, not the due's 100.
            Assert.Equal(60m, (decimal)items[0]["Credit"]);
            // RefJournalNo is the number of the journal that owns the referenced due.
            Assert.Equal("INV-9", (string)items[0]["RefJournalNo"]);
            // Alloc type 2 is reported by the name "Adjust".
            Assert.Equal("Adjust", (string)items[0]["JournalAllocTypeName"]);

            // A payment from a person who is no organization still lists its allocation.
            await SqlAsync("delete from galmeliocrm_organizations where organizationid = @o", ("o", org));
            // The same payment is read again after the organization row is gone.
            items = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentitemsbypaymentid?paymentid={journal}"))["Result"];
            Assert.Single(items);
            Assert.Equal(60m, (decimal)items[0]["Credit"]);
            Assert.Equal("INV-9", (string)items[0]["RefJournalNo"]);
        }

        [Fact]
        public async Task GetPaymentDetails_names_the_foreign_exchange_account_of_the_payment()
        {
            // One statement creates a ledger type, a group under it and a ledger under the group,
            // returning only the ledger id.
            long ledger = await IdAsync("with t as (insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Income', 1) returning ledgertypeid), " +
                "g as (insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) select 'Indirect Income', ledgertypeid, 1 from t returning ledgergroupid) " +
                "insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) select 'Exchange Gain', ledgergroupid, 1, 1 from g returning ledgerid");
            long payment = NewId();
            // exchangeaccountid points at the ledger, which is what the details report as the
            // foreign exchange account.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, exchangeaccountid, statusid, tenantid) values (@p, 10, @l, 1, 1)", ("p", payment), ("l", ledger));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentdetailsbypaymentid?paymentid={payment}");

            // Result is an array, and its first element carries both the account id and the
            // ledger's name.
            Assert.Equal(ledger, (long)read["Result"][0]["ForeignExchangeAccountId"]);
            Assert.Equal("Exchange Gain", (string)read["Result"][0]["ForeignExchangeAccountName"]);
        }

        [Fact]
        public async Task Checksum_gives_the_sha256_of_the_text_in_hex()
        {
            // The text to hash travels in the query string as "abc".
            var read = await _host.PostAsync("/select/galmelio/transact/payments/checksum?checksum=abc");
            // The expected value is the lowercase hex SHA-256 digest of "abc"; it is searched for
            // anywhere in the reply, so the exact wrapping shape is not checked.
            Assert.Contains("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", read.ToString());
        }

        [Theory]
        [InlineData("CashPayment", 1)]
        [InlineData("PaymentAdjustment", 5)]
        [InlineData("NeftPayment", 2)]
        public async Task PaymentSettings_sets_the_ledgers_account_type_by_the_refreshed_journal_type_and_keys_the_save_by_series(string key, long accountType)
        {
            // The refresh creates the sample journal types whose system names are looked up next.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            // The key picks one of the refreshed journal types through a fixed system name prefix.
            long type = await IdAsync("select journaltypeid from galmeliotransact_journaltypes where systemname = @s", ("s", "Galmelio_Sales_Transact_Transact_Sample_" + key));
            // The ledger starts with account type 0, so any other value afterwards was set by the
            // save.
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, accounttypeid, statusid, tenantid) values ('Petty Cash', 0, 1, 1) returning ledgerid");

            // defaultPKValue is 1, but the settings JSON carries paymentseriesid 77, which the
            // save is expected to report as its key.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.PaymentSettings, new
            {
                defaultPKValue = 1,
                requestObject = new { RequestObj = new { journaltypeid = type, ledgerid = ledger, paymentsettings = "[{\"paymentseriesid\": 77}]" } }
            });

            // PkValue is 77, taken from the series in the settings, not the 1 sent as the default
            // key.
            Assert.Equal(77L, (long)result["Result"]["PkValue"]);
            // Cash gives account type 1, adjustment 5 and NEFT 2, per the inline data.
            Assert.Equal(accountType, await IdAsync("select accounttypeid from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger)));
        }

        [Fact]
        public async Task PaymentStageChange_to_a_void_stage_voids_the_payment_of_that_versionguid()
        {
            // The stage is created with stage status 7, the status a void payment takes.
            long stage = await StageAsync(7, "Void");
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'RCT-S', 25, 2, 1, 1) returning journalid", ("t", type));
            string guid = Guid.NewGuid().ToString();
            // The payment is found by its versionguid, the only key the stage-change call
            // receives.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, paymentstatusid, versionguid, statusid, tenantid) values (@j, 25, 4, @g, 1, 1)", ("j", journal), ("g", guid));

            // oldId 0 with newId set to the void stage is all the field route gets besides the
            // versionguid.
            var result = await _host.PostAsync("/field/" + Galmelio.Transact.Actions.PaymentStageChange, new { versionguid = guid, oldId = 0, newId = stage });

            Assert.Equal("Stage Changed Successfully", (string)result["Message"]);
            // Payment status 7 shows the payment itself was voided, not only its stage changed.
            Assert.Equal(7L, await IdAsync("select paymentstatusid from galmeliotransact_payments where paymentid = @j", ("j", journal)));
        }

        [Fact]
        public async Task SaveSeriesSetting_writes_the_series_of_the_mode_in_the_branch_and_GetSeriesSetting_reads_it_for_the_users_branch()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            // The receipt journal type of mode 1 must exist, which the refresh just ensured.
            long journalType = await IdAsync("select receiptjournaltypeid from galmeliotransact_paymentmodes where paymentmodeid = 1");
            long branch = NewId();
            // The user's default branch is the fresh branch id, so a read as this user can only
            // find the series saved below.
            long user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, statusid, tenantid) values ('Cashier', @b, 1, 1) returning contactid", ("b", branch));

            // The series is saved for mode 1 in that branch with series 1 and ledger 12.
            var saved = await _host.PostAsync("/action/galmelio/transact/payments/saveseriessetting", new { PaymentModeId = 1, JournalTypeId = journalType, BranchId = branch, SeriesId = 1, LedgerId = 12 });
            // The third argument makes the read run as the user, so the branch comes from the
            // user's default branch rather than from the query string.
            var read = await _host.PostAsync("/select/galmelio/transact/payments/getseriessetting?paymentmodeid=1&paymenttypeid=1", null, user);

            Assert.Equal("Series Settings saved successfully", (string)saved["Message"]);
            Assert.Equal(1L, (long)read["Result"]["SeriesId"]);
            // The ledger id 12 is stored on the series row keyed by branch and mode.
            Assert.Equal(12L, await IdAsync("select ledgerid from galmeliotransact_paymentseries where branchid = @b and paymentmodeid = 1", ("b", branch)));
        }

        [Fact]
        public async Task GetPayment_and_its_print_give_the_payment_with_its_number_entries_and_amount_in_words_and_refuse_an_unknown_one()
        {
            long contact = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Acme Traders', 1, 1) returning contactid");
            // The stage is created with stage status 11 and named "Received".
            long stage = await StageAsync(11, "Received");
            long bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('HDFC Bank', 1, 1) returning ledgerid");
            // The debtor ledger is tied to the contact; the bills' dues and the payment's
            // allocations all sit on it.
            long debtor = await IdAsync("insert into galmeliotransact_ledgers (ledgername, contactid, statusid, tenantid) values ('Acme Traders', @c, 1, 1) returning ledgerid", ("c", contact));
            long series = await IdAsync("insert into unibase_series (seriesname, tenantid) values ('Receipts', 1) returning seriesid");
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Cash Receipt', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journaltypeid, journalno, totalamount, contactid, seriesid, journalstatusid, statusid, tenantid) values (now(), now(), @t, 'RCPT-0001', 1000, @c, @s, 2, 1, 1) returning journalid", ("t", type), ("c", contact), ("s", series));
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, stageid, paymentaccountid, paymentmodeid, paymentamount, paymenttypeid, statusid, tenantid) values (@j, @c, @c, @s, @b, 1, 1000, 1, 1, 1)",
                ("j", journal), ("c", contact), ("s", stage), ("b", bank));
            // Entry 1 debits the bank 1000 and entry 2 credits the debtor 1000, giving the two
            // rows the read returns under Payments.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, statusid, tenantid) values (@j, @b, 1000, 0, 1, 1, 1), (@j, @d, 0, 1000, 2, 1, 1)", ("j", journal), ("b", bank), ("d", debtor));
            // The payment settles two bills of the organization: 600 of INV-A and 400 of INV-B.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid) values (@c)", ("c", contact));
            foreach (var (bill, amount) in new[] { ("INV-A", 600), ("INV-B", 400) })
            {
                // Each bill is its own journal, INV-A for 600 and INV-B for 400, together the 1000
                // received.
                long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, journalstatusid, statusid, tenantid) values (now(), @t, @n, @a, @c, 2, 1, 1) returning journalid",
                    ("t", type), ("n", bill), ("a", amount), ("c", contact));
                // Alloc type 1 is the bill's due, with its bill number also stored as refno.
                long due = await IdAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, refno, tenantid) values (1, @i, @d, @a, @n, 1) returning journalallocid", ("i", invoice), ("d", debtor), ("a", amount), ("n", bill));
                // Alloc type 2 settles that due in full through refallocid; these two allocations
                // are what the print's item rows come from.
                await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, refallocid, credit, tenantid) values (2, @j, @d, @r, @a, 1)", ("j", journal), ("d", debtor), ("r", due), ("a", amount));
            }

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpayment?paymentid={journal}");
            // An unknown payment id checks the refusal message.
            var missing = await _host.PostAsync("/select/galmelio/transact/payments/getpayment?paymentid=-999", ok: false);
            // The template prints the payment number and amount in words, plus a table row marked
            // id="item-row" that is repeated for each settled item.
            long template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Receipt', 'Payment', " +
                "'<p>{{paymentno}}: {{itemamountinwords}}</p><table><tr id=\"item-row\"><td>{{refjournalno}}</td><td>{{paid}}</td></tr></table>', 1) returning templateid");
            var print = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymenthtml?paymentid={journal}&templateid={template}");

            Assert.Equal("RCPT-0001", (string)read["Result"]["PaymentNo"]);
            Assert.Equal(1000m, (decimal)read["Result"]["PaymentAmount"]);
            // Payments holds the two journal entries, bank and debtor.
            Assert.Equal(2, ((JArray)read["Result"]["Payments"]).Count);
            Assert.Equal("Payment Does Not Exist.", (string)missing["Message"]);
            // A row for each bill settled (in the order the allocations are read).
            var html = (string)print["Result"]["PrintHTML"];
            // 1000 is spelled out in rupees and paise.
            Assert.StartsWith("<p>RCPT-0001: One thousand rupees and zero paise</p><table><tr id=\"item-row\">", html);
            // Each row shows the bill's number and the amount paid against it at four decimal
            // places.
            Assert.Contains("<td>INV-A</td><td>600.0000</td></tr>", html);
            Assert.Contains("<td>INV-B</td><td>400.0000</td></tr>", html);
            // Splitting on the marker gives one more piece than the marker's count; two rows leave
            // three pieces, so exactly two rows were printed.
            Assert.Equal(2, html.Split("id=\"item-row\"").Length - 1);
            // The payment and receipt template providers print it through the same manager.
            foreach (var provider in new[] { "PaymentTemplateProvider", "ReceiptTemplateProvider" })
                Assert.Equal(html, (string)await _host.PostAsync($"/provider/{provider}/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={journal}"));
            // The payment print provider prints it with the payment's own template.
            await SqlAsync("update galmeliotransact_payments set templateid = @t where paymentid = @j", ("t", template), ("j", journal));
            // The provider is given only the payment id as PkId.
            var printed = await _host.PostAsync("/provider/PaymentPrintProvider/GetHtmlAsync", new { obj = new { PkId = journal } });
            Assert.Equal(html, (string)printed["Result"]["PrintHTML"]);

            // A receipt below one rupee: the bank's debit and the party's credit are each the 0.50 paid.
            long small = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journaltypeid, journalno, totalamount, contactid, seriesid, journalstatusid, statusid, tenantid) values (now(), now(), @t, 'RCPT-0050', 0.50, @c, @s, 2, 1, 1) returning journalid", ("t", type), ("c", contact), ("s", series));
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, stageid, paymentaccountid, paymentmodeid, paymentamount, paymenttypeid, statusid, tenantid) values (@j, @c, @c, @s, @b, 1, 0.50, 1, 1, 1)",
                ("j", small), ("c", contact), ("s", stage), ("b", bank));
            // A 0.50 bank debit and a 0.50 debtor credit, the smallest balanced pair.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, statusid, tenantid) values (@j, @b, 0.50, 0, 1, 1, 1), (@j, @d, 0, 0.50, 2, 1, 1)", ("j", small), ("b", bank), ("d", debtor));
            var entries = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getpayment?paymentid={small}"))["Result"]["Payments"];
            Assert.Equal(2, entries.Count);
            foreach (var entry in entries)
                Assert.Equal(0.50m, (decimal)entry["PaymentAmount"]);
        }

        [Fact]
        public async Task AesEncrypt_as_a_select_gives_the_same_cipher_as_the_action()
        {
            // The select form passes the text and key in the query string; the action below passes
            // them in the body.
            var select = await _host.PostAsync("/select/galmelio/transact/payments/aesencrypt?plainText=hello&Key=0123456789abcdef");
            var action = await _host.PostAsync("/action/galmelio/transact/payments/aesencrypt", new { PlainText = "hello", Key = "0123456789abcdef" });

            // The cipher is compared as a fixed Base64 string, so the same text and key always
            // give the same cipher.
            Assert.Equal("Z0x+8454yr2c7JwSWCOmOQ==", (string)action);
            Assert.Equal((string)action, (string)select);
            // Decrypt takes the cipher URL-encoded, as a gateway hands it back.
            var decrypted = await _host.PostAsync("/action/galmelio/transact/payments/Decrypt", new { Key = "0123456789abcdef", i = Uri.EscapeDataString((string)action) });
            Assert.Equal("hello", (string)decrypted["Result"]);
        }

        [Fact]
        public async Task GetPendings_offers_the_open_invoice_of_the_contacts_organization_with_its_balance()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Acme Traders', 1, 1) returning contactid");
            // The contact is made an organization, whose open invoices GetPendings lists.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            // The ledger sits in a debtors group and is tied to the organization.
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Acme Traders', @g, @o, 1, 1) returning ledgerid", ("g", group), ("o", org));
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Sales', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            // Journal status 2 and branch 1 describe a posted invoice of 500, dated before the
            // payment date in the query.
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, branchid, journalstatusid, statusid, tenantid) values ('2026-12-01', @t, 'INV-0007', 500, @o, 1, 2, 1, 1) returning journalid", ("t", type), ("o", org));
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, contactid, statusid, tenantid) values (@j, @l, 500, 0, @o, 1, 1) returning journalentryid", ("j", invoice), ("l", ledger), ("o", org));
            // The due is 500 with 200 already adjusted, so 300 is still open.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, journalentryid, ledgerid, debit, adjustedamount, tenantid) values (1, @j, @e, @l, 500, 200, 1)", ("j", invoice), ("e", entry), ("l", ledger));

            // journaltypeid 4 with controltype Dues asks for the dues an incoming payment can
            // settle; paymentid 0 means no existing payment.
            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpendings?contactid={org}&paymentid=0&query=&journaltypeid=4&lobid=0&paymentdate=2026-12-13&controltype=Dues");

            var items = (JArray)read["Result"];
            Assert.Single(items);
            Assert.Equal("INV-0007", (string)items[0]["JournalAlloc"]["JournalNo"]);
            Assert.Equal(500m, (decimal)items[0]["JournalAlloc"]["TotalAmount"]);
            // TotalAmount and AdjustedAmount come back as stored; the open balance of 300 is their
            // difference.
            Assert.Equal(200m, (decimal)items[0]["JournalAlloc"]["AdjustedAmount"]);
        }

        [Fact]
        public async Task GetPendings_offers_an_invoice_posted_and_unpaid_at_its_stage()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Posted Buyer', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Posted Buyer', @g, @o, 1, 1) returning ledgerid", ("g", group), ("o", org));
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Sales', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            long lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Retail', 1) returning lobid");
            // The invoice's stage is created with stage status 3 and named "Posted".
            long posted = await StageAsync(3, "Posted");
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, conversionrate, contactid, branchid, journalstatusid, statusid, tenantid) values ('2026-12-01', @t, 'INV-0031', 500, 1, @o, 1, 2, 1, 1) returning journalid", ("t", type), ("o", org));
            // The invoice row is at the Posted stage with nothing paid and a due date after the
            // payment date in the query.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, invoicetypeid, organizationid, lobid, stageid, assessableamount, paidamount, tcsamount, paymenttermid, duedate, tenantid) values (@i, 1, @o, @l, @s, 500, 0, 0, 0, '2026-12-31', 1)",
                ("i", invoice), ("o", org), ("l", lob), ("s", posted));
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, contactid, statusid, tenantid) values (@j, @l, 500, 0, @o, 1, 1) returning journalentryid", ("j", invoice), ("l", ledger), ("o", org));
            // The due is fully open: debit 500 with nothing adjusted or cleared.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, journalentryid, ledgerid, debit, adjustedamount, clearanceamount, tenantid) values (1, @j, @e, @l, 500, 0, 0, 1)", ("j", invoice), ("e", entry), ("l", ledger));

            // The query is the same as in the test above; only the seeded invoice differs.
            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpendings?contactid={org}&paymentid=0&query=&journaltypeid=4&lobid=0&paymentdate=2026-12-13&controltype=Dues");

            var items = (JArray)read["Result"];
            Assert.Single(items);
            // The invoice still comes back without any amount paid against it.
            Assert.Equal("INV-0031", (string)items[0]["JournalAlloc"]["JournalNo"]);
        }

        [Fact]
        public async Task AdvanceAndPendingPayments_of_a_contact_leave_out_the_void_ones()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            long contact = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Advance Payer', 1, 1) returning contactid");
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Advance Payer', 1, 1) returning ledgerid");
            // Stage status 1 is the live stage and 7 is the void one, for the two payments seeded
            // below.
            long received = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Received', @s, 1) returning stageid", ("s", await StageStatusAsync(1)));
            long voided = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Void', @s, 1) returning stageid", ("s", await StageStatusAsync(7)));
            // Both payments are alike, 300 at mode 1, except for the stage.
            foreach (var (no, stage) in new[] { ("ADV-1", received), ("ADV-2", voided) })
            {
                long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, statusid, tenantid) values (now(), @n, 300, 1, 1) returning journalid", ("n", no));
                await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymentmodeid, stageid, paymentamount, statusid, tenantid) values (@j, @c, 1, @s, 300, 1, 1)", ("j", journal), ("c", contact), ("s", stage));
                // Alloc type 3 credits 300 with 100 adjusted, leaving part of each payment
                // unsettled.
                await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, credit, adjustedamount, tenantid) values (3, @j, @l, 300, 100, 1)", ("j", journal), ("l", ledger));
            }

            var advances = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getadvancepaymentsbyorgid?contactid={contact}"))["Result"];
            var pending = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getallpendingpayments?contactid={contact}"))["Result"];

            // Only ADV-1 comes back, so the void stage excludes ADV-2 from the advances.
            Assert.Equal("ADV-1", (string)Assert.Single(advances)["PaymentNo"]);
            Assert.Equal("ADV-1", (string)Assert.Single(pending)["PaymentNo"]);
            // The mode name is read from the refreshed modes, where mode 1 is Cash.
            Assert.Equal("Cash", (string)pending[0]["PaymentModeName"]);
        }

        [Fact]
        public async Task AccountSettings_by_payment_type_give_the_settings_of_that_type_and_branch()
        {
            // A random payment type id between 1000 and 999999 keeps these settings apart from
            // rows of other runs and fits an int.
            int type = (int)Random.Shared.NextInt64(1000, 1_000_000);
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Discount Allowed', 1, 1) returning ledgerid");
            // One setting in branch 1 with a ledger and mode true, and one in branch 2 with ledger
            // 0 and mode false.
            await SqlAsync("insert into galmeliotransact_paymentsettings (settingname, paymenttypeid, branchid, settingtypeid, settingledgerid, settingmode, tenantid) values " +
                "('Discount', @t, 1, 1, @l, true, 1), ('Setting Type', @t, 2, 2, 0, false, 1)", ("t", type), ("l", ledger));

            // Branch 1 gives only its own setting.
            var branch = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getaccountsettingsbypaymenttype?paymenttypeid={type}&branchid=1"))["Result"];
            // Branch 0 gives both settings of the type, whatever their branch.
            var all = (JArray)(await _host.PostAsync($"/select/galmelio/transact/payments/getaccountsettingsbypaymenttype?paymenttypeid={type}&branchid=0"))["Result"];
            // One setting is picked by type and setting type 1, the Discount one.
            var one = await _host.PostAsync($"/select/galmelio/transact/payments/getaccountsettingbypaymenttype?paymenttypeid={type}&settingtypeid=1");

            Assert.Equal("Discount", (string)Assert.Single(branch)["SettingName"]);
            Assert.Equal(2, all.Count);
            // SettingLedgerName is the name of the ledger in settingledgerid.
            Assert.Equal("Discount Allowed", (string)one["Result"]["SettingLedgerName"]);
            Assert.True((bool)one["Result"]["SettingMode"]);
        }

        [Fact]
        public async Task GetTenderDetails_sums_the_emd_paid_and_received_back_of_the_tender()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            // The tender names the organization and sets an EMD of 500.
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, tenderrefnumber, organizationid, emdamount, tenantid) values ('Road works', 'T-77', @o, 500, 1) returning tenderid", ("o", org));
            // EMD type 1 is 500 paid out; type 2 is 200 received back.
            await SqlAsync("insert into galmeliotransact_tenderpayments (tenderid, emdtypeid, emdpaidamount, tenantid) values (@t, 1, 500, 1), (@t, 2, 200, 1)", ("t", tender));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/gettenderdetailsbytid?tenderid={tender}");

            var row = Assert.Single(JArray.Parse((string)read["Result"]));
            Assert.Equal("Tender Org", (string)row["organizationname"]);
            // The type 1 amount is reported as emdpaidamt.
            Assert.Equal(500m, (decimal)row["emdpaidamt"]);
            // The type 2 amount is reported as emdpaymentamount.
            Assert.Equal(200m, (decimal)row["emdpaymentamount"]);
        }

        [Fact]
        public async Task DiscountSeriesSetting_lists_the_ledgers_the_users_branch_settings_name()
        {
            // A user with a default branch is obtained from a helper of another test class.
            long user = await PaymentFlowTests.UserOfCompanyCurrencyAsync(0);
            // The settings are keyed by the user's branch's versionguid.
            var guid = (string)await SqlAsync("select a.versionguid from galmeliocrm_contacts c join galmeliocrm_contactaddress a on a.contactaddressid = c.defaultbranchid where c.contactid = @u", ("u", user));
            long ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Discount Allowed', 1, 1) returning ledgerid");
            // DiscountAccount points at the new ledger; RoundOffAccount holds '0'.
            await SqlAsync("insert into unibase_settings (refguid, settingname, settingvalue, tenantid) values (@g, 'DiscountAccount', @l, 1), (@g, 'RoundOffAccount', '0', 1)", ("g", guid), ("l", ledger.ToString()));

            var read = await _host.PostAsync("/select/galmelio/transact/payments/getdiscountseriessetting", null, user);

            // Only one setting comes back, so RoundOffAccount with value '0' is not listed.
            var setting = Assert.Single((JArray)read["Result"]);
            Assert.Equal("DiscountAccount", (string)setting["SettingName"]);
            // LedgerId is the setting value read as a number.
            Assert.Equal(ledger, (long)setting["LedgerId"]);
            // LedgerName is looked up from that ledger.
            Assert.Equal("Discount Allowed", (string)setting["LedgerName"]);
        }

        [Fact]
        public async Task ReturnedCheques_of_a_contact_are_its_rejected_cheque_payments_of_the_last_six_months()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            long contact = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Cheque Payer', 1, 1) returning contactid");
            // Stage status 5 marks the rejected stage used for all three payments.
            long rejected = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Bounced', @s, 1) returning stageid", ("s", await StageStatusAsync(5)));
            // A cheque 10 days old, a cash payment 10 days old and a cheque 400 days old, each
            // bounced.
            foreach (var (no, mode, days) in new[] { ("CHQ-1", 2, 10), ("CSH-1", 1, 10), ("CHQ-OLD", 2, 400) })
            {
                // The journal date is today minus the given days, so the 400-day cheque falls
                // outside a six-month window.
                long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, statusid, tenantid) values (current_date - @d, current_date, @n, '0', 75, 1, 1) returning journalid", ("d", days), ("n", no));
                await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, paymentmodeid, stageid, paymentamount, statusid, tenantid) values (@j, @c, @c, @m, @s, 75, 1, 1)", ("j", journal), ("c", contact), ("m", mode), ("s", rejected));
            }

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getreturnedchequesbyspocid?spocid={contact}");

            // Cash is excluded by its mode and the old cheque by its age, leaving only CHQ-1.
            var cheque = Assert.Single((JArray)read["Result"]);
            Assert.Equal("CHQ-1", (string)cheque["PaymentNo"]);
            Assert.Equal("Cheque", (string)cheque["PaymentModeName"]);
        }

        [Fact]
        public async Task SettingByNameAndRefGuid_gives_that_setting_of_that_record()
        {
            var guid = Guid.NewGuid().ToString();
            // Two settings share one guid, so the name alone must pick the right one.
            await SqlAsync("insert into unibase_settings (refguid, settingname, settingvalue, tenantid) values (@g, 'TDSAccount', '41', 1), (@g, 'DiscountAccount', '42', 1)", ("g", guid));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getsettingbynameandrefguid?name=TDSAccount&guid={guid}");

            // The value '41' comes back as a string, just as it is stored.
            Assert.Equal("41", (string)read["Result"]["SettingValue"]);
        }

        [Fact]
        public async Task ContactPointDetails_by_organization_and_by_contact_point_give_its_name_organization_mail_and_phone()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Acme Traders', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long spoc = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Ravi', 1, 1) returning contactid");
            // The contact point's e-mail and phone are inserted first so their ids can be set as
            // the defaults below.
            long mail = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'ravi@acme.test', 1) returning contactemailid", ("c", spoc));
            long phone = await IdAsync("insert into galmeliocrm_contactnumbers (contactid, phonenumber, tenantid) values (@c, '9800000001', 1) returning contactnumberid", ("c", spoc));
            // The defaults are what the details report as mail and phone.
            await SqlAsync("update galmeliocrm_contacts set defaultemailid = @m, defaultnumberid = @p where contactid = @c", ("m", mail), ("p", phone), ("c", spoc));
            // The user row uses the contact point's id as userid and supplies the photo URL.
            await SqlAsync("insert into unibasecmn_users (userid, username, photourl, tenantid) values (@c, @n, 'ravi.png', 1)", ("c", spoc), ("n", "ravi-" + spoc));
            // orgcontactid equals the contact id here, so the second route can be given the same
            // id.
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, contactid, orgid, tenantid) values (@c, @c, @o, 1)", ("c", spoc), ("o", org));

            // Both routes are expected to return the same single row, one looked up by
            // organization and one by contact point.
            foreach (var path in new[] { $"getcontactpointdetailsyorgid?orgid={org}", $"getcontactdetailsyorgcontactid?orgcontactid={spoc}" })
            {
                var row = Assert.Single(JArray.Parse((string)(await _host.PostAsync("/select/galmelio/transact/payments/" + path))["Result"]));
                // The four fields are joined with '|' and compared as one string; mailandphone
                // joins the e-mail and phone with "--".
                Assert.Equal("Ravi|Acme Traders|ravi@acme.test--9800000001|ravi.png", $"{row["contactname"]}|{row["orgname"]}|{row["mailandphone"]}|{row["photourl"]}");
            }
        }

        [Fact]
        public async Task TenderPrePayments_let_an_emd_within_the_deposit_and_a_refund_within_what_was_paid_through_and_refuse_more()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, tenantid) values ('Bridge works', @o, 5000, 1) returning tenderid", ("o", org));
            // 3000 of the 5000 deposit is already paid as EMD (type 1) and 1000 of it already
            // received back (type 2).
            await SqlAsync("insert into galmeliotransact_tenderpayments (tenderid, emdtypeid, emdpaidamount, organizationid, tenantid) values (@t, 1, 3000, @o, 1), (@t, 2, 1000, @o, 1)", ("t", tender), ("o", org));
            // defaultPKValue 0 submits each amount as a new tender payment; ok: false lets a
            // refusal come back for its message.
            async Task<JToken> PostAsync(Type provider, decimal amount) =>
                await _host.PostAsync("/form/" + provider.FullName, new { defaultPKValue = 0, requestObject = new { tenderid = tender, emdpaidamount = amount } }, ok: false);

            // 3000 paid plus 2000 reaches the 5000 deposit exactly, so it is allowed.
            var emd = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersEmdPaymentPreActionProvider), 2000);
            // 2001 would bring the total to 5001, one over the deposit.
            var tooMuch = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersEmdPaymentPreActionProvider), 2001);
            // Of 3000 paid, 1000 is already back, so a refund of 2000 reaches the 3000 limit
            // exactly.
            var refund = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersReceivablePaymentPreActionProvider), 2000);
            // 2001 would bring refunds to 3001, more than the 3000 paid.
            var tooMuchBack = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersReceivablePaymentPreActionProvider), 2001);

            Assert.Equal("Sucess", (string)emd["Message"]);
            // The accepted form echoes the amount it checked in Result.Obj.
            Assert.Equal(2000m, (decimal)emd["Result"]["Obj"]["emdpaidamount"]);
            Assert.Equal("given amount cannot be greater than Emd Amount.", (string)tooMuch["Message"]);
            Assert.Equal("Sucess", (string)refund["Message"]);
            Assert.Equal("given amount cannot be greater than EMD Paid Amount.", (string)tooMuchBack["Message"]);
        }

        [Fact]
        public async Task TenderPrePayments_let_a_saved_emd_or_refund_be_saved_again_with_a_new_amount_within_the_limit_without_counting_its_old_amount()
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, tenantid) values ('Bridge works', @o, 5000, 1) returning tenderid", ("o", org));
            // The EMD and the refund are already saved; their ids are resubmitted below as the
            // records being edited.
            long emd = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdtypeid, emdpaidamount, organizationid, tenantid) values (@t, 1, 3000, @o, 1) returning tenderpaymentid", ("t", tender), ("o", org));
            long refund = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdtypeid, emdpaidamount, organizationid, tenantid) values (@t, 2, 2000, @o, 1) returning tenderpaymentid", ("t", tender), ("o", org));
            async Task<JToken> PostAsync(Type provider, long id, decimal amount) =>
                await _host.PostAsync("/form/" + provider.FullName, new { defaultPKValue = id, requestObject = new { tenderpaymentid = id, tenderid = tender, emdpaidamount = amount } }, ok: false);

            // The refund is resaved as 2500 while the EMD is still 3000; without its own old 2000
            // it stays within 3000, while counting both would make 4500.
            Assert.Equal("Sucess", (string)(await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersReceivablePaymentPreActionProvider), refund, 2500))["Message"]);
            // The EMD is resaved as 4000; without its own old 3000 it stays within the 5000
            // deposit, while counting both would make 7000.
            Assert.Equal("Sucess", (string)(await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersEmdPaymentPreActionProvider), emd, 4000))["Message"]);
        }
    }
}
