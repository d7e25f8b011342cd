using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>024_GalmelioTransactPayments through the host.</summary>
    [Collection("host")]
    public class PaymentsTests
    {
        private readonly HostFixture _host;

        public PaymentsTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task GetPaymentTermItemsByInvoiceId_runs_the_report_for_that_invoice_only()
        {
            await HostFixture.SqlAsync("insert into unibase_reports (reportname, uniquename, query, statusid, tenantid) " +
                "select 'Payment term items', 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems', " +
                "'select * from galmeliotest_paymentterms', 1, 1 " +
                "where not exists (select 1 from unibase_reports where uniquename = 'Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems')");
            await HostFixture.SqlAsync("create table if not exists galmeliotest_paymentterms (invoiceid bigint, termname varchar(50))");
            long invoice = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotest_paymentterms values (@i, 'Advance'), (@o, 'Balance')", ("i", invoice), ("o", invoice + 1));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymenttermitemsbyinvoiceid?invoiceid={invoice}");

            var rows = JArray.Parse((string)read["Result"][0]);
            Assert.Single(rows);
            Assert.Equal("Advance", (string)rows[0]["termname"]);
        }

        [Fact]
        public async Task RefreshPaymentModes_writes_the_ten_modes_with_their_journal_types()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");

            Assert.Equal(10L, Convert.ToInt64(await HostFixture.SqlAsync("select count(*) from galmeliotransact_paymentmodes where paymentmodeid between 1 and 10 and issystemgenerated")));
            long receipts = Convert.ToInt64(await HostFixture.SqlAsync("select receiptjournaltypeid from galmeliotransact_paymentmodes where paymentmodeid = 1"));
            Assert.EndsWith("CashReceipt", (string)await HostFixture.SqlAsync("select systemname from galmeliotransact_journaltypes where journaltypeid = @j", ("j", receipts)));
            Assert.Equal("Cheque", (string)await HostFixture.SqlAsync("select paymentmodename from galmeliotransact_paymentmodes where paymentmodeid = 2"));
        }

        [Fact]
        public async Task PaymentModeAutocomplete_offers_the_modes_matching_the_term_but_never_the_combined_mode()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");

            var cash = await _host.PostAsync("/select/galmelio/transact/payments/paymentmodeautcomplete?term=cas&authtoken=");
            Assert.Contains("Cash", cash["Result"].ToString());
            Assert.DoesNotContain("Cheque", cash["Result"].ToString());

            var multiple = await _host.PostAsync("/select/galmelio/transact/payments/paymentmodeautcomplete?term=Multiple&authtoken=");
            Assert.Empty((JArray)multiple["Result"]);
        }

        [Fact]
        public async Task GetPaymentByRemoteId_gives_the_payment_rows_of_that_remote_id()
        {
            var remote = "pg-" + Guid.NewGuid();
            long payment = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, remoteid, paymenttypeid, statusid, tenantid) values (@p, 250, @r, 1, 1, 1)", ("p", payment), ("r", remote));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentbyremoteid?remoteid={remote}");

            var rows = JArray.Parse((string)read["Result"]);
            Assert.Single(rows);
            Assert.Equal(payment, (long)rows[0]["paymentid"]);
        }

        [Fact]
        public async Task GetLastFivePayments_gives_the_contacts_five_latest_payments_newest_first()
        {
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            long contact = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Payer', 1, 1) returning contactid"));
            long spoc = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Spoc', 1, 1) returning contactid"));
            for (int day = 1; day <= 6; day++)
            {
                long journal = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, refno, totalamount, statusid, tenantid) values (@d, @d, @n, '0', @a, 1, 1) returning journalid",
                    ("d", new DateTime(2026, 3, day)), ("n", "RCT-" + day), ("a", 100m * day)));
                await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, paymentmodeid, paymentamount, statusid, tenantid) values (@j, @c, @s, 1, @a, 1, 1)",
                    ("j", journal), ("c", contact), ("s", spoc), ("a", 100m * day));
            }

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getlastfivepaymentsbycontactid?contactid={contact}");

            var payments = (JArray)read["Result"];
            Assert.Equal(5, payments.Count);
            Assert.Equal("RCT-6", (string)payments[0]["PaymentNo"]);
            Assert.Equal("NA", (string)payments[0]["RefNo"]);
            Assert.DoesNotContain(payments, p => (string)p["PaymentNo"] == "RCT-1");
        }

        [Fact]
        public async Task ReconcileEntry_locks_the_payment_once_an_entry_of_its_journal_is_reconciled()
        {
            long journal = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, statusid, tenantid) values (now(), 'RCT-R', 10, 1, 1) returning journalid"));
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, statusid, tenantid) values (@j, 10, 1, 1)", ("j", journal));
            await HostFixture.SqlAsync("insert into galmeliotransact_journalentries (journalid, reconcileno, statusid, tenantid) values (@j, null, 1, 1), (@j, '1', 1, 1)", ("j", journal));

            await _host.PostAsync($"/action/galmelio/transact/payments/reconcileentry?paymentid={journal}");

            Assert.True((bool)await HostFixture.SqlAsync("select issystemlock from galmeliotransact_payments where paymentid = @j", ("j", journal)));
        }

        [Fact]
        public async Task ApprovedPaymentProcess_moves_the_process_to_its_apps_first_stage_and_marks_it_approved()
        {
            long app = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@u, 'galmeliotransact_paymentprocess', 1) returning installedappid", ("u", "PaymentProcess " + Guid.NewGuid())));
            long first = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Requested', @ss, 1, 1) returning stageid", ("ss", await HostFixture.StageStatusAsync(1)), ("a", app)));
            long second = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Review', @ss, 2, 1) returning stageid", ("ss", await HostFixture.StageStatusAsync(3)), ("a", app)));
            var guid = Guid.NewGuid().ToString();
            long process = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_paymentprocess (organizationid, installedappid, stageid, amount, versionguid, statusid, tenantid) values (77, @a, @s, 0, @g, 1, 1) returning paymentprocessid",
                ("a", app), ("s", second), ("g", guid)));

            await _host.PostAsync($"/action/galmelio/transact/payments/approvedpaymentprocess?id={process}");

            Assert.Equal(first, Convert.ToInt64(await HostFixture.SqlAsync("select stageid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", process))));
            Assert.Equal(77L, Convert.ToInt64(await HostFixture.SqlAsync("select approvalid from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", process))));
        }

        [Fact]
        public async Task PaymentBanksAutocomplete_offers_the_active_banks_matching_the_term()
        {
            var token = "Bank" + Guid.NewGuid().ToString("N");
            await HostFixture.SqlAsync("insert into galmeliotransact_banks (bankname, statusid, tenantid) values (@a, 1, 1), (@b, 2, 1)", ("a", token + "Active"), ("b", token + "Closed"));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/paymentbanksautcomplete?term={token}&authtoken=");
            Assert.Contains(token + "Active", read["Result"].ToString());
            Assert.DoesNotContain(token + "Closed", read["Result"].ToString());

            var none = await _host.PostAsync($"/select/galmelio/transact/payments/paymentbanksautcomplete?term=No{token}&authtoken=");
            Assert.Contains("No item found", none["Result"].ToString());
        }

        [Fact]
        public async Task VoidPayment_zeroes_the_payment_its_journal_and_entries_and_marks_them_void()
        {
            long ledger = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Cash', 1) returning ledgerid"));
            long type = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString())));
            long journal = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'RCT-V', 40, 2, 1, 1) returning journalid", ("t", type)));
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, paymentstatusid, statusid, tenantid) values (@j, 40, 4, 1, 1)", ("j", journal));
            await HostFixture.SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, statusid, tenantid) values (@j, @l, 40, 0, 1, 1), (@j, @l, 0, 40, 1, 1)", ("j", journal), ("l", ledger));

            await _host.PostAsync($"/action/galmelio/transact/payments/voidpayment?paymentid={journal}");

            Assert.Equal("7|0.0000", (string)await HostFixture.SqlAsync("select paymentstatusid || '|' || paymentamount from galmeliotransact_payments where paymentid = @j", ("j", journal)));
            Assert.Equal("3|0.0000", (string)await HostFixture.SqlAsync("select journalstatusid || '|' || totalamount from galmeliotransact_journals where journalid = @j", ("j", journal)));
            Assert.Equal(0m, Convert.ToDecimal(await HostFixture.SqlAsync("select sum(debit + credit) from galmeliotransact_journalentries where journalid = @j", ("j", journal))));
        }

        [Fact]
        public async Task GetPaymentItems_gives_the_allocations_of_the_payment_with_what_they_settle()
        {
            long org = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Buyer Org', 1, 1) returning contactid"));
            await HostFixture.SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long ledger = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Debtors', 1) returning ledgerid"));
            long invoice = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, statusid, tenantid) values (now(), 'INV-9', 100, 1, 1) returning journalid"));
            long due = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, tenantid) values (1, @i, @l, 100, 1) returning journalallocid", ("i", invoice), ("l", ledger)));
            long journal = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, contactid, statusid, tenantid) values (now(), 'RCT-I', 60, @o, 1, 1) returning journalid", ("o", org)));
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymentamount, statusid, tenantid) values (@j, @o, 60, 1, 1)", ("j", journal), ("o", org));
            await HostFixture.SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, refallocid, credit, tenantid) values (2, @j, @l, @d, 60, 1)", ("j", journal), ("l", ledger), ("d", due));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentitemsbypaymentid?paymentid={journal}");

            var items = (JArray)read["Result"];
            Assert.Single(items);
            Assert.Equal(60m, (decimal)items[0]["Credit"]);
            Assert.Equal("INV-9", (string)items[0]["RefJournalNo"]);
            Assert.Equal("Adjust", (string)items[0]["JournalAllocTypeName"]);
        }

        [Fact]
        public async Task GetPaymentDetails_names_the_foreign_exchange_account_of_the_payment()
        {
            long ledger = Convert.ToInt64(await HostFixture.SqlAsync("with t as (insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Income', 1) returning ledgertypeid), " +
                "g as (insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) select 'Indirect Income', ledgertypeid, 1 from t returning ledgergroupid) " +
                "insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) select 'Exchange Gain', ledgergroupid, 1, 1 from g returning ledgerid"));
            long payment = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, exchangeaccountid, statusid, tenantid) values (@p, 10, @l, 1, 1)", ("p", payment), ("l", ledger));

            var read = await _host.PostAsync($"/select/galmelio/transact/payments/getpaymentdetailsbypaymentid?paymentid={payment}");

            Assert.Equal(ledger, (long)read["Result"][0]["ForeignExchangeAccountId"]);
            Assert.Equal("Exchange Gain", (string)read["Result"][0]["ForeignExchangeAccountName"]);
        }

        [Fact]
        public async Task Checksum_gives_the_sha256_of_the_text_in_hex()
        {
            var read = await _host.PostAsync("/select/galmelio/transact/payments/checksum?checksum=abc");
            Assert.Contains("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", read.ToString());
        }

        [Fact]
        public async Task PaymentSettings_marks_the_ledger_as_cash_for_a_cash_journal_type_and_keys_the_save_by_series()
        {
            long type = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Cash Payment', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString())));
            long ledger = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, accounttypeid, statusid, tenantid) values ('Petty Cash', 0, 1, 1) returning ledgerid"));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.PaymentSettings, new
            {
                defaultPKValue = 1,
                requestObject = new { RequestObj = new { journaltypeid = type, ledgerid = ledger, paymentsettings = "[{\"paymentseriesid\": 77}]" } }
            });

            Assert.Equal(77L, (long)result["Result"]["PkValue"]);
            Assert.Equal(1L, Convert.ToInt64(await HostFixture.SqlAsync("select accounttypeid from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger))));
        }

        [Fact]
        public async Task PaymentSettings_marks_the_ledger_as_bank_for_any_other_journal_type()
        {
            long type = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Neft Payment', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString())));
            long ledger = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, accounttypeid, statusid, tenantid) values ('Current Account', 0, 1, 1) returning ledgerid"));

            await _host.PostAsync("/form/" + Galmelio.Transact.Actions.PaymentSettings, new { requestObject = new { RequestObj = new { journaltypeid = type, ledgerid = ledger } } });

            Assert.Equal(2L, Convert.ToInt64(await HostFixture.SqlAsync("select accounttypeid from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger))));
        }


        [Fact]
        public async Task PaymentStageChange_to_a_void_stage_voids_the_payment_of_that_versionguid()
        {
            long status = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibase_stagestatus (refstatusid, stagestatusname) values (7, 'Void') returning stagestatusid"));
            long stage = Convert.ToInt64(await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Void', @s, 1) returning stageid", ("s", status)));
            long type = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString())));
            long journal = Convert.ToInt64(await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, journalstatusid, statusid, tenantid) values (now(), @t, 'RCT-S', 25, 2, 1, 1) returning journalid", ("t", type)));
            string guid = Guid.NewGuid().ToString();
            await HostFixture.SqlAsync("insert into galmeliotransact_payments (paymentid, paymentamount, paymentstatusid, versionguid, statusid, tenantid) values (@j, 25, 4, @g, 1, 1)", ("j", journal), ("g", guid));

            var result = await _host.PostAsync("/field/" + Galmelio.Transact.Actions.PaymentStageChange, new { versionguid = guid, oldId = 0, newId = stage });

            Assert.Equal("Stage Changed Successfully", (string)result["Message"]);
            Assert.Equal(7L, Convert.ToInt64(await HostFixture.SqlAsync("select paymentstatusid from galmeliotransact_payments where paymentid = @j", ("j", journal))));
        }
    }
}
