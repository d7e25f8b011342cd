/*
 * Covers the payments side through the host: conversion rates, stage changes driven by status or
 * by field events, confirming and rejecting receipts, ledger checks, tender EMD postings, a
 * payment's allocation to invoice dues, and the gateway callback. Each test seeds the rows a
 * provider reads with raw SQL, posts to a /form, /field, /select or /action route, and checks the
 * envelope and the rows left behind. Shared helpers build the recurring fixtures. The database is
 * shared, so some seeds are guarded by not exists, and lookups take min or max ids.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>024_GalmelioTransactPayments through the host: conversion rates, payment confirmation and rejection, stage changes.</summary>
    [Collection("host")]
    public class PaymentFlowTests
    {
        /// <summary>
        /// The host fixture shared by the "host" collection.
        /// </summary>
        private readonly HostFixture _host;

        public PaymentFlowTests(HostFixture host) { _host = host; }

        /// <summary>A user whose branch belongs to a company keeping the given currency (the user's base currency).</summary>
        internal static async Task<long> UserOfCompanyCurrencyAsync(long currency)
        {
            long country = await IdAsync("insert into galmeliocrm_countries (countryname) values ('India') returning countryid");
            long state = await IdAsync("insert into galmeliocrm_states (statename, countryid) values ('Kerala', @c) returning stateid", ("c", country));
            long district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid) values ('Ernakulam', @s) returning districtid", ("s", state));
            long city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid) values ('Kochi', @d) returning cityid", ("d", district));
            long branch = await IdAsync("insert into galmeliocrm_contactaddress (addressname, cityid, versionguid) values ('Kochi branch', @c, @g) returning contactaddressid", ("c", city), ("g", Guid.NewGuid().ToString()));
            // The currency sits on the company's contact row. Callers that pass 0 get a company
            // with no currency.
            long company = await IdAsync("insert into galmeliocrm_contacts (contactname, currencyid, statusid, tenantid) values ('Acme Co', @u, 1, 1) returning contactid", ("u", currency));
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, tenantid) values (@c, 'Acme Co', 1)", ("c", company));
            // branchid is the address id made above, the same value the returned contact carries
            // as defaultbranchid.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, branchname, tenantid) values (@b, @c, 'Kochi', 1)", ("b", branch), ("c", company));
            return await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, installedappid, statusid, tenantid) values ('Cashier', @b, 1, 1, 1) returning contactid", ("b", branch));
        }

        [Fact]
        public async Task CheckConversionRate_of_an_organization_is_the_latest_rate_from_the_users_base_currency_to_its_currency()
        {
            long rupee = await IdAsync("insert into unibase_currency (currencyname, shortcode) values ('Rupee', 'INR') returning currencyid");
            long dollar = await IdAsync("insert into unibase_currency (currencyname, shortcode) values ('Dollar', 'USD') returning currencyid");
            long user = await UserOfCompanyCurrencyAsync(rupee);
            // Tenant 1 is added only if it is absent. on conflict do nothing keeps the insert from
            // failing when another test has already made it.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (1, 'Tenant 1') on conflict do nothing");
            // The organization's stage has status 1, taken from StageStatusAsync.
            long stage = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Active', @s, 1) returning stageid", ("s", await StageStatusAsync(1)));
            // The organization's contact holds the dollar, the currency the rate is converted to.
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, currencyid, statusid, tenantid) values ('Acme Intl', @u, 1, 1) returning contactid", ("u", dollar));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, stageid, statusid, tenantid) values (@o, @s, 1, 1)", ("o", org), ("s", stage));
            // Two rates for the same pair: from-value 1 becomes 83 at the earlier effective date
            // and 84 at the later one. The test expects 84, so the lookup must take the latest
            // rate, not the first row inserted.
            await SqlAsync("insert into unibase_currencyconversion (fromcurrencyid, tocurrencyid, fromcurrencyvalue, tocurrencyvalue, exchangevalue, effectivedate, tenantid) " +
                "values (@f, @t, 1, 83, 83, '2024-01-01', 1), (@f, @t, 1, 84, 84, '2024-03-01', 1)", ("f", rupee), ("t", dollar));

            // The request runs as the user made above, whose branch's company holds the rupee. The
            // organization is named in the query string.
            var read = await _host.PostAsync($"/select/galmelio/transact/payments/checkconversionratebyorganization?organizationid={org}", null, user);

            Assert.Equal(dollar, (long)read["Result"]["ToCurrencyId"]);
            Assert.Equal(84m, (decimal)read["Result"]["ToCurrencyValue"]);
            // The operator the test expects for this pair is "/".
            Assert.Equal("/", (string)read["Result"]["OperatorType"]);
        }

        [Fact]
        public async Task FinanceApprovalStageChange_stamps_the_payment_process_of_that_versionguid()
        {
            // The payment process is found only by its version guid. The field event below carries
            // that guid along with old and new stage ids.
            var guid = Guid.NewGuid().ToString();
            long process = await IdAsync("insert into galmeliotransact_paymentprocess (amount, versionguid, tenantid) values (500, @g, 1) returning paymentprocessid", ("g", guid));

            // The event is posted to the /field route with event=changed. oldId and newId are
            // plain stage ids that no stage row here has to match.
            var result = await _host.PostAsync("/field/" + Galmelio.Transact.Actions.FinanceApprovalStageChange + "?event=changed", new { versionguid = guid, oldId = 1, newId = 2 });

            Assert.Equal("Last stage change date updated successfully", (string)result["Message"]);
            // The check is only that the date is set; the test does not pin the stamped value.
            Assert.NotNull(await SqlAsync("select laststagechangedate from galmeliotransact_paymentprocess where paymentprocessid = @p", ("p", process)));
        }

        [Fact]
        public async Task VlogLedgerPre_takes_the_first_credit_and_debit_ledgers_and_refuses_an_entry_that_does_not_balance()
        {
            // Builds an adjustment of three lines plus an empty object: credits of 60 and 40 on
            // ledgers 31 and 32, and a debit on ledger 33. A debit of 100 balances the 60 + 40 =
            // 100 credited, while 90 leaves them 10 apart. Both ledger ids start as "0", so the
            // action has to fill them.
            object Body(int debit) => new
            {
                requestObject = new
                {
                    firstledgerid = "0", secondledgerid = "0",
                    Adjustment = "[{\"credit\":\"60\",\"debit\":\"0\",\"ledgerid\":\"31\"},{\"credit\":\"40\",\"debit\":\"0\",\"ledgerid\":\"32\"},{\"credit\":\"0\",\"debit\":\"" + debit + "\",\"ledgerid\":\"33\"},{}]"
                }
            };

            var balanced = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogLedgerPreActionProvider, Body(100));
            var unbalanced = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogLedgerPreActionProvider, Body(90));

            // From the balanced body, the first credited ledger, 31, becomes secondledgerid;
            // ledger 32, also credited, is not taken.
            Assert.Equal("31", (string)balanced["Result"]["Obj"]["secondledgerid"]);
            // The only debited ledger, 33, becomes firstledgerid.
            Assert.Equal("33", (string)balanced["Result"]["Obj"]["firstledgerid"]);
            // The unbalanced body is refused with code 417 and a re-check message.
            Assert.Equal("417", (string)unbalanced["Code"]);
            Assert.Equal("Re-check the Transaction", (string)unbalanced["Message"]);
        }

        [Fact]
        public async Task VlogLedgerPre_counts_the_debit_of_a_line_whose_credit_is_empty_or_a_zero_with_decimals()
        {
            // Ledger 31 is credited 100. Ledger 33 has credit "0.00" and debit 60, and ledger 34
            // has an empty credit and debit 40. If both lines count as debits, then 60 + 40 = 100
            // balances the credit.
            var balanced = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogLedgerPreActionProvider, new
            {
                requestObject = new
                {
                    firstledgerid = "0", secondledgerid = "0",
                    Adjustment = "[{\"credit\":\"100\",\"debit\":\"0\",\"ledgerid\":\"31\"},{\"credit\":\"0.00\",\"debit\":\"60\",\"ledgerid\":\"33\"},{\"credit\":\"\",\"debit\":\"40\",\"ledgerid\":\"34\"}]"
                }
            });

            // The success message is compared exactly as the action returns it.
            Assert.Equal("Sucess", (string)balanced["Message"]);
            Assert.Equal("31", (string)balanced["Result"]["Obj"]["secondledgerid"]);
            // Ledger 33 is the first line counted as a debit, so it becomes firstledgerid even
            // though its credit field holds "0.00".
            Assert.Equal("33", (string)balanced["Result"]["Obj"]["firstledgerid"]);
        }

        [Fact]
        public async Task PaymentStageChangeByStatus_moves_payments_and_receipts_to_their_apps_first_stage_of_that_status()
        {
            // The payments and receipts apps are found or made by their unique names.
            long paymentsApp = await AppAsync("Galmelio_Extension_Transact_Payments_App_Payments");
            long receiptsApp = await AppAsync("Galmelio_Extension_Transact_Receipts_App_Receipts");
            // Both new stages below have status 4.
            long status = await StageStatusAsync(4);
            // stageindex -1000 puts these stages ahead of any status-4 stage other tests may add
            // to the same apps. The expected stage is then the first of that status in each app.
            long paid = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, stageindex, tenantid) values ('Paid', @a, @s, -1000, 1) returning stageid", ("a", paymentsApp), ("s", status));
            long received = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, stageindex, tenantid) values ('Received', @a, @s, -1000, 1) returning stageid", ("a", receiptsApp), ("s", status));
            // Each payment row reuses its journal's id as paymentid, and both start at stage 0.
            long payment = await IdAsync("insert into galmeliotransact_journals (journalno, totalamount, statusid, tenantid) values ('PAY', 10, 1, 1) returning journalid");
            // paymenttypeid 2 goes with the payment here and 1 with the receipt. The expected
            // stages show type 2 moving in the payments app and type 1 in the receipts app.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymenttypeid, stageid, paymentamount, statusid, tenantid) values (@p, 2, 0, 10, 1, 1)", ("p", payment));
            long receipt = await IdAsync("insert into galmeliotransact_journals (journalno, totalamount, statusid, tenantid) values ('PAY', 20, 1, 1) returning journalid");
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymenttypeid, stageid, paymentamount, statusid, tenantid) values (@p, 1, 0, 20, 1, 1)", ("p", receipt));

            // The body is a list of payment id, type and status triples, one per document. Each
            // document is moved to the first stage of that status in its type's app.
            var result = await _host.PostAsync("/action/galmelio/transact/payments/paymentstagechangebystatus", new[]
            {
                new { PaymentId = payment, PaymentTypeId = 2, PaymentStatusId = 4 },
                new { PaymentId = receipt, PaymentTypeId = 1, PaymentStatusId = 4 }
            });

            Assert.Equal("Stage Changed Successfully", (string)result["Message"]);
            Assert.Equal(paid, await IdAsync("select stageid from galmeliotransact_payments where paymentid = @p", ("p", payment)));
            Assert.Equal(received, await IdAsync("select stageid from galmeliotransact_payments where paymentid = @p", ("p", receipt)));
        }

        [Fact]
        public async Task ConfirmPayment_moves_the_payment_to_its_apps_confirmed_stage_and_books_the_chosen_account()
        {
            // The app name carries a fresh GUID, so the app has no stages but the one made next.
            long app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "Receipts " + Guid.NewGuid()));
            // The app's only stage has status 4, and confirmation is expected to move the payment
            // there.
            long confirmed = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Confirmed', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(4)));
            long bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('HDFC Bank', 1, 1) returning ledgerid");
            long suspense = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Suspense', 1, 1) returning ledgerid");
            long debtor = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Acme Traders', 1, 1) returning ledgerid");
            // The receipt's journal starts with journalstatusid 1, the suspense ledger as first
            // ledger and the debtor as second.
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, statusid, tenantid) values ('2024-05-02', 'RCT-C1', 100, @s, @d, 1, 1, 1) returning journalid", ("s", suspense), ("d", debtor));
            // Before confirmation the payment has paymentstatusid 2 and stage 0. Its
            // installedappid ties it to the app whose stage it is expected to reach.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, paymenttypeid, paymentmodeid, installedappid, stageid, paymentamount, paymentstatusid, statusid, tenantid) values (@j, 1, 1, @a, 0, 100, 2, 1, 1)", ("j", journal), ("a", app));
            // The suspense debit entry's id is kept so the decision can name that entry and rebook
            // it.
            long entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, statusid, tenantid) values (@j, @s, 100, 0, 1, 1) returning journalentryid", ("j", journal), ("s", suspense));
            // The debtor's credit of 100 balances the suspense debit.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, statusid, tenantid) values (@j, @d, 0, 100, 1, 1)", ("j", journal), ("d", debtor));
            // The decision is a JSON string with a reference number, a reference date and two
            // lines. The first rebooks the existing entry to the bank ledger as a debit of 100.
            // The second, with JournalEntryId 0, credits the debtor 100.
            var decision = "{\"RefNo\":\"UTR-77\",\"RefDate\":\"2024-05-03\",\"Payments\":[{\"JournalEntryId\":" + entry + ",\"LedgerId\":" + bank + ",\"Debit\":100,\"Credit\":0},{\"JournalEntryId\":0,\"LedgerId\":" + debtor + ",\"Debit\":0,\"Credit\":100}]}";

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.ConfirmPayment, new
            {
                requestObject = new { RequestObj = new { paymentid = journal, decideddate = "2024-05-04", notes = "Cleared", ConfirmPayment = decision } }
            });

            Assert.Equal("Success.", (string)result["Message"]);
            // After confirmation the payment row must read status 4, the app's status-4 stage, the
            // debtor as paymentaccountid, the posted notes and the decided date.
            Assert.Equal($"4|{confirmed}|{debtor}|Cleared|2024-05-04", (string)await SqlAsync("select paymentstatusid || '|' || stageid || '|' || paymentaccountid || '|' || notes || '|' || to_char(decideddate, 'YYYY-MM-DD') from galmeliotransact_payments where paymentid = @j", ("j", journal)));
            // The journal moves to journalstatusid 2, holds the debtor in both ledger columns, and
            // takes the decision's reference number.
            Assert.Equal($"2|{debtor}|{debtor}|UTR-77", (string)await SqlAsync("select journalstatusid || '|' || firstledgerid || '|' || secondledgerid || '|' || refno from galmeliotransact_journals where journalid = @j", ("j", journal)));
            // The suspense entry keeps its id but now points at the bank ledger and carries the
            // reference number.
            Assert.Equal($"{bank}|UTR-77", (string)await SqlAsync("select ledgerid || '|' || refno from galmeliotransact_journalentries where journalentryid = @e", ("e", entry)));
        }

        [Fact]
        public async Task RejectPayment_moves_a_cash_receipt_to_its_apps_rejected_stage_and_drops_its_allocations()
        {
            // Payment modes are refreshed through the host's action, and the payments app is made
            // before the receipt is seeded.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            await AppAsync("Galmelio_Extension_Transact_Payments_App_Payments");
            // The rejection is posted as this user, whose company has currency 0.
            long user = await UserOfCompanyCurrencyAsync(0);
            long app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "Receipts " + Guid.NewGuid()));
            // The app's only stage has status 5, where the rejection is expected to move the
            // payment.
            long rejected = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Rejected', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(5)));
            long contact = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Acme Traders', 1, 1) returning contactid");
            long cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Cash', 1, 1) returning ledgerid");
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            long debtor = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Acme Traders', @g, @c, 1, 1) returning ledgerid", ("g", group), ("c", contact));
            // A fresh GUID as system name keeps this journal type from colliding with any other.
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            // The receipt's journal already has journalstatusid 2, with the cash ledger first and
            // the debtor second.
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, firstledgerid, secondledgerid, journalstatusid, statusid, tenantid) values ('2024-05-02', @t, 'RCT-R1', 100, @c, @f, @d, 2, 1, 1) returning journalid", ("t", type), ("c", contact), ("f", cash), ("d", debtor));
            // Before rejection the payment has an advance of 100 and paymentstatusid 4. Both are
            // expected to change.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, paymenttypeid, paymentmodeid, installedappid, stageid, paymentamount, advanceamount, paymentstatusid, statusid, tenantid) values (@j, @c, @c, 1, 1, @a, 0, 100, 100, 4, 1, 1)", ("j", journal), ("c", contact), ("a", app));
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, statusid, tenantid) values (@j, @f, 100, 0, 1, 1, 1), (@j, @d, 0, 100, 2, 1, 1)", ("j", journal), ("f", cash), ("d", debtor));
            // One allocation of type 3 credits the debtor 100 with refallocid 0. Rejection is
            // expected to delete it.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, refallocid, credit, tenantid) values (3, @j, @d, 0, 100, 1)", ("j", journal), ("d", debtor));

            // The fields are posted directly under requestObject, not under RequestObj. debit is
            // empty and secondledgerid is 0, and paymentmodeid 1 matches the stored payment.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.RejectPayment, new
            {
                requestObject = new { paymentid = journal, paymentmodeid = 1, decideddate = "2024-05-04", debit = "", secondledgerid = 0, issystemgenerated = "false", notes = "Returned" }
            }, user);

            Assert.Equal("Success.", (string)result["Message"]);
            Assert.Equal(journal, (long)result["Result"]["PkValue"]);
            // After rejection the payment must show status 5, the app's status-5 stage, and an
            // advance of 0 printed with the column's four decimals. The posted notes must be
            // stored, and the decided date must be written to todepositdate.
            Assert.Equal($"5|{rejected}|0.0000|Returned|2024-05-04", (string)await SqlAsync("select paymentstatusid || '|' || stageid || '|' || advanceamount || '|' || notes || '|' || to_char(todepositdate, 'YYYY-MM-DD') from galmeliotransact_payments where paymentid = @j", ("j", journal)));
            // None of the journal's allocations remain.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_journalallocs where journalid = @j", ("j", journal)));
        }

        /// <summary>A deposits group (of a new ledger type), the Refundable ledger an EMD is posted against (one for the suite), and the
        /// journal type and voucher template its posting takes; the group and the Refundable ledger.</summary>
        private static async Task<(long Group, long Refundable)> RefundableAsync()
        {
            long type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Deposits', @t, 1) returning ledgergroupid", ("t", type));
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) select 'Refundable', @g, 1, 1 where not exists (select 1 from galmeliotransact_ledgers where ledgername = 'Refundable')", ("g", group));
            // min() picks the first Refundable ledger. Its group is whichever group the first call
            // made, not necessarily the group returned here.
            long refundable = await IdAsync("select min(ledgerid) from galmeliotransact_ledgers where ledgername = 'Refundable'");
            // The journal type is found by system name and the template by provider name and
            // tenant, so repeated calls add neither again.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', 'Galmelio_Sales_Transact_Transact_Sample_Journals', 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = 'Galmelio_Sales_Transact_Transact_Sample_Journals')");
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            return (group, refundable);
        }

        [Fact]
        public async Task TendersFlowStageChange_reopening_moves_the_emd_payment_back_to_its_first_active_stage_and_refunding_posts_it_back()
        {
            // The app names the tender payments table as its table. Its Paid and Active stages are
            // the stages the tender's stage change moves the EMD payment between.
            long app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, tenantid) values (@n, 'galmeliotransact_tenderpayments', 1) returning installedappid", ("n", "Tender payments " + Guid.NewGuid()));
            long paid = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Paid', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(4)));
            long active = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Active', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(2)));
            // Reopened, and Refunded below, belong to no app; they carry only a status, 8 here and
            // 9 later.
            long reopened = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Reopened', @s, 1) returning stageid", ("s", await StageStatusAsync(8)));
            var tenderGuid = Guid.NewGuid().ToString();
            var paymentGuid = Guid.NewGuid().ToString();
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            // The field event finds the tender by this version guid.
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, versionguid, tenantid) values ('Bridge works', @o, 5000, @g, 1) returning tenderid", ("o", org), ("g", tenderGuid));
            // The EMD payment starts at the app's Paid stage and has its own version guid, which
            // the event does not send.
            long payment = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdpaidamount, organizationid, paymentdate, description, refno, stageid, installedappid, versionguid, tenantid) values (@t, 5000, @o, '2024-05-02', 'EMD', 'DD-1', @s, @a, @g, 1) returning tenderpaymentid",
                ("t", tender), ("o", org), ("s", paid), ("a", app), ("g", paymentGuid));

            // The event names the tender by its guid and reports a move from stage 0 to the
            // status-8 stage.
            var result = await _host.PostAsync("/field/" + Galmelio.Transact.Actions.TendersFlowStageChange + "?event=changed", new { versionguid = tenderGuid, oldId = 0, newId = reopened });

            Assert.Equal("Stage Change Successfully", (string)result["Message"]);
            // The payment leaves Paid for the app's status-2 Active stage.
            Assert.Equal(active, await IdAsync("select stageid from galmeliotransact_tenderpayments where tenderpaymentid = @p", ("p", payment)));

            // A refunding stage (ref status 9) posts the EMD back: Refundable debited, the organization's ledger credited.
            var (group, refundable) = await RefundableAsync();
            // The organization's own ledger in the returned group, found by its contactid. It is
            // the ledger the refund credits.
            long own = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Tender Org', @g, @c, 1, 1) returning ledgerid", ("g", group), ("c", org));
            long refunded = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Refunded', @s, 1) returning stageid", ("s", await StageStatusAsync(9)));

            // The second event moves the tender from Reopened to the status-9 stage.
            var refund = await _host.PostAsync("/field/" + Galmelio.Transact.Actions.TendersFlowStageChange + "?event=changed", new { versionguid = tenderGuid, oldId = reopened, newId = refunded });

            // The refund answers with a different message from the reopen.
            Assert.Equal("Last stage change date updated successfully", (string)refund["Message"]);
            // The reversing journal carries the tender payment's id, as text, in refid.
            long journal = await IdAsync("select journalid from galmeliotransact_journals where refid = @r", ("r", payment.ToString()));
            Assert.Equal("Reverse Entry : EMD", (string)await SqlAsync("select notes from galmeliotransact_journals where journalid = @j", ("j", journal)));
            // Refundable is debited the 5000 EMD.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", refundable))));
            // The organization's ledger is credited the same 5000.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", own))));
        }

        [Fact]
        public async Task TendersFlowStageChange_refunding_again_keeps_one_reversing_journal_beside_the_emd_journal()
        {
            var (group, refundable) = await RefundableAsync();
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Tender Org', @g, @c, 1, 1)", ("g", group), ("c", org));
            var tenderGuid = Guid.NewGuid().ToString();
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, versionguid, tenantid) values ('Bridge works', @o, 5000, @g, 1) returning tenderid", ("o", org), ("g", tenderGuid));
            // Stage 0 and app 0 keep this payment out of stage moves; only its journals are
            // checked.
            long payment = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdpaidamount, organizationid, paymentdate, description, refno, stageid, installedappid, tenantid) values (@t, 5000, @o, '2024-05-02', 'EMD', 'DD-1', 0, 0, 1) returning tenderpaymentid", ("t", tender), ("o", org));
            // The EMD paid, posted by its form's action: its journal bears the payment's id as RefId, as the reversing journal does.
            await _host.PostAsync("/form/" + typeof(Galmelio.CRM.Contacts.ActionProviders.TendersPaymentActionProvider).FullName, new
            {
                requestObject = new
                {
                    RequestObj = new { tenderpaymentid = 0 },
                    DocParameters = new[] { new { DocType = "galmeliotransact_tenderpayments", Parameters = new { tenderpaymentid = payment, emdpaidamount = 5000, organizationid = org, paymentdate = "2024-05-02T00:00:00", description = "EMD", refno = "DD-1" } } }
                }
            });
            // max() takes the journal just posted, since any journal naming this payment id as
            // refid shares the value.
            long emd = await IdAsync("select max(journalid) from galmeliotransact_journals where refid = @r", ("r", payment.ToString()));
            long refunded = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Refunded', @s, 1) returning stageid", ("s", await StageStatusAsync(9)));

            // Moved to the refunding stage twice: the EMD is posted back once, and the EMD journal stays as it was.
            for (int i = 0; i < 2; i++)
                Assert.Equal("Last stage change date updated successfully", (string)(await _host.PostAsync("/field/" + Galmelio.Transact.Actions.TendersFlowStageChange + "?event=changed", new { versionguid = tenderGuid, oldId = 0, newId = refunded }))["Message"]);

            // Refundable's debits are summed over every journal of this payment and organization.
            // The EMD journal only credits Refundable, so one reversing journal gives 5000 and a
            // second would give 10000.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select sum(e.debit) from galmeliotransact_journalentries e join galmeliotransact_journals j on j.journalid = e.journalid where j.refid = @r and j.contactid = @o and e.ledgerid = @l",
                ("r", payment.ToString()), ("o", org), ("l", refundable))));
            // The EMD journal's credit to Refundable must still be 5000 after both refunds.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", emd), ("l", refundable))));
        }

        [Fact]
        public async Task TenderPayments_post_the_emd_paid_and_received_back_between_the_organizations_ledger_and_refundable()
        {
            var (group, refundable) = await RefundableAsync();
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Tender Org', 1, 1) returning contactid");
            long own = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Tender Org', @g, @c, 1, 1) returning ledgerid", ("g", group), ("c", org));
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, tenantid) values ('Bridge works', @o, 5000, 1) returning tenderid", ("o", org));

            // Inserts a tender payment of the given amount and posts the given provider over it as
            // a new save. It checks the envelope names that payment as the key and returns the
            // newest journal whose refid is the payment's id. org and tender are captured, so
            // reassigning them later changes what this function posts.
            async Task<long> PostAsync(Type provider, decimal amount)
            {
                long payment = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdpaidamount, organizationid, paymentdate, description, refno, tenantid) values (@t, @m, @o, '2024-05-02', 'EMD', 'DD-1', 1) returning tenderpaymentid", ("t", tender), ("m", amount), ("o", org));
                var result = await _host.PostAsync("/form/" + provider.FullName, new
                {
                    requestObject = new
                    {
                        RequestObj = new { tenderpaymentid = 0 },
                        DocParameters = new[] { new { DocType = "galmeliotransact_tenderpayments", Parameters = new { tenderpaymentid = payment, emdpaidamount = amount, organizationid = org, paymentdate = "2024-05-02T00:00:00", description = "EMD", refno = "DD-1" } } }
                    }
                });
                Assert.Equal("Sucess", (string)result["Message"]);
                Assert.Equal(payment, (long)result["Result"]["PkValue"]);
                // Another document's journal may name the same refid (a loan's id): the one just posted is the latest.
                return await IdAsync("select max(journalid) from galmeliotransact_journals where refid = @r", ("r", payment.ToString()));
            }

            // Paying posts 5000 out.
            long paid = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersPaymentActionProvider), 5000);
            // The receivable provider is given -5000, the EMD received back.
            long received = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersReceivablePaymentActionProvider), -5000);

            // Paying credits Refundable and debits the organization's ledger by 5000.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", paid), ("l", refundable))));
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", paid), ("l", own))));
            // Receiving back does the reverse with the same 5000, though the amount posted was
            // negative.
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", received), ("l", refundable))));
            Assert.Equal(5000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", received), ("l", own))));

            // The EMD of an organization without a ledger, with no "Sundry Creditors" group and no series of the ledger-groups app:
            // the group is made, the organization's ledger in it, and the EMD posted to that ledger.
            await SqlAsync("update galmeliotransact_ledgergroups set groupname = 'Sundry Creditors (earlier)' where groupname = 'Sundry Creditors'");
            // The ledger-groups app's series are detached, so the app has no series of its own for
            // the group the action makes.
            long groupsApp = await AppAsync("Galmelio_Extension_Transact_LedgerGroups_App_LedgerGroups", "galmeliotransact_ledgergroups");
            await SqlAsync("update unibase_series set installedappid = null where installedappid = @a", ("a", groupsApp));
            // org and tender are reassigned, so the local PostAsync now posts for this
            // organization, which has no ledger yet.
            org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Delta Infra', 1, 1) returning contactid");
            tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, tenantid) values ('Port road', @o, 3000, 1) returning tenderid", ("o", org));

            long delta = await PostAsync(typeof(Galmelio.CRM.Contacts.ActionProviders.TendersPaymentActionProvider), 3000);

            // The new group is found by its exact name; the earlier group with that name was
            // renamed above.
            long creditors = await IdAsync("select ledgergroupid from galmeliotransact_ledgergroups where groupname = 'Sundry Creditors'");
            // The made ledger is expected to bear the organization's name, shortcode "RCR" and the
            // new group.
            long deltaLedger = await IdAsync("select ledgerid from galmeliotransact_ledgers where contactid = @o and ledgername = 'Delta Infra' and shortcode = 'RCR' and ledgergroupid = @g", ("o", org), ("g", creditors));
            // The EMD of 3000 is credited to Refundable and debited to the made ledger.
            Assert.Equal(3000m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", delta), ("l", refundable))));
            Assert.Equal(3000m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", delta), ("l", deltaLedger))));
        }

        [Fact]
        public async Task TenderPayments_saved_again_keep_the_number_of_their_voucher()
        {
            // Only the group is needed here; the Refundable ledger is not checked.
            var (group, _) = await RefundableAsync();
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Canal Org', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Canal Org', @g, @c, 1, 1)", ("g", group), ("c", org));
            long tender = await IdAsync("insert into galmeliocrm_tenders (tendername, organizationid, emdamount, tenantid) values ('Canal works', @o, 5000, 1) returning tenderid", ("o", org));
            // The vouchers app numbers the vouchers from its series.
            await AppAsync("Galmelio_Extension_Transact_Vouchers_App_Vouchers");
            // A series prefixed "TV-" is tied to the vouchers app and its app key. coalesce gives
            // appkeyid 0 where the app has none.
            await SqlAsync("insert into unibase_series (seriesname, prefix, appkeyid, installedappid, tenantid) select 'Tender vouchers', 'TV-', coalesce(appkeyid, 0), installedappid, 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_Vouchers_App_Vouchers'");

            // The same check runs for the paying provider with 4000 and for the receivable one
            // with -4000.
            foreach (var (provider, amount) in new[] { (typeof(Galmelio.CRM.Contacts.ActionProviders.TendersPaymentActionProvider), 4000m), (typeof(Galmelio.CRM.Contacts.ActionProviders.TendersReceivablePaymentActionProvider), -4000m) })
            {
                // Each provider gets its own tender payment row.
                long payment = await IdAsync("insert into galmeliotransact_tenderpayments (tenderid, emdpaidamount, organizationid, paymentdate, description, refno, tenantid) values (@t, @m, @o, '2024-05-02', 'EMD', 'DD-7', 1) returning tenderpaymentid", ("t", tender), ("m", amount), ("o", org));
                // Posts the provider with the given form key, 0 for a new save or the payment's id
                // for a re-save, and the given amount. It returns the newest journal of the
                // payment as "id|number".
                async Task<string> SaveAsync(long key, decimal paid)
                {
                    var result = await _host.PostAsync("/form/" + provider.FullName, new
                    {
                        requestObject = new
                        {
                            RequestObj = new { tenderpaymentid = key },
                            DocParameters = new[] { new { DocType = "galmeliotransact_tenderpayments", Parameters = new { tenderpaymentid = payment, emdpaidamount = paid, organizationid = org, paymentdate = "2024-05-02T00:00:00", description = "EMD", refno = "DD-7" } } }
                        }
                    });
                    Assert.Equal("Sucess", (string)result["Message"]);
                    return (string)await SqlAsync("select journalid || '|' || journalno from galmeliotransact_journals where journalid = (select max(journalid) from galmeliotransact_journals where refid = @r)", ("r", payment.ToString()));
                }

                var saved = await SaveAsync(0, amount);
                // The first save must give the voucher a number. The re-save below sends the
                // payment's id as key and 1.25 times the amount, 5000 for 4000 and -5000 for
                // -4000, yet the newest journal's id and number must stay the same.
                Assert.NotEqual("", saved.Split('|')[1]);
                // Saved again, its voucher is the same and keeps its number.
                Assert.Equal(saved, await SaveAsync(payment, amount * 1.25m));
            }
        }

        [Fact]
        public async Task SapPayment_of_a_saved_credit_note_builds_the_upi_payment_that_settles_it()
        {
            // A series named "Payment" with prefix "PAY-" is made if none exists. The payment
            // built below must take its number from it.
            await SqlAsync("insert into unibase_series (seriesname, prefix, tenantid) select 'Payment', 'PAY-', 1 where not exists (select 1 from unibase_series where seriesname = 'Payment')");
            // Saves a credit note of 120.50 through the invoices tests' helper, with a number
            // prefix made unique by NewId. The saved envelope, the invoice with its organization,
            // and the account are kept.
            var (saved, invoice, _, _, _, account) = await InvoicesTests.CreditNoteAsync(_host, 120.50m, "CN" + NewId() + "/");
            // Obj holds journalid as a string, so it is parsed.
            long note = long.Parse((string)saved["Result"]["Obj"]["journalid"]);
            // The credit note's own allocation is the due the built payment has to point at.
            long due = await IdAsync("select journalallocid from galmeliotransact_journalallocs where journalid = @j", ("j", note));
            // The integration body's keys are sent exactly as written, spaces included. Its dates
            // are day-month-year text. Credit_Note is a JSON string naming the note by its saved
            // journal number, with an adjusted amount of 120.50.
            var body = new Newtonsoft.Json.Linq.JObject
            {
                ["isintegration"] = true, ["SAP_Payment_Txn_No"] = "TXN-1", ["SAP_Payment_Date "] = "03-05-2024", ["SAP_Payment Document_Number"] = "SAPDOC-" + Guid.NewGuid(),
                ["SAP_Payment_Document_Date"] = "02-05-2024", ["Status"] = "Paid",
                ["Credit_Note"] = "[{\"Credit_Note_No\":\"" + saved["Result"]["Obj"]["journalno"] + "\",\"Credit_Note_Issue_Date\":\"10-05-2024\",\"CSreferenceNumber\":\"CS-1\",\"Adjusted_Amount\":120.50}]"
            };

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.SAP_Payment, new { requestObject = body });

            // The built payment comes back under Obj and is read from there.
            var payment = result["Result"]["Obj"];
            Assert.Equal("Sucess", (string)result["Message"]);
            // The built payment must name the note's organization as contactid, the account as
            // secondledgerid, and a number starting with "PAY-".
            Assert.Equal(invoice.Org, (long)payment["contactid"]);
            Assert.Equal(account, (long)payment["secondledgerid"]);
            Assert.StartsWith("PAY-", (string)payment["journalno"]);
            // There must be one payment entry of 120.50, and one due that points at the note's
            // allocation with a debit of 120.50.
            Assert.Equal(120.50m, (decimal)payment["PaymentEntries"][0]["PaymentAmount"]);
            Assert.Equal(due, (long)payment["Dues"][0]["RefAllocId"]);
            Assert.Equal(120.50m, (decimal)payment["Dues"][0]["Debit"]);
            // The organization's credit notes must still include this note, listed exactly once.
            var notes = (JArray)(await _host.GetAsync($"/select/galmelio/transact/invoices/getcreditnotesbycontactid?contactid={invoice.Org}"))["Result"];
            Assert.Single(notes, n => (long)n["InvoiceId"] == note);
        }

        /// <summary>A receipt as the payment form saves it (its journal and payment rows), from the organization's ledger to a bank.</summary>
        private static async Task<(long Org, long Party, long Bank, long Type, long Journal)> SavedReceiptAsync(decimal amount)
        {
            long org = await IdAsync("insert into galmeliocrm_contacts (contactname, statusid, tenantid) values ('Receipt Org', 1, 1) returning contactid");
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            long party = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Receipt Org', @g, @o, 1, 1) returning ledgerid", ("g", group), ("o", org));
            long bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values ('Bank', @g, 1, 1) returning ledgerid", ("g", group));
            long type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Receipts', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, firstledgerid, secondledgerid, statusid, tenantid) values ('2024-05-02', @t, 'RCT-S1', @m, @o, @p, @b, 1, 1) returning journalid",
                ("t", type), ("m", amount), ("o", org), ("p", party), ("b", bank));
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymenttypeid, paymentmodeid, paymentamount, statusid, tenantid) values (@j, @o, 1, 1, @m, 1, 1)", ("j", journal), ("o", org), ("m", amount));
            return (org, party, bank, type, journal);
        }

        /// <summary>
        /// Builds the two DocParameters a payment form passes after saving. The first is the
        /// journal with the receipt's ledgers and the given amount. The second is the payment keyed
        /// by the journal id, as both __Id and paymentid. Callers pass the same amount they post in
        /// PaymentEntries.
        /// </summary>
        private static object[] SavedDocuments((long Org, long Party, long Bank, long Type, long Journal) r, decimal amount) => new object[]
        {
            new { DocType = "galmeliotransact_journals", Parameters = new { journalid = r.Journal, journalno = "RCT-S1", journaldate = "2024-05-02T00:00:00", journaltypeid = r.Type, totalamount = amount, contactid = r.Org, firstledgerid = r.Party, secondledgerid = r.Bank, installedappid = 0 } },
            new { DocType = "galmeliotransact_payments", Parameters = new { __Id = r.Journal, paymentid = r.Journal, paymentmodeid = 1, paymenttypeid = 1, notes = "Received" } }
        };

        /// <summary>An invoice of the amount to the receipt's party, and its due (a type-1 allocation).</summary>
        private static async Task<long> DueAsync((long Org, long Party, long Bank, long Type, long Journal) r, decimal amount)
        {
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, statusid, tenantid) values ('2024-04-01', @t, 'INV-S1', @m, @o, 1, 1) returning journalid", ("t", r.Type), ("m", amount), ("o", r.Org));
            return await IdAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, ledgerid, debit, refno, tenantid) values (1, @i, @p, @m, 'INV-S1', 1) returning journalallocid", ("i", invoice), ("p", r.Party), ("m", amount));
        }

        [Fact]
        public async Task PaymentAction_posts_the_receipt_from_the_bank_to_the_party_with_its_allocation_to_the_invoice()
        {
            var r = await SavedReceiptAsync(100);
            long due = await DueAsync(r, 100);

            // PaymentEntries and Dues are JSON strings. They hold one bank line of 100 and one
            // type-2 allocation crediting the due 100, and isNew "true" marks a first save.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.Payments, new
            {
                requestObject = new
                {
                    RequestObj = new
                    {
                        isNew = "true", Wallets = "",
                        PaymentEntries = "[{\"JournalEntryId\":0,\"LedgerId\":" + r.Bank + ",\"PaymentAmount\":100,\"PaymentModeId\":1,\"RefNo\":\"R-1\"}]",
                        Dues = "[{\"JournalAllocId\":0,\"RefAllocId\":" + due + ",\"Credit\":100,\"AllocType\":2,\"AllocTypeId\":2}]"
                    },
                    DocParameters = SavedDocuments(r, 100)
                }
            });

            Assert.Equal("Success.", (string)result["Message"]);
            // The bank ledger is debited 100 and the party's ledger credited 100 on the receipt's
            // own journal.
            Assert.Equal(100m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", r.Journal), ("l", r.Bank))));
            Assert.Equal(100m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", r.Journal), ("l", r.Party))));
            // The action writes exactly one allocation: type 2 against the due, with credit 100 at
            // four decimals.
            Assert.Equal($"2|{due}|100.0000", (string)await SqlAsync("select alloctypeid || '|' || refallocid || '|' || credit from galmeliotransact_journalallocs where journalid = @j", ("j", r.Journal)));
        }

        [Fact]
        public async Task PaymentAction_refuses_a_receipt_to_an_invoice_already_fully_adjusted()
        {
            var r = await SavedReceiptAsync(100);
            long due = await DueAsync(r, 100);
            // The due is marked fully adjusted before the receipt tries to pay it.
            await SqlAsync("update galmeliotransact_journalallocs set adjustedamount = 100 where journalallocid = @d", ("d", due));

            // Same body as the test above, posted with false as the last argument since the action
            // is expected to refuse it.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.Payments, new
            {
                requestObject = new
                {
                    RequestObj = new
                    {
                        isNew = "true", Wallets = "",
                        PaymentEntries = "[{\"JournalEntryId\":0,\"LedgerId\":" + r.Bank + ",\"PaymentAmount\":100,\"PaymentModeId\":1}]",
                        Dues = "[{\"JournalAllocId\":0,\"RefAllocId\":" + due + ",\"Credit\":100,\"AllocType\":2,\"AllocTypeId\":2}]"
                    },
                    DocParameters = SavedDocuments(r, 100)
                }
            }, null, false);

            Assert.Equal("417", (string)result["Code"]);
            // The message quotes the due's refno and its amounts at four decimals: 100.0000 to be
            // paid, of which 100.0000 is already adjusted.
            Assert.Equal("Invalid payment. Amount to be paid for INV-S1 is 100.0000, and 100.0000 is already adjusted", (string)result["Message"]);
            // The refusal leaves the receipt's journal with no allocation at all.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_journalallocs where journalid = @j", ("j", r.Journal)));
        }

        [Fact]
        public async Task PaymentAction_takes_a_second_part_payment_of_an_invoice_and_refuses_one_beyond_its_balance()
        {
            // A receipt of 400 against a due of 1000, so more than one part payment fits.
            var r = await SavedReceiptAsync(400);
            long due = await DueAsync(r, 1000);
            // The invoice and the receipts approved (the journals whose allocations count as paid), the invoice with its ledgers.
            await SqlAsync("update galmeliotransact_journals set journalstatusid = 2, firstledgerid = @p, secondledgerid = @b where journalid = @r or journalid = (select journalid from galmeliotransact_journalallocs where journalallocid = @d)",
                ("p", r.Party), ("b", r.Bank), ("r", r.Journal), ("d", due));
            // Each further receipt gets its own approved journal (status 2) and payment row, then
            // pays the same due through PayAsync.
            async Task<JToken> ReceiptAsync(decimal amount)
            {
                long journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, contactid, firstledgerid, secondledgerid, journalstatusid, statusid, tenantid) values ('2024-05-02', @t, 'RCT-S1', @m, @o, @p, @b, 2, 1, 1) returning journalid",
                    ("t", r.Type), ("m", amount), ("o", r.Org), ("p", r.Party), ("b", r.Bank));
                await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymenttypeid, paymentmodeid, paymentamount, statusid, tenantid) values (@j, @o, 1, 1, @m, 1, 1)", ("j", journal), ("o", r.Org), ("m", amount));
                return await PayAsync((r.Org, r.Party, r.Bank, r.Type, journal), amount);
            }
            // Posts one bank line and one type-2 allocation to the due, both of the given amount,
            // together with the receipt's documents. The false last argument lets a refusal come
            // back as the result.
            Task<JToken> PayAsync((long Org, long Party, long Bank, long Type, long Journal) receipt, decimal amount) => _host.PostAsync("/form/" + Galmelio.Transact.Actions.Payments, new
            {
                requestObject = new
                {
                    RequestObj = new
                    {
                        isNew = "true", Wallets = "",
                        PaymentEntries = "[{\"JournalEntryId\":0,\"LedgerId\":" + receipt.Bank + ",\"PaymentAmount\":" + amount + ",\"PaymentModeId\":1}]",
                        Dues = "[{\"JournalAllocId\":0,\"RefAllocId\":" + due + ",\"Credit\":" + amount + ",\"AllocType\":2,\"AllocTypeId\":2}]"
                    },
                    DocParameters = SavedDocuments(receipt, amount)
                }
            }, null, false);
            // Reads the due's running adjusted amount.
            const string adjusted = "select adjustedamount from galmeliotransact_journalallocs where journalallocid = @d";

            // 400 of the invoice's 1000, then 300 more: the due reads what was paid to it.
            Assert.Equal("Success.", (string)(await PayAsync(r, 400))["Message"]);
            // After the first receipt, 400 of 1000 is adjusted.
            Assert.Equal(400m, Convert.ToDecimal(await SqlAsync(adjusted, ("d", due))));
            Assert.Equal("Success.", (string)(await ReceiptAsync(300))["Message"]);
            // The second receipt adds 300: 400 + 300 = 700.
            Assert.Equal(700m, Convert.ToDecimal(await SqlAsync(adjusted, ("d", due))));

            // 400 more is beyond the 300 left: refused, nothing allocated.
            var over = await ReceiptAsync(400);
            // Only 1000 - 700 = 300 is left, which is less than 400, so the third receipt is
            // refused with code 417.
            Assert.Equal("417", (string)over["Code"]);
            Assert.Equal("Invalid payment. Amount to be paid for INV-S1 is 1000.0000, and 700.0000 is already adjusted", (string)over["Message"]);
            // The credits allocated to the due still sum to 700 = 400 + 300, so the refused
            // receipt left no allocation.
            Assert.Equal(700m, Convert.ToDecimal(await SqlAsync("select sum(credit) from galmeliotransact_journalallocs where refallocid = @d", ("d", due))));
        }

        [Fact]
        public async Task The_receipt_form_gives_PaymentAction_the_journal_it_saved_beside_the_payment_new_and_saved_again()
        {
            // Only the organization, ledgers and journal type of this helper are used. The form
            // save below makes its own journal, so the helper's journal is never touched.
            var r = await SavedReceiptAsync(0);
            // A due of 5000, large enough for both saves.
            long due = await DueAsync(r, 5000);
            // The receipt form: the payment under its journal, with PaymentActionProvider as its action.
            var form = "Receipt " + Guid.NewGuid();
            // Registers a form that saves payments under the journals parent table and attaches
            // PaymentActionProvider as its action. A save through /forms/{form}/save then runs
            // that action with the journal the form saved.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, parenttablename, parentpkcolumn, tenantid) values (@f, 'galmeliotransact_payments', 'paymentid', 'galmeliotransact_journals', 'journalid', 1); " +
                "insert into unibase_formactions (formactionname, controllerclass, formid) select 'Payments', 'Galmelio.Transact.Payments.ActionProviders.PaymentActionProvider', formid from unibase_forms where uniquename = @f", ("f", form));
            // The body is flat form data. An id of 0 makes isNew "true" for the first save, and
            // any other id makes it "false". entry is the id of the bank journal entry to update,
            // and dues is the allocation JSON.
            object Receipt(long id, decimal amount, long entry, string dues) => new
            {
                paymentid = id, journaldate = "2024-05-10", journaltypeid = r.Type, contactid = r.Org, firstledgerid = r.Party, secondledgerid = r.Bank, totalamount = amount,
                paymenttypeid = 1, paymentmodeid = 1, notes = "Part payment", isNew = id == 0 ? "true" : "false", Wallets = "", Dues = dues,
                PaymentEntries = "[{\"JournalEntryId\":" + entry + ",\"LedgerId\":" + r.Bank + ",\"PaymentAmount\":" + amount + ",\"PaymentModeId\":1}]"
            };
            // Entries are aggregated by ledger id, and allocations by type below, so each result
            // can be compared as one fixed string.
            const string entries = "select string_agg(ledgerid || ':' || debit || ':' || credit, ',' order by ledgerid) from galmeliotransact_journalentries where journalid = @j";
            const string allocations = "select string_agg(alloctypeid || ':' || refallocid || ':' || credit, ',' order by alloctypeid) from galmeliotransact_journalallocs where journalid = @j";

            // The first save is 600: 400 allocated to the due as type 2 and 200 as a type-3
            // allocation with no reference. The save returns the new key in Result.
            long receipt = (long)(await _host.PostAsync($"/forms/{form}/save", Receipt(0, 600, 0,
                "[{\"RefAllocId\":" + due + ",\"Credit\":400,\"AllocType\":2,\"AllocTypeId\":2},{\"RefAllocId\":0,\"Credit\":200,\"AllocType\":3,\"AllocTypeId\":3}]")))["Result"];

            // The party's ledger is credited 600 and the bank debited 600. The party's ledger was
            // created first, so its lower id lists first.
            Assert.Equal($"{r.Party}:0.0000:600.0000,{r.Bank}:600.0000:0.0000", (string)await SqlAsync(entries, ("j", receipt)));
            Assert.Equal($"2:{due}:400.0000,3:0:200.0000", (string)await SqlAsync(allocations, ("j", receipt)));

            // Saved again under its key with 300: its entries and its allocation to the due are the ones of 300.
            long bankEntry = await IdAsync("select journalentryid from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", receipt), ("l", r.Bank));
            // The re-save sends the bank entry's id so that entry is updated, and sends only the
            // due allocation of 300.
            await _host.PostAsync($"/forms/{form}/save", Receipt(receipt, 300, bankEntry, "[{\"RefAllocId\":" + due + ",\"Credit\":300,\"AllocType\":2,\"AllocTypeId\":2}]"));

            Assert.Equal($"{r.Party}:0.0000:300.0000,{r.Bank}:300.0000:0.0000", (string)await SqlAsync(entries, ("j", receipt)));
            // Both entries now read 300, and the due's allocation is 300. The type-3 allocation of
            // 200, not sent again, is kept.
            Assert.Equal($"2:{due}:300.0000,3:0:200.0000", (string)await SqlAsync(allocations, ("j", receipt)));
        }

        [Fact]
        public async Task VlogPayment_posts_the_receipt_of_an_order_adjustment_and_moves_the_adjustment_to_its_apps_rejected_stage()
        {
            // A saved receipt of 300 for the organization the adjustment belongs to.
            var r = await SavedReceiptAsync(300);
            long app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "Adjustments " + Guid.NewGuid()));
            // The adjustments app's only stage has status 5, and the action is expected to move
            // the adjustment there.
            long stage = await IdAsync("insert into unibase_stages (stagename, installedappid, stagestatusid, tenantid) values ('Settled', @a, @s, 1) returning stageid", ("a", app), ("s", await StageStatusAsync(5)));
            long adjustment = await IdAsync("insert into galmeliotransact_orderadjustment (organizationid, totalamount, tenantid) values (@o, 300, 1) returning orderadjustmentid", ("o", r.Org));

            // RequestObj carries the adjustment and its app id, one bank payment line of 300, and
            // empty Dues.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.VlogPayment, new
            {
                requestObject = new
                {
                    RequestObj = new
                    {
                        isNew = "true", orderadjustmentid = adjustment, adj_installedappid = app, Wallets = "", Dues = "",
                        PaymentEntries = "[{\"JournalEntryId\":0,\"LedgerId\":" + r.Bank + ",\"PaymentAmount\":300,\"PaymentModeId\":1}]"
                    },
                    DocParameters = SavedDocuments(r, 300)
                }
            });

            Assert.Equal("Success.", (string)result["Message"]);
            // As with a plain receipt, the bank is debited 300 and the party's ledger credited 300
            // on the receipt's journal.
            Assert.Equal(300m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", r.Journal), ("l", r.Bank))));
            Assert.Equal(300m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", r.Journal), ("l", r.Party))));
            // The adjustment row now holds the app's status-5 stage and the app id taken from
            // adj_installedappid.
            Assert.Equal($"{stage}|{app}", (string)await SqlAsync("select stageid || '|' || installedappid from galmeliotransact_orderadjustment where orderadjustmentid = @a", ("a", adjustment)));
        }

        [Fact]
        public async Task UpdatePaymentStatus_writes_the_gateways_callback_onto_its_payment_and_saves_the_receipt_of_its_invoices_through_the_receipt_form()
        {
            // Payment mode 3's receipt journal type is read below, so the payment modes and
            // invoice types are refreshed first.
            await _host.PostAsync("/action/galmelio/transact/payments/refreshpaymentmodes");
            await _host.PostAsync("/action/galmelio/transact/invoices/refreshinvoicetypes");
            long branch = await IdAsync("insert into galmeliocrm_contactaddress (addressname, versionguid) values ('Gateway branch', @g) returning contactaddressid", ("g", Guid.NewGuid().ToString()));
            // The payer's default branch is the address just made. The callback is posted as this
            // payer, and the receipt is expected in this branch.
            long payer = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, installedappid, statusid, tenantid) values ('Paying Org', @b, 1, 1, 1) returning contactid", ("b", branch));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", payer));
            long type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            long group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Sundry Debtors', @t, 1) returning ledgergroupid", ("t", type));
            // The payer's ledger in a new Sundry Debtors group.
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values ('Paying Org', @g, @o, 1, 1)", ("g", group), ("o", payer));
            long bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, statusid, tenantid) values ('Gateway Bank', 1, 1) returning ledgerid");
            // The receipts app, its series and the receipt form; the default series of an online receipt in the payer's branch.
            long receipts = await AppAsync("Galmelio_Extension_Transact_Receipts_App_Receipts");
            // The receipt create form is registered only if absent, bound to the receipts app.
            await SqlAsync("insert into unibase_forms (uniquename, tablename, pkcolumn, forminstalledappid, tenantid) select @u, 'galmeliotransact_journals', 'journalid', @a, 1 where not exists (select 1 from unibase_forms where uniquename = @u)",
                ("u", "Galmelio_Extension_Transact_Receipt_App_Receipt_CreateForm"), ("a", receipts));
            // An active series prefixed "RCT/" carrying the receipts app's app key, or 0 where
            // there is none.
            long series = await IdAsync("insert into unibase_series (seriesname, prefix, appkeyid, isactive, tenantid) select @n, 'RCT/', coalesce(appkeyid, 0), 1, 1 from unibase_installedapps where installedappid = @a returning seriesid", ("n", "Online " + Guid.NewGuid()), ("a", receipts));
            // The receipt journal type of payment mode 3.
            long online = await IdAsync("select receiptjournaltypeid from galmeliotransact_paymentmodes where paymentmodeid = 3");
            // Two payment-series rows for mode 3 in the payer's branch, both to the gateway bank.
            // One has mode 3's receipt journal type and the other journal type 6.
            await SqlAsync("insert into galmeliotransact_paymentseries (seriesid, ledgerid, journaltypeid, paymentmodeid, branchid, tenantid) values (@s, @l, @t, 3, @b, 1), (@s, @l, 6, 3, @b, 1)", ("s", series), ("l", bank), ("t", online), ("b", branch));
            // The invoice the gateway's payment pays: its journal in the branch and its due.
            long invoice = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, contactid, branchid, statusid, tenantid) values ('2024-05-01', 'INV-G1', 500, @o, @b, 1, 1) returning journalid", ("o", payer), ("b", branch));
            // The invoice row shares the journal's id and has nothing paid yet.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, invoicetypeid, organizationid, assessableamount, paidamount, tenantid) values (@i, 1, @o, 500, 0, 1)", ("i", invoice), ("o", payer));
            // The invoice's due: a type-1 allocation of 500.
            await IdAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, debit, refno, tenantid) values (1, @i, 500, 'INV-G1', 1) returning journalallocid", ("i", invoice));
            var reference = "RID-" + Guid.NewGuid();
            var guid = Guid.NewGuid().ToString();
            // The gateway payment is found by its unique reference id. Its version guid is the
            // refid the receipt's journal is expected to carry.
            long gateway = await IdAsync("insert into galmeliotransact_sprlpayments (referenceid, paymentamount, installedappid, versionguid, tenantid) values (@r, 500, 0, @g, 1) returning sprlpaymentid", ("r", reference), ("g", guid));
            // The item row ties the gateway payment to the invoice it pays.
            await SqlAsync("insert into galmeliotransact_sprlpaymentitems (sprlpaymentid, invoiceid, tenantid) values (@s, @i, 1)", ("s", gateway), ("i", invoice));

            // The callback's short keys are posted as the payer, with a success remark.
            var result = await _host.PostAsync("/action/galmelio/transact/payments/updatepaymentstatus", new
            {
                RID = reference, RMK = "success", PMD = "UPI", CNY = "INR", TRN = "T-77", TYP = "PG", BRN = "123456", CID = "42", STC = "200", VER = "1.5", TET = "2024-05-03 10:00:00"
            }, payer);

            Assert.Equal("Ok", (string)result["Status"]);
            // The success remark gives paymentstatusid 1. The assertion maps each key to a column:
            // PMD to paymentmode, BRN to referencenumber, CID to corporateid, CNY to currencytype,
            // STC to paymentstatuscode, TET to transactiondatetime, TRN to transactionid, VER to
            // gatewayversion at four decimals, and TYP to gatewaytype.
            Assert.Equal("1|UPI|123456|42|INR|200|2024-05-03 10:00|T-77|1.5000|PG", (string)await SqlAsync("select paymentstatusid || '|' || paymentmode || '|' || referencenumber || '|' || corporateid || '|' || currencytype || '|' || paymentstatuscode || '|' || to_char(transactiondatetime, 'YYYY-MM-DD HH24:MI') || '|' || transactionid || '|' || gatewayversion || '|' || gatewaytype from galmeliotransact_sprlpayments where sprlpaymentid = @s", ("s", gateway)));
            // The receipt of the paid invoice, saved through the receipt form: an online receipt of the default series in the branch, of the gateway's transaction date.
            Assert.Equal($"{series}|3|{branch}|2024-05-03 10:00|{receipts}", (string)await SqlAsync("select seriesid || '|' || paymentmodeid || '|' || branchid || '|' || to_char(refdate, 'YYYY-MM-DD HH24:MI') || '|' || installedappid from galmeliotransact_journals where refid = @g", ("g", guid)));
        }
    }
}
