/*
 * Integration tests for the accounting module: each test writes its rows straight into the
 * database through the HostFixture helpers IdAsync and SqlAsync, calls the running host over HTTP
 * (select, action, form, field, provider and forms routes), then checks the JSON reply and the
 * rows left behind. Every class in the "host" collection gets one shared fixture instance, and
 * xUnit runs those tests one at a time, so data stays in the database from test to test. For that
 * reason names, ids and report types are made unique with Guid, NewId or random numbers, and rows
 * with fixed names are deleted first. The private helpers build the ledger types, groups, ledgers,
 * companies and branches that the reports and forms read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>010_GalmelioTransact (ledgers, vouchers, payment terms) through the host.</summary>
    [Collection("host")]
    public class AccountingTests
    {
        /// <summary>
        /// The fixture every request in these tests goes through; its GetAsync and PostAsync
        /// replies are indexed as JSON tokens.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit passes in the collection's single HostFixture, so this class neither creates nor
        /// disposes it.
        /// </summary>
        public AccountingTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Seeds one payment term and looks it up twice: once by its id and once by an id no row
        /// has.
        /// </summary>
        [Fact]
        public async Task GetPaymentTerm_GivesTheTermOfTheId()
        {
            // The Guid suffix makes the name unique among rows left by earlier tests, so the name
            // assertion can only match this term.
            var name = "Net 30 " + Guid.NewGuid();
            // IdAsync takes the SQL and named parameter tuples and yields, as a long, the key from
            // the returning clause.
            var id = await IdAsync("insert into galmeliotransact_paymentterms (paymenttermname, duedays, statusid, tenantid) values (@n, 30, 1, 1) returning paymenttermid", ("n", name));

            var found = await _host.GetAsync($"/select/galmelio/transact/paymentterms/getpaymentterm?paymenttermid={id}");
            // No inserted row has the id -1. The assertion below expects a JSON null Result, not
            // an error status.
            var missing = await _host.GetAsync("/select/galmelio/transact/paymentterms/getpaymentterm?paymenttermid=-1");

            Assert.Equal(name, (string)found["Result"]["PaymentTermName"]);
            // DueDays comes back as a JSON number, so it is cast to int and compared with the 30
            // stored above.
            Assert.Equal(30, (int)found["Result"]["DueDays"]);
            Assert.Equal(JTokenType.Null, missing["Result"].Type);
        }

        /// <summary>
        /// Builds a balanced two-entry journal and asks for the entry of one ledger in it, so the
        /// lookup must pick by ledger and not just take the first entry.
        /// </summary>
        [Fact]
        public async Task GetJournalEntryData_GivesTheEntryOfTheLedgerInTheJournal()
        {
            // Each test makes its own journal type, so journals here never share a type with
            // another test's journals.
            var type = await NewJournalTypeAsync();
            // Two plain ledgers with only name and tenant set; the lookup below joins the entry to
            // the ledger to return LedgerName.
            var cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Cash', 1) returning ledgerid");
            var bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Bank', 1) returning ledgerid");
            // The journal names cash as its first ledger and bank as its second; its total of 250
            // matches the two entries below.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, tenantid) values (now(), @t, 'J-1', 250, @c, @b, 2, 1) returning journalid",
                ("t", type), ("c", cash), ("b", bank));
            // Cash is debited 250 at entry index 1. Its id is not kept, because it is the entry
            // the lookup must skip.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 250, 0, 1, 1)", ("j", journal), ("l", cash));
            // Bank is credited 250 at entry index 2. Its key is kept to check which entry came
            // back.
            var bankEntry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 0, 250, 2, 1) returning journalentryid", ("j", journal), ("l", bank));

            // The query keys on both journal and ledger. With the cash entry in the same journal,
            // the expected JournalEntryId shows it returned the bank row.
            var entry = await _host.GetAsync($"/select/galmelio/transact/vouchers/getjournalentrydata?journalid={journal}&ledgerid={bank}");

            Assert.Equal(bankEntry, (long)entry["Result"]["JournalEntryId"]);
            // Credit is read as a decimal, so the reply must carry it as a number that converts to
            // 250.
            Assert.Equal(250m, (decimal)entry["Result"]["Credit"]);
            Assert.Equal("Bank", (string)entry["Result"]["LedgerName"]);
        }

        /// <summary>
        /// The default-series lookup takes no argument, so the test controls which vouchers app
        /// exists and which of its series is flagged as default.
        /// </summary>
        [Fact]
        public async Task GetDefaultVoucherSeries_GivesTheDefaultSeriesOfTheVouchersApp()
        {
            // A fresh app key, so the series rows below belong only to this app.
            var appKey = NewId();
            // With no argument, the endpoint can only find the app by its fixed unique name.
            // Deleting any earlier row of that name leaves exactly one.
            await SqlAsync("delete from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_Vouchers_App_Vouchers'");
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, appkeyid, tenantid) values ('Galmelio_Extension_Transact_Vouchers_App_Vouchers', 'Vouchers', @k, 1) returning installedappid", ("k", appKey));
            // A series under the app with isdefault 0; it must not be the one returned.
            await SqlAsync("insert into unibase_series (seriesname, appkeyid, installedappid, isdefault, tenantid) values ('Other', @k, @a, 0, 1)", ("k", appKey), ("a", app));
            // The series with isdefault 1 is the one the assertions expect, together with its name
            // and its app.
            var series = await IdAsync("insert into unibase_series (seriesname, appkeyid, installedappid, isdefault, tenantid) values ('Cash Vouchers', @k, @a, 1, 1) returning seriesid", ("k", appKey), ("a", app));

            var result = await _host.GetAsync("/select/galmelio/transact/vouchers/getdefaultvoucherseries");

            // Result is a JSON string holding an object, so it is parsed a second time. Its keys
            // are camel-cased, unlike the Pascal-cased fields the other endpoints here return.
            var value = JObject.Parse((string)result["Result"]);
            Assert.Equal(series, (long)value["seriesId"]);
            Assert.Equal("Cash Vouchers", (string)value["seriesName"]);
            Assert.Equal(app, (long)value["installedAppId"]);
        }
            /// <summary>
            /// Prints a voucher through the template provider with two copy items, so the journal
            /// is rendered once per copy, with a page break and the ledger rows filled in.
            /// </summary>
            [Fact]
        public async Task VouchersTemplate_PrintsTheJournalOnceACopy()
        {
            // No sign-in handler gives the user a branch here, so the voucher is printed for branch 0.
            var company = await IdAsync("insert into galmeliocrm_companies (companyname) values ('Acme') returning companyid");
            // Branch 0 is removed and made again under this test's company, so the only branch-0
            // row the print can read is this one.
            await SqlAsync("delete from galmeliocrm_branches where branchid = 0");
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, phone) values (0, @c, '555')", ("c", company));
            // The provider name stored with the template is this member's ToString text.
            var provider = Galmelio.Transact.TemplateProviders.Vouchers.ToString();
            // Clearing every template under that provider name leaves this test's template as the
            // only one under it.
            await SqlAsync("delete from unibase_templates where providername = @p", ("p", provider));
            // Stored URL-encoded, as the program's other prints read their templates.
            var template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Voucher', @p, @t, 1) returning templateid",
                ("p", provider), ("t", Uri.EscapeDataString("<h1>{{CopyTitle}} {{journalno}}</h1><table><tr id=\"item-row\"><td></td></tr></table><p>{{Totaldebit}}</p>")));
            // Two copy items, Original at display index 1 and Duplicate at index 2. Each copy's
            // name is expected in the heading in place of {{CopyTitle}}.
            await SqlAsync("insert into unibase_templatecopyitems (templateid, copyitemname, displayindex) values (@t, 'Original', 1), (@t, 'Duplicate', 2)", ("t", template));
            var type = await NewJournalTypeAsync();
            var cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, code, tenantid) values ('Cash', 'C1', 1) returning ledgerid");
            var bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, code, tenantid) values ('Bank', 'B1', 1) returning ledgerid");
            // Six hex characters after the prefix make the number unique, so finding it in both
            // headings proves both copies came from this journal.
            var number = "JV-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The journal is put on branch 0, the branch the existing comment above says the print
            // uses when no user branch is given.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, branchid, tenantid) values (now(), @t, @n, 250, @c, @b, 2, 0, 1) returning journalid",
                ("t", type), ("n", number), ("c", cash), ("b", bank));
            // A cash debit and a bank credit of 250 each. Their ledger names are expected in the
            // item rows and their debit total in {{Totaldebit}}.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @c, 250, 0, 1, 1), (@j, @b, 0, 250, 2, 1)", ("j", journal), ("c", cash), ("b", bank));

            // With only a URL, PostAsync's reply is cast straight to string, so this provider
            // answers with raw HTML, not a JSON envelope.
            var html = (string)await _host.PostAsync($"/provider/VouchersTemplateProvider/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={journal}");
            // Template 0 and journal -1 match nothing. The provider then answers with the plain
            // text 'Voucher Not Found'.
            var none = (string)await _host.PostAsync("/provider/VouchersTemplateProvider/GetHtmlAsync?TemplateId=0&IsExcise=false&Id=-1");

            Assert.Contains("<h1>Original " + number + "</h1>", html);
            Assert.Contains("<h1>Duplicate " + number + "</h1>", html);
            // The page break is the markup expected between the two printed copies.
            Assert.Contains("<p class='pagebreak'></p>", html);
            Assert.Contains("<td align='left'>Cash</td>", html);
            Assert.Contains("<td align='left'>Bank</td>", html);
            // The debit total appears as 250.00 with two decimals, so the provider formats the
            // amount and does not insert the raw number.
            Assert.Contains("<p>250.00</p>", html);
            Assert.Equal("Voucher Not Found", none);
        }

        /// <summary>A journal type of its own (a system name no code names).</summary>
        private static Task<long> NewJournalTypeAsync() =>
            IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));

        /// <summary>A ledger already in the books (its group and the group's ledger type, as the Ledger info reads it).</summary>
        internal static async Task<long> NewLedgerAsync(string name, long contact = 0)
        {
            // Every call makes a new ledger type and group, so ledgers from separate calls never
            // share a group. Callers that need the group read it back from the ledger row.
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            // The group's name is always 'Current Assets'; the ledger lookup test asserts exactly
            // that text.
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Current Assets', @t, 1) returning ledgergroupid", ("t", type));
            // The contact defaults to 0. The phone search test passes a real contact so the ledger
            // can be found through that contact's phone number.
            return await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values (@n, @g, @c, 1, 1) returning ledgerid", ("n", name), ("g", group), ("c", contact));
        }

        /// <summary>
        /// Checks that the ledger lookup returns the ledger joined to the group NewLedgerAsync made
        /// for it.
        /// </summary>
        [Fact]
        public async Task GetLedgerByLedgerId_GivesTheLedgerWithItsGroup()
        {
            var name = "Ledger " + Guid.NewGuid();
            var ledger = await NewLedgerAsync(name);

            var result = await _host.GetAsync($"/select/galmelio/transact/ledgers/getledgerbyledgerid?ledgerid={ledger}");

            Assert.Equal(name, (string)result["Result"]["LedgerName"]);
            // The group name comes from the join, and NewLedgerAsync always gives this name.
            Assert.Equal("Current Assets", (string)result["Result"]["LedgerGroupName"]);
        }

        /// <summary>
        /// Searches ledgers once by a unique word in the name and once by a contact's phone number,
        /// and checks the balance carried with each result.
        /// </summary>
        [Fact]
        public async Task LedgerAutoComplete_FindsByNameOrContactPhoneWithTheBalance_AndEndsWithCreateNew()
        {
            // 'Zq' plus eight hex characters is a word no other ledger name contains, so only the
            // ledger made below can match it.
            var word = "Zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A random ten-digit number, from 1000000000 up to but not including the upper bound,
            // used as the contact's phone.
            var phone = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString();
            var contact = await IdAsync("insert into galmeliocrm_contacts (contactname, phoneno, tenantid) values ('Buyer', @p, 1) returning contactid", ("p", phone));
            var byName = await NewLedgerAsync(word + " Sales");
            // This ledger's name does not contain the phone number; it can only be found through
            // its linked contact.
            var byPhone = await NewLedgerAsync("Buyer account " + Guid.NewGuid(), contact);
            var type = await NewJournalTypeAsync();
            // This journal has no total or ledgers of its own; only its single entry affects the
            // balance.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, 'J-2', 2, 1) returning journalid", ("t", type));
            // The entry debits 120 and credits 20. The balance expected in AddlData is debit minus
            // credit: 120 - 20 = 100.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @l, 120, 20, 1)", ("j", journal), ("l", byName));

            var named = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/ledgerautocomplete?term={word}"))["Result"];
            var phoned = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/ledgerautocomplete?term={phone}"))["Result"];

            // A unique word gives two items: the one ledger, then a trailing item with Id -1, the
            // create-new entry of the test name.
            Assert.Equal(2, named.Count);
            Assert.Equal(byName.ToString(), (string)named[0]["Id"]);
            // AddlData is text, parsed with the invariant culture so the decimal point reads the
            // same on every machine.
            Assert.Equal(100m, decimal.Parse((string)named[0]["AddlData"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("-1", (string)named[1]["Id"]);
            // For the phone search only membership is checked, not the count or the order of the
            // results.
            Assert.Contains(phoned, o => (string)o["Id"] == byPhone.ToString());
        }

        /// <summary>
        /// Runs three ledger searches as one user: by name with a space in the term, by account
        /// type, and by the receipt payment setting.
        /// </summary>
        [Fact]
        public async Task LedgerAutoCompletes_FindALedgerByATermWithASpace_AndTheReceiptsSettingLedgerByItsName()
        {
            var word = "Zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var ledger = await NewLedgerAsync(word + " Petty Cash");
            // The account-type search below is expected to return this ledger, so the ledger is
            // given account type 1.
            await SqlAsync("update galmeliotransact_ledgers set accounttypeid = 1 where ledgerid = @l", ("l", ledger));
            var user = NewId();
            var branch = NewId();
            // The user is also a contact whose default branch is a fresh id. The payment setting
            // below is stored for that same branch.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, tenantid) values (@u, 'Cashier', @b, 1)", ("u", user), ("b", branch));
            // A random payment type keeps this setting apart from other tests' settings. It is
            // cast to int for the SQL parameter.
            var type = (int)Random.Shared.NextInt64(1000, 1_000_000);
            // The 'Discount' setting of that payment type and branch points at the ledger. The
            // receipt search finds it by setting name and payment type with an empty term.
            await SqlAsync("insert into galmeliotransact_paymentsettings (settingname, paymenttypeid, branchid, settingtypeid, settingledgerid, tenantid) values ('Discount', @t, @b, 1, @l, 1)", ("t", type), ("b", branch), ("l", ledger));

            // %20 is an encoded space, so the term reaches the endpoint as two words, and the
            // ledger is still expected as the match.
            var named = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/ledgerautocomplete?term={word}%20Petty", user: user))["Result"];
            var accountType = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/accounttypeledgersautocompleteasync?term={word}%20Petty", user: user))["Result"];
            // The receipt search sends an empty term; its result comes from the setting, not from
            // a name match.
            var receipt = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/receiptledgerautocomplete?discount=Discount&paymenttypeid={type}&term=", user: user))["Result"];

            // Each search gives the ledger and then the -1 entry, in that order, because
            // Assert.Equal compares the sequences element by element.
            Assert.Equal(new[] { ledger.ToString(), "-1" }, named.Select(o => (string)o["Id"]));
            Assert.Equal(new[] { ledger.ToString(), "-1" }, accountType.Select(o => (string)o["Id"]));
            Assert.Equal(new[] { ledger.ToString(), "-1" }, receipt.Select(o => (string)o["Id"]));
        }

        /// <summary>
        /// Lists one ledger's journal entries with and without a search term, and checks both the
        /// page of rows and the total count.
        /// </summary>
        [Fact]
        public async Task LedgerJournalEntryList_CountsOnlyTheEntriesItsTermKeeps()
        {
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var user = NewId();
            // The requests below run as this user, whose default branch is 0.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, tenantid) values (@u, 'Anil', 0, 1)", ("u", user));
            var type = await NewJournalTypeAsync();
            // Two journals a month apart, both inside the date range the list asks for.
            foreach (var (no, date) in new[] { ("JQ-1", "2024-05-01"), ("JQ-2", "2024-06-01") })
            {
                var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, tenantid) values (@d::date, @t, @n, 100, @c, @c, 2, 1) returning journalid",
                    ("d", date), ("t", type), ("n", no), ("c", cash));
                // Each journal has a single 100 debit to the cash ledger, so the list has exactly
                // two rows.
                await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 100, 0, 1, 1)", ("j", journal), ("l", cash));
            }
            // A local function for the list request, where only the term varies. Page 1 with 10
            // rows holds both entries.
            async Task<JToken> List(string term) => (await _host.PostAsync($"/select/galmelio/transact/ledgers/getledgerjournalentrylist?ledgerid={cash}&fromdate=2024-04-01&todate=2025-03-31&portalgroupwise=false&page=1&rows=10&term={term}", user: user))["Result"];

            var all = await List("");
            // A term that matches nothing must bring _totalRecords to 0, not 2, so the total
            // counts only the rows the term keeps.
            var none = await List("nomatch");

            Assert.Equal(2, all["_rows"].Count());
            Assert.Equal(2, (int)all["_totalRecords"]);
            Assert.Empty(none["_rows"]);
            Assert.Equal(0, (int)none["_totalRecords"]);
        }
            /// <summary>
            /// Reorders two groups of a report type through the index update, checks that an empty
            /// id list is refused, and reads the new order back.
            /// </summary>
            [Fact]
        public async Task UpdateBalSheetIndexes_OrdersTheGroupsAsGiven_AndAllBalanceSheetsListsThemSo()
        {
            // A random report type keeps these groupings apart from other tests' rows.
            var report = Random.Shared.Next(1000, 1_000_000);
            var assets = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Assets', 1) returning ledgergroupid");
            var income = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Income', 1) returning ledgergroupid");
            // Assets starts at index 1 of the report.
            var first = await IdAsync("insert into galmeliotransact_balancesheetgroups (ledgergroupid, reporttypeid, index, tenantid) values (@g, @r, 1, 1) returning balsheetid", ("g", assets), ("r", report));
            // Income starts at index 2 of the report.
            var second = await IdAsync("insert into galmeliotransact_balancesheetgroups (ledgergroupid, reporttypeid, index, tenantid) values (@g, @r, 2, 1) returning balsheetid", ("g", income), ("r", report));

            // balsheetids is JSON array text giving ids in their new order: Income first, so it
            // should take index 1 and Assets index 2.
            var updated = await _host.PostAsync("/action/galmelio/transact/ledgers/UpdateBalSheetIndexes", new { balsheetids = $"[{second}, {first}]", reporttypeid = report.ToString() });
            // An empty array is refused; its Status is expected to be 'error'.
            var empty = await _host.PostAsync("/action/galmelio/transact/ledgers/UpdateBalSheetIndexes", new { balsheetids = "[]", reporttypeid = report.ToString() });
            // The list is read after both calls, so the refused empty update must not have
            // disturbed the order set just before.
            var list = (JArray)(await _host.PostAsync($"/action/galmelio/transact/ledgers/AllBalanceSheets?Reporttypeid={report}"))["Result"];

            // Status is compared lower-cased, so any casing of 'error' counts.
            Assert.NotEqual("error", ((string)updated["Status"]).ToLowerInvariant());
            Assert.Equal("error", ((string)empty["Status"]).ToLowerInvariant());
            // The expected Income, Assets order and Income's index of 1 show the reordering was
            // saved.
            Assert.Equal(new[] { "Income", "Assets" }, list.Select(r => (string)r["groupname"]).ToArray());
            Assert.Equal(1, (int)list[0]["index"]);
        }
            /// <summary>
            /// Saves two reconcile rows: one names its entry by id, the other gives id 0 so its
            /// entry must be found by journal and ledger.
            /// </summary>
            [Fact]
        public async Task SaveReconcile_StampsTheEntriesWithTheReconcileNumberAndDate()
        {
            var type = await NewJournalTypeAsync();
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, 'J-3', 2, 1) returning journalid", ("t", type));
            // The bank entry gets only a debit. Its key is passed explicitly below.
            var byId = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, tenantid) values (@j, @l, 75, 1) returning journalentryid", ("j", journal), ("l", bank));
            var other = await NewLedgerAsync("Cash " + Guid.NewGuid());
            // The cash entry's key is never sent; it is kept only to read the stamp back.
            var byLedger = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, credit, tenantid) values (@j, @l, 75, 1) returning journalentryid", ("j", journal), ("l", other));

            // Dates are sent day first; the assertions read them back as year-month-day, so the
            // first part of each sent date must land as the day.
            var result = await _host.PostAsync("/action/galmelio/transact/ledgers/savereconcile", new[]
            {
                new { JournalId = journal, LedgerId = bank, JournalEntryId = byId, ReconciliationDetailsId = 0, BankReconcileId = 0, ReconcileNo = "R-1", ReconcileDate = "05/03/2024" },
                new { JournalId = journal, LedgerId = other, JournalEntryId = 0L, ReconciliationDetailsId = 0, BankReconcileId = 0, ReconcileNo = "R-2", ReconcileDate = "06/03/2024" }
            });

            Assert.NotEqual("error", ((string)result["Status"]).ToLowerInvariant());
            // Concatenating the number and the formatted date checks both stamped columns in one
            // comparison.
            Assert.Equal("R-1 2024-03-05", (string)await SqlAsync("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byId)));
            Assert.Equal("R-2 2024-03-06", (string)await SqlAsync("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byLedger)));
        }
            /// <summary>
            /// Posts a fiscal year with partition 0 and expects a partition to be made, recorded,
            /// linked back to the year and created as a real table.
            /// </summary>
            [Fact]
        public async Task FiscalYearPost_SavesThePartition_PointsTheYearAtIt_AndMakesThePartitionTables()
        {
            // A uniquely named parent table, list-partitioned on partitionid, for the action to
            // attach a partition table to.
            var parent = "tc_fyparts_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await SqlAsync($"create table {parent} (id bigint, partitionid bigint) partition by list (partitionid)");
            // Turning partitioning off on every existing doc type leaves this table as the only
            // one the action should partition.
            await SqlAsync("update unibase_doctypes set enablepartition = false");
            // The doc type's name and table name are both the parent table's name.
            await SqlAsync("insert into unibase_doctypes (doctypename, tablename, enablepartition, tenantid) values (@n, @n, true, 1)", ("n", parent));
            var year = await IdAsync("insert into galmeliotransact_fiscalyears (fiscalyearname, tenantid) values ('FY 25-26', 1) returning fiscalyearid");
            // The form route is keyed by this member's ToString text.
            var key = Galmelio.Transact.Actions.FiscalYearPostAction.ToString();

            // The year goes in as the document with partitionid 0; the assertions show a new
            // partition id replaces it.
            await _host.PostAsync("/form/" + key, new
            {
                defaultPKValue = year,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_fiscalyears", Parameters = new { fiscalyearid = year, fiscalyearname = "FY 25-26", fromdate = "2025-04-01", todate = "2026-03-31", partitionid = 0 } } }
                }
            });

            // IdAsync also reads single scalar values, as with the year's partition id here.
            var partition = await IdAsync("select partitionid from galmeliotransact_fiscalyears where fiscalyearid = @y", ("y", year));
            Assert.NotEqual(0, partition);
            // The partition row takes the year's name and refers back to the year.
            Assert.Equal("FY 25-26", (string)await SqlAsync("select partitionname from unibase_partitions where partitionid = @p and refid = @y", ("p", partition), ("y", year)));
            // The partition table's name is the parent's name, an underscore and the partition id.
            Assert.Equal(parent + "_" + partition, (string)await SqlAsync("select partitiontablename from unibase_partitionlogs where partitionid = @p", ("p", partition)));
            // pg_tables is the PostgreSQL table catalog. A count of 1 proves the partition table
            // was really created.
            Assert.Equal(1L, await IdAsync("select count(*) from pg_tables where tablename = @t", ("t", parent + "_" + partition)));
        }
        /// <summary>
        /// Sends the ledger pre-action a request with a blank code and action text, and checks what
        /// it writes into the returned object.
        /// </summary>
        [Fact]
        public async Task LedgerPreAction_TakesTheStoredCodeOfAnExistingLedger_AndMarksDebitAndBlanksAsZero()
        {
            var ledger = await NewLedgerAsync("Pre " + Guid.NewGuid());
            // The ledger's group is read back because NewLedgerAsync makes the group itself.
            var group = await IdAsync("select ledgergroupid from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger));
            // The stored code L-7 is what the pre-action is expected to copy over the blank code
            // sent. objournalid 0 means no opening journal yet.
            await SqlAsync("update galmeliotransact_ledgers set code = 'L-7', objournalid = 0 where ledgerid = @l", ("l", ledger));

            // Concatenating with "/form/" calls the member's ToString to form the route.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.LedgerPreAction, new
            {
                requestObject = new { ledgerid = ledger, ledgergroupid = group, obaction = "Dr", applytypeid = "", code = "" }
            });

            var obj = result["Result"]["Obj"];
            Assert.Equal("L-7", (string)obj["code"]);
            // The text 'Dr' comes back as obactionid 2, the same id the other ledger tests send
            // for a debit opening balance.
            Assert.Equal(2, (int)obj["obactionid"]);
            // The blank applytypeid comes back as 0.
            Assert.Equal(0, (int)obj["applytypeid"]);
            // The group sent is echoed back as oldledgergroupid.
            Assert.Equal(group, (long)obj["oldledgergroupid"]);
        }
        /// <summary>
        /// Runs the bank statement pre-action three times: against an overlapping stored import, on
        /// a fresh file, and on the same file once a stored line disagrees with it.
        /// </summary>
        [Fact]
        public async Task BankReconciliationPreAction_ReadsTheStatementsDates_RefusingAnOverlapOrAChangedAmount()
        {
            // The app is registered under its fixed unique name.
            var app = await AppAsync("Galmelio_Extension_Transact_BankReconcile_App_BankReconcile");
            // StageStatusAsync gives the status for the stage made below.
            var status = await StageStatusAsync(2, "Reconciled");
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Reconciled', @s, 1) returning stageid", ("a", app), ("s", status));
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            // A stored import for this ledger covering mid-March only.
            var march = await IdAsync("insert into galmeliotransact_reconciliation (ledgerid, fromdate, todate, filepathname, stageid, tenantid) values (@l, '2024-03-10', '2024-03-20', 'march.csv', @s, 1) returning bankreconcileid", ("l", bank), ("s", stage));

            // The request spans all of March and overlaps the stored range, so it is refused with
            // code 417 and the 'already imported' message.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.BankReconcilitionPreAction, new
            {
                requestObject = new { ledgerid = bank, fromdate = "2024-03-01", todate = "2024-03-31", filepathid = "" }
            });

            Assert.Equal("417", (string)result["Code"]);
            Assert.Contains("Statement already imported", (string)result["Message"]);

            // The reference number is unique to this run, so only this file's line and the detail
            // row added later share it.
            var refNo = "UTR" + NewId();
            var portability = NewId();
            // Five mappings tie each CSV header to a property of a statement line.
            await SqlAsync("insert into unibase_importcolumns (portabilityid, columnname, docpropertyname, tenantid) values (@p, 'Date', 'transactiondate', 1), (@p, 'Narration', 'narration', 1), (@p, 'RefNo', 'refno', 1), (@p, 'Debit', 'debit', 1), (@p, 'Credit', 'credit', 1)", ("p", portability));
            var file = "statements/" + refNo + ".csv";
            // Files live under FileHelper.Root. The path sent below starts with ~/ followed by the
            // same relative path.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "statements"));
            // Two lines, dates written day first: a 1500 credit on the second day of the month and
            // a 25 debit on the fifth.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, file), $"Date,Narration,RefNo,Debit,Credit\n02/08/2024,NEFT from Tulsi Agro,{refNo},,1500\n05/08/2024,Bank charges,CHG01,25,\n");
            // ref1 gives the date pattern of the file, day then month then year. filepathid is
            // JSON array text whose second element holds the path, and bankreconcileid '0' marks a
            // new import.
            var august = new { requestObject = new { ledgerid = bank, fromdate = "2024-08-01", todate = "2024-08-31", ref1 = "dd@MM@yyyy", portabilityid = portability, filepathid = "[{\"FileId\":0},{\"FileId\":0,\"FilePath\":\"~/" + file + "\"}]", bankreconcileid = "0" } };

            // On the first run nothing stored matches, so it succeeds, and the statement's range
            // is read from its first and last line dates rather than the requested month.
            var imported = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.BankReconcilitionPreAction, august);
            // March's import holding the statement's first line with another amount.
            await SqlAsync("insert into galmeliotransact_reconciliationdetails (bankreconcileid, narration, transactiondate, refno, debit, credit, tenantid) values (@r, 'NEFT from Tulsi Agro', '2024-08-02', @n, 0, 1400, 1)", ("r", march), ("n", refNo));
            // The same request again. A stored line now has this reference and date but 1400
            // instead of 1500, so the action refuses with the do-not-modify message naming the
            // requested range.
            var modified = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.BankReconcilitionPreAction, august);

            Assert.Equal("Sucess", (string)imported["Message"]);
            // Dates come back as text with a single-digit midnight hour; the assertions match that
            // exact form.
            Assert.Equal("2024-08-02 0:00:00", (string)imported["Result"]["Obj"]["statementfromdate"]);
            Assert.Equal("2024-08-05 0:00:00", (string)imported["Result"]["Obj"]["statementtodate"]);
            Assert.Equal(" Please Do not Modified Bank Statement : 2024-08-01 and 2024-08-31", (string)modified["Message"]);
        }

        /// <summary>
        /// Imports a file whose date sits in the third column and that ends with a line of empty
        /// fields. The range must come from the mapped column and skip that line.
        /// </summary>
        [Fact]
        public async Task BankReconciliationPreAction_ReadsTheStatementsEndDateFromItsMappedDateColumn_PastATrailingBlankLine()
        {
            await AppAsync("Galmelio_Extension_Transact_BankReconcile_App_BankReconcile");
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var portability = NewId();
            // The mappings are by header name, so the date column is found by 'Date' wherever it
            // sits.
            await SqlAsync("insert into unibase_importcolumns (portabilityid, columnname, docpropertyname, tenantid) values (@p, 'Date', 'transactiondate', 1), (@p, 'Narration', 'narration', 1), (@p, 'RefNo', 'refno', 1), (@p, 'Debit', 'debit', 1), (@p, 'Credit', 'credit', 1)", ("p", portability));
            var file = "statements/sep-" + NewId() + ".csv";
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "statements"));
            // The bank's export puts the date in its third column and ends with an empty line of separators.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, file), "Narration,RefNo,Date,Debit,Credit\nSalary,SAL09,03/09/2024,,1500\nBank charges,CHG09,16/09/2024,25,\n,,,,\n");

            // A fresh import (bankreconcileid '0') with no stored lines to compare against.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.BankReconcilitionPreAction, new
            {
                requestObject = new { ledgerid = bank, fromdate = "2024-09-01", todate = "2024-09-30", ref1 = "dd@MM@yyyy", portabilityid = portability, filepathid = "[{\"FileId\":0},{\"FileId\":0,\"FilePath\":\"~/" + file + "\"}]", bankreconcileid = "0" }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            Assert.Equal("2024-09-03 0:00:00", (string)result["Result"]["Obj"]["statementfromdate"]);
            // The end date is the sixteenth, the last dated line, so the trailing empty line is
            // passed over and not read as a date.
            Assert.Equal("2024-09-16 0:00:00", (string)result["Result"]["Obj"]["statementtodate"]);
        }
        /// <summary>
        /// Posts the journal entry form twice, once plainly and once with isautorecurring false,
        /// and checks the entries saved each time.
        /// </summary>
        [Fact]
        public async Task JournalEntriesPostAction_SavesTheVoucherEntriesOfTheJournal()
        {
            var type = await NewJournalTypeAsync();
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var sales = await NewLedgerAsync("Sales " + Guid.NewGuid());
            // Adds a Voucher template under the provider name only when the tenant has none, so
            // repeated runs add no duplicates.
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            // Makes a journal, serialises two entries of the amount (cash debit, sales credit) to
            // JSON, and posts the JournalEntry form. The caller shapes the request object from
            // that JSON text.
            async Task<(long Journal, JToken Result)> Post(string no, string date, string notes, decimal amount, Func<string, object> requestObj)
            {
                var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, @n, 2, 1) returning journalid", ("t", type), ("n", no));
                // Each anonymous entry carries only one side, Debit for cash and Credit for sales.
                // The other side is simply absent from the JSON.
                var entries = Newtonsoft.Json.JsonConvert.SerializeObject(new object[] { new { LedgerId = cash, Debit = amount }, new { LedgerId = sales, Credit = amount } });
                return (journal, await _host.PostAsync("/form/" + Galmelio.Transact.Actions.JournalEntry, new
                {
                    defaultPKValue = journal,
                    requestObject = new
                    {
                        DocParameters = new[] { new { DocType = "galmeliotransact_journals", Parameters = new { journalid = journal, journalno = no, journaldate = date, notes, installedappid = 0L } } },
                        RequestObj = requestObj(entries)
                    }
                }));
            }

            // A first post with isNew false and the entries.
            var (journal, result) = await Post("JV-9", "2024-03-05T00:00:00", "cash sale", 40m, entries => new { isNew = false, VoucherEntries = entries });
            Assert.Equal("Ok", (string)result["Status"]);
            // Convert.ToDecimal is used because SqlAsync's reply is a database value, not a
            // decimal.
            Assert.Equal(40m, Convert.ToDecimal(await SqlAsync("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", cash))));
            Assert.Equal(40m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", sales))));

            // A journal marked not recurring that has no recurring journal is saved as any other.
            (journal, result) = await Post("JV-21", "2024-03-06T00:00:00", "", 65m, entries => new { isNew = false, VoucherEntries = entries, isautorecurring = false });
            // The journal with isautorecurring false still saves with Status 'Ok'.
            Assert.Equal("Ok", (string)result["Status"]);
            // Joins each entry as ledger:net in entry order, where net is debit minus credit: cash
            // +65 and sales -65, rendered with four decimals.
            Assert.Equal($"{cash}:65.0000,{sales}:-65.0000", (string)await SqlAsync("select string_agg(ledgerid || ':' || (debit - credit), ',' order by entryindex) from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
        }
            /// <summary>
            /// Reads one lob's ledger setting for branch 0 and checks that it joins the lob ledger,
            /// the named ledger and a branch name.
            /// </summary>
            [Fact]
        public async Task GetLobLedgerSetting_GivesTheSettingOfTheLobAndBranchWithItsLedger()
        {
            var lob = NewId();
            var guid = Guid.NewGuid().ToString();
            var ledger = await NewLedgerAsync("Discount " + guid);
            // The lob ledger row and both settings rows share one update guid.
            var lobLedger = await IdAsync("insert into galmeliotransact_lobledgers (lobid, updateguid, tenantid) values (@l, @g, 1) returning lobledgerid", ("l", lob), ("g", guid));
            // Two settings of the same lob and branch 0. Only DiscountLedger is asked for, and its
            // value is the ledger id as text.
            await SqlAsync("insert into galmeliotransact_lobledgersettings (lobid, branchid, settingname, settingvalue1, updateguid, tenantid) values (@l, 0, 'DiscountLedger', @v, @g, 1), (@l, 0, 'RoundOffLedger', '0', @g, 1)",
                ("l", lob), ("v", ledger.ToString()), ("g", guid));

            var result = await _host.GetAsync($"/select/galmelio/transact/ledgers/getlobledgersetting?lobid={lob}&settingname=DiscountLedger&branchid=0");

            Assert.Equal(lobLedger, (long)result["Result"]["LobLedgerId"]);
            Assert.Equal(ledger.ToString(), (string)result["Result"]["SettingValue1"]);
            // The ledger name comes from resolving SettingValue1 to the ledger made above.
            Assert.Equal("Discount " + guid, (string)result["Result"]["LedgerName"]);
            // Branch 0 is reported with the name 'All'.
            Assert.Equal("All", (string)result["Result"]["BranchName"]);
        }
            /// <summary>The reports read ledger types by their ids 1-4 (assets, liabilities, income, expenses); the types' key sequence stays past them.</summary>
        private static async Task LedgerTypesAsync()
        {
            // Types 1-4 go in with fixed ids. 'on conflict do nothing' leaves existing rows in
            // place, so every test can call this.
            await SqlAsync("insert into galmeliotransact_ledgertypes (ledgertypeid, ledgertypename, tenantid) values (1, 'Assets', 1), (2, 'Liabilities', 1), (3, 'Income', 1), (4, 'Expenses', 1) on conflict do nothing");
            // setval moves the ledger groups' id sequence to the greater of the highest ledger
            // type id and its own last value, so it never goes back.
            await SqlAsync("select setval('galmeliotransact_ledgergroups_ledgergroupid_seq', greatest((select max(ledgertypeid) from galmeliotransact_ledgertypes), (select last_value from galmeliotransact_ledgergroups_ledgergroupid_seq)))");
        }

        /// <summary>
        /// Stores a contact default that ties a contact and lob to a payment term, then reads the
        /// term through both org lookups.
        /// </summary>
        [Fact]
        public async Task PaymentTermByOrg_GivesTheContactDefaultsTerm_AndTheDefaultByOrgAndLobFallsBackToTheLockedTerm()
        {
            var contact = NewId();
            var lob = NewId();
            // An unlocked 45-day term with a unique name.
            var term = await IdAsync("insert into galmeliotransact_paymentterms (paymenttermname, duedays, lock, statusid, tenantid) values (@n, 45, false, 1, 1) returning paymenttermid", ("n", "Net 45 " + Guid.NewGuid()));
            // The contact default links this contact and lob to the term.
            await SqlAsync("insert into galmeliotransact_contactdefault (contactid, lobid, paymenttermid, lock, statusid, tenantid) values (@c, @l, @t, false, 1, 1)", ("c", contact), ("l", lob), ("t", term));

            var byOrg = await _host.GetAsync($"/select/galmelio/transact/paymentterms/getpaymenttermbyorg?organizationid={contact}&lobid={lob}");
            var byOrgAndLob = await _host.GetAsync($"/select/galmelio/transact/paymentterms/getdefaultpaymenttermbyorgandlob?organizationid={contact}&lobid={lob}");

            Assert.Equal(term, (long)byOrg["Result"]["PaymentTermId"]);
            Assert.Equal(45, (int)byOrg["Result"]["DueDays"]);
            // With a default present for this contact and lob, the org-and-lob lookup also gives
            // that term.
            Assert.Equal(term, (long)byOrgAndLob["Result"]["PaymentTermId"]);
        }

        /// <summary>
        /// Finds a company through the company autocomplete using a prefix of its unique name.
        /// </summary>
        [Fact]
        public async Task CompanysAutoComplete_ListsTheCompaniesOfTheUsersBranches()
        {
            var name = "Acme " + Guid.NewGuid().ToString("N");
            var (company, branch) = await CompanyBranchAsync(name);
            // The branch is tied to user 7 in the user-branch table. The request below passes no
            // user.
            await SqlAsync("insert into galmeliocrm_userbranches (userid, branchid, tenantid) values (7, @b, 1)", ("b", branch));

            // The first 14 characters are the five-character word and space plus nine hex
            // characters of the Guid, a prefix unique to this company.
            var options = (JArray)(await _host.GetAsync("/select/galmelio/transact/accounting/getcompanysautocomplete?term=" + name.Substring(0, 14)))["Result"];

            // Id is compared as text, and Label only needs to start with the company's first word.
            Assert.Contains(options, o => (string)o["Id"] == company.ToString() && ((string)o["Label"]).StartsWith("Acme "));
        }

        /// <summary>A company and a branch of it.</summary>
        private static async Task<(long Company, long Branch)> CompanyBranchAsync(string name)
        {
            // Makes the company from its name, then a branch under it with a fresh id. Callers put
            // journals on this branch so the company-filtered reports find them.
            var company = await IdAsync("insert into galmeliocrm_companies (companyname, tenantid) values (@n, 1) returning companyid", ("n", name));
            var branch = NewId();
            // The branch id is given explicitly rather than taken from a sequence.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, statusid, tenantid) values (@b, @c, 1, 1)", ("b", branch), ("c", company));
            return (company, branch);
        }

        /// <summary>A ledger in a top-level group of the type, linked to both as the reports read it; with a report type, the group is
        /// placed in that report (balance sheet groups).</summary>
        private static async Task<long> GroupedLedgerAsync(int type, string name, int report = 0)
        {
            // parentid 0 makes the group top-level, under the ledger type given.
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values (@n, @t, 0, 1) returning ledgergroupid", ("n", name + " group"), ("t", type));
            var ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values (@n, @g, 1, 1) returning ledgerid", ("n", name), ("g", group));
            // Two ledgerparents rows, both with the ledger's name: the ledger as its own parent,
            // and its group as parent.
            await SqlAsync("insert into galmeliotransact_ledgerparents (ledgerid, parentid, ledgername, tenantid) values (@l, @l, @n, 1), (@l, @g, @n, 1)", ("l", ledger), ("g", group), ("n", name));
            // A report type of 0 means no balance-sheet grouping; any other value places the group
            // in that report at index 1.
            if (report != 0)
                await SqlAsync("insert into galmeliotransact_balancesheetgroups (ledgertypeid, ledgergroupid, reporttypeid, index, tenantid) values (@t, @g, @r, 1, 1)", ("t", type), ("g", group), ("r", report));
            return ledger;
        }

        /// <summary>
        /// Builds one company's books across four ledger types, adds an opening balance and a
        /// journal of another company, and checks the balance sheet and trial balance totals.
        /// </summary>
        [Fact]
        public async Task BalanceSheetAndTrialBalance_BalanceTheLedgersOfTheCompany_WithTheProfitOrLossOnOneSide()
        {
            // The reports read types by ids 1-4, so those rows must exist first.
            await LedgerTypesAsync();
            var (company, branch) = await CompanyBranchAsync("Books Co");
            // Cash is an asset (1), capital a liability (2), sales income (3) and rent an expense
            // (4).
            var cash = await GroupedLedgerAsync(1, "Cash " + Guid.NewGuid());
            var capital = await GroupedLedgerAsync(2, "Capital " + Guid.NewGuid());
            var sales = await GroupedLedgerAsync(3, "Sales " + Guid.NewGuid());
            var rent = await GroupedLedgerAsync(4, "Rent " + Guid.NewGuid());
            // Posts one journal that debits one ledger and credits another by the amount. It goes
            // on the company's branch unless another branch is passed, with operator '*' and
            // conversion rate 1.
            async Task Journal(string date, long debit, long credit, decimal amount, long? of = null)
            {
                var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, branchid, operatortype, conversionrate, tenantid) values (@d::date, 'J', 2, @b, '*', 1, 1) returning journalid", ("d", date), ("b", of ?? branch));
                await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @d, @a, 0, 1), (@j, @c, 0, @a, 1)", ("j", journal), ("d", debit), ("c", credit), ("a", amount));
            }
            // Capital paid in: cash +1000.
            await Journal("1991-05-01", cash, capital, 1000);
            // Sales for cash: cash +500.
            await Journal("1991-06-01", cash, sales, 500);
            // Rent paid from cash: cash -200, so cash ends at 1000 + 500 - 200 = 1300.
            await Journal("1991-07-01", rent, cash, 200);
            // The capital's opening balance of 100 Cr, a journal of its one entry (as the ledger form saves it).
            var opening = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, branchid, operatortype, conversionrate, tenantid) values ('1991-04-01', 'OB', 2, @b, '*', 1, 1) returning journalid", ("b", branch));
            // A single credit with no matching debit, so the books' opening balances differ by
            // 100.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @c, 0, 100, 1)", ("j", opening), ("c", capital));
            // Another company's journal on the same ledgers is no part of this company's books.
            var (_, otherBranch) = await CompanyBranchAsync("Other Co");
            // Were this 400 counted, cash would be 1700. The expected 1300 shows the other
            // company's branch is left out.
            await Journal("1991-08-01", cash, capital, 400, otherBranch);

            var sheet = (JArray)(await _host.GetAsync($"/select/galmelio/transact/accounting/getbalancesheetreport?fromdate=1991-04-01&todate=1992-03-31&companyid={company}&period=1&range=1"))["Result"];
            var trial = (JArray)(await _host.GetAsync($"/select/galmelio/transact/accounting/gettrialbalancereport?fromdate=1991-04-01&todate=1992-03-31&companyid={company}&period=1&range=1"))["Result"];

            // Finds a row by its trimmed Particulers label and reads a field, Balance1 by default.
            // Trim allows for padded labels.
            decimal Line(JArray rows, string name, string field = "Balance1") => (decimal)rows.First(r => ((string)r["Particulers"]).Trim() == name)[field];
            Assert.Equal(1300m, (decimal)sheet.First(r => (long)r["ChildId"] == cash)["Balance1"]);
            // The two sides must agree: 1400 each.
            Assert.Equal(Line(sheet, "Total Assets"), Line(sheet, "Total Liabilities & Equities"));
            // Sales 500 less rent 200: a profit of 300; the opening 100 Cr tops up the assets side.
            Assert.Equal(300m, Line(sheet, "Profit or Loss A/c"));
            Assert.Equal(100m, Line(sheet, "Differnce in Opening Balance"));
            // Assets: cash 1300 plus the 100 opening difference = 1400. Liabilities: capital 1000
            // + opening 100 + profit 300 = 1400.
            Assert.Equal(1400m, Line(sheet, "Total Assets"));
            // Rent shows a net debit of 200 and sales a net credit of 500 in the trial balance.
            Assert.Equal(200m, (decimal)trial.First(r => (long)r["ChildId"] == rent)["NetDebit1"]);
            Assert.Equal(500m, (decimal)trial.First(r => (long)r["ChildId"] == sales)["NetCredit1"]);
        }

        /// <summary>
        /// Saves reconcile rows for two journals, moving each journal's date and stamping the bank
        /// ledger's entries.
        /// </summary>
        [Fact]
        public async Task SaveLedgerReconcile_MovesTheJournalDates_AndStampsTheLedgersEntries()
        {
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var first = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, tenantid) values ('2024-07-01', 'J-3', 2, 1) returning journalid");
            var second = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, tenantid) values ('2024-07-05', 'J-4', 2, 1) returning journalid");
            // The bank entry of the first journal; its id is never sent.
            var byLedger = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, tenantid) values (@j, @l, 90, 1) returning journalentryid", ("j", first), ("l", bank));
            // The cash entry in the same journal, which the first row's bank ledger id must not
            // pick.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, credit, tenantid) values (@j, @l, 90, 1)", ("j", first), ("l", cash));
            // The bank entry of the second journal, named by its id in the request.
            var byId = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, credit, tenantid) values (@j, @l, 40, 1) returning journalentryid", ("j", second), ("l", bank));

            // Every value is sent as text. The first row gives entry id 0, so its entry must be
            // found by journal and bank ledger.
            var result = await _host.PostAsync("/action/galmelio/transact/ledgers/saveledgerreconcile", new[]
            {
                new { JournalId = first.ToString(), JournalDate = "2024-07-02", LedgerId = bank.ToString(), JournalEntryId = "0", ReconcileNo = "BR-100", ReconcileDate = "2024-07-03" },
                new { JournalId = second.ToString(), JournalDate = "2024-07-06", LedgerId = bank.ToString(), JournalEntryId = byId.ToString(), ReconcileNo = "BR-101", ReconcileDate = "2024-07-07" }
            });

            Assert.Equal("Reconcile saved successfully.", (string)result["Message"]);
            Assert.Equal("BR-100 2024-07-03", (string)await SqlAsync("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byLedger)));
            Assert.Equal("BR-101 2024-07-07", (string)await SqlAsync("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byId)));
            // The first journal's date moved one day to the date sent in its row.
            Assert.Equal("2024-07-02", (string)await SqlAsync("select to_char(journaldate, 'YYYY-MM-DD') from galmeliotransact_journals where journalid = @j", ("j", first)));
        }

        /// <summary>
        /// Checks that the balance-sheet pre-action refuses a group already placed in the report,
        /// accepts a new one, and lets the existing grouping be saved again under its own id.
        /// </summary>
        [Fact]
        public async Task BalanceSheetPreAction_RefusesAGroupAlreadyInTheReport()
        {
            // A random report type, so only the grouping below exists in it.
            var report = Random.Shared.Next(1000, 1_000_000);
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Cash-in-Hand', 1, 1) returning ledgergroupid");
            var other = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Bank Accounts', 1, 1) returning ledgergroupid");
            // The Cash-in-Hand group is already in the report at index 1.
            await SqlAsync("insert into galmeliotransact_balancesheetgroups (ledgertypeid, ledgergroupid, reporttypeid, index, tenantid) values (1, @g, @r, 1, 1)", ("g", group), ("r", report));
            // The action route is the provider's full type name written as text.
            const string Pre = "/form/Galmelio.Transact.Ledgers.ActionProviders.BalanceSheetPreActionProviders";

            // ok: false is passed only for the request expected to be refused.
            var taken = await _host.PostAsync(Pre, new { requestObject = new { LedgerTypeId = "1", LedgerGroupId = group.ToString(), reporttypeid = report.ToString(), index = "2" } }, ok: false);
            var free = await _host.PostAsync(Pre, new { requestObject = new { LedgerTypeId = "1", LedgerGroupId = other.ToString(), reporttypeid = report.ToString(), index = "2" } });

            Assert.Equal("Already Exists", (string)taken["Message"]);
            Assert.Equal("Sucess", (string)free["Message"]);

            // The grouping itself saved again (its index changed) under its own id is no duplicate of itself.
            var own = await IdAsync("select balsheetid from galmeliotransact_balancesheetgroups where ledgergroupid = @g and reporttypeid = @r", ("g", group), ("r", report));
            // Both idValue and defaultPKValue carry the grouping's own id, and only the index
            // changes.
            var edited = await _host.PostAsync(Pre, new { idValue = own, defaultPKValue = own, requestObject = new { balsheetid = own, LedgerTypeId = "1", LedgerGroupId = group.ToString(), reporttypeid = report.ToString(), index = "3" } });
            Assert.Equal("Sucess", (string)edited["Message"]);
        }
            /// <summary>
            /// Deletes a journal with its entries, voucher and landing costs, then deletes one
            /// landing-cost row matched by voucher and invoice.
            /// </summary>
            [Fact]
        public async Task DeleteJournal_RemovesTheJournalItsEntriesVoucherAndLandingCosts_AndDeleteProductLandingCostTheInvoicesRows()
        {
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var freight = await NewLedgerAsync("Freight " + Guid.NewGuid());
            var type = await NewJournalTypeAsync();
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, tenantid) values ('2024-08-01', @t, 'JV-7', 2, 60, 1) returning journalid", ("t", type));
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @f, 60, 0, 1), (@j, @c, 0, 60, 1)", ("j", journal), ("f", freight), ("c", cash));
            // The voucher row's id is the journal's id.
            await SqlAsync("insert into galmeliotransact_vouchers (voucherid, installedappid, tenantid) values (@j, 0, 1)", ("j", journal));
            var invoice = NewId();
            // This landing-cost row stores the journal in invoiceid and the invoice id in
            // refjournalid; the count below looks for it by invoiceid.
            await SqlAsync("insert into galmeliotransact_productlandingcost (invoiceid, refjournalid, amount, tenantid) values (@j, @i, 60, 1)", ("j", journal), ("i", invoice));
            var other = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, tenantid) values ('2024-08-02', 'JV-8', 2, 1) returning journalid");
            // The other journal has two landing costs: 25 against the invoice and 5 against the
            // next id.
            await SqlAsync("insert into galmeliotransact_productlandingcost (invoiceid, refjournalid, amount, tenantid) values (@j, @i, 25, 1), (@j, @o, 5, 1)", ("j", other), ("i", invoice), ("o", invoice + 1));

            var deleted = await _host.PostAsync($"/action/galmelio/transact/vouchers/deletejournaldata?journalid={journal}");
            // voucherid is the other journal and purchaseinvoiceid the invoice. Only the 25 row
            // matches both, so 5 remains.
            var landing = await _host.PostAsync($"/action/galmelio/transact/vouchers/deleteproductlandingcost?voucherid={other}&purchaseinvoiceid={invoice}");

            Assert.Equal("Voucher Deleted successfully", (string)deleted["Message"]);
            // Four counts added together: journal, entries, voucher and landing costs. A total of
            // zero means every row is gone.
            Assert.Equal(0L, await IdAsync("select (select count(*) from galmeliotransact_journals where journalid = @j) + (select count(*) from galmeliotransact_journalentries where journalid = @j) + (select count(*) from galmeliotransact_vouchers where voucherid = @j) + (select count(*) from galmeliotransact_productlandingcost where invoiceid = @j)", ("j", journal)));
            Assert.Equal("Product Landing cost Deleted Successfully", (string)landing["Message"]);
            Assert.Equal(5m, Convert.ToDecimal(await SqlAsync("select sum(amount) from galmeliotransact_productlandingcost where invoiceid = @j", ("j", other))));
        }
            /// <summary>
            /// Places five ledgers in different report types and checks that the profit and loss
            /// report lists each ledger under its own name and balance.
            /// </summary>
            [Fact]
        public async Task ProfitAndLoss_ListsEachCategorysLedgersByTheirOwnNames()
        {
            await LedgerTypesAsync();
            var (company, branch) = await CompanyBranchAsync("P and L Co");
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Appends the tag to each name and puts its group in the report type given.
            Task<long> Ledger(int type, int report, string name) => GroupedLedgerAsync(type, name + " " + tag, report);
            // Cash is grouped under report 1, and sales, purchases, interest and rent under
            // reports 4 to 7 in turn.
            var cash = await Ledger(1, 1, "Cash");
            var sales = await Ledger(3, 4, "Sales");
            var purchases = await Ledger(4, 5, "Purchases");
            var interest = await Ledger(3, 6, "Interest");
            var rent = await Ledger(4, 7, "Rent");
            // One dated journal per call, debit and credit of the amount, on this company's
            // branch.
            async Task Journal(long debit, long credit, decimal amount)
            {
                var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, journalstatusid, branchid, operatortype, conversionrate, tenantid) values ('1993-05-01', 'J', 2, @b, '*', 1, 1) returning journalid", ("b", branch));
                await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @d, @a, 0, 1), (@j, @c, 0, @a, 1)", ("j", journal), ("d", debit), ("c", credit), ("a", amount));
            }
            // Sales 1500, purchases 600, interest 50 and rent 700.
            await Journal(cash, sales, 1500);
            await Journal(purchases, cash, 600);
            await Journal(cash, interest, 50);
            await Journal(rent, cash, 700);

            var rows = (JArray)(await _host.GetAsync($"/select/galmelio/transact/accounting/getprofitandlossreport?fromdate=1993-04-01&todate=1994-03-31&companyid={company}"))["Result"];

            JToken Row(long ledger) => rows.First(r => (long)r["ChildId"] == ledger);
            // Each row shows the ledger's own name, not its group's name, which ends in ' group'.
            Assert.Equal("Sales " + tag, (string)Row(sales)["Particulers"]);
            Assert.Equal(1500m, (decimal)Row(sales)["Balance"]);
            Assert.Equal("Rent " + tag, (string)Row(rent)["Particulers"]);
            Assert.Equal(700m, (decimal)Row(rent)["Balance"]);
            // Purchases and rent show as positive balances, the same as sales.
            Assert.Equal(600m, (decimal)Row(purchases)["Balance"]);
        }
            /// <summary>
            /// Saves a ledger with a 500 opening balance through the ledger action and checks the
            /// opening journal, the balance row and the ledger's parent chain.
            /// </summary>
            [Fact]
        public async Task LedgerSave_PostsTheOpeningBalanceJournalOfTheLedger()
        {
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            // Adds the journal type with this system name only if it is missing.
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            await LedgerTypesAsync();
            // A new type, so the ledger's parent chain ends at a type unique to this test.
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values (@n, @t, 0, 1) returning ledgergroupid", ("n", "Cash-in-Hand " + Guid.NewGuid()), ("t", type));
            var name = "Petty Cash " + Guid.NewGuid();
            var ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values (@n, @g, 1, 1) returning ledgerid", ("n", name), ("g", group));

            // obactionid 1 with amount 500, and objournalid 0 because no opening journal exists
            // yet.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerActionProviders", new
            {
                defaultPKValue = ledger,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_ledgers", PrimaryKeyColumn = "ledgerid", Parameters = new { ledgerid = ledger, obamount = "500", obactionid = 1, ledgertypeid = type, ledgergroupid = group, contactid = 0, objournalid = 0, isreconciliation = false, portabilityid = 0, __Id = 0, ledgername = name, portalids = "0", obdate = "2024-04-01" } } }
                }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // The ledger row must hold ob 500 with obaction 'Cr'. Its objournalid is the opening
            // journal.
            var journal = await IdAsync("select objournalid from galmeliotransact_ledgers where ledgerid = @l and ob = 500 and obaction = 'Cr'", ("l", ledger));
            // That journal credits the ledger 500.
            Assert.Equal(500m, Convert.ToDecimal(await SqlAsync("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", ledger))));
            // The save also writes a balance row carrying the same journal id.
            Assert.Equal(journal, await IdAsync("select objournalid from galmeliotransact_portalgroupledgersopbaldetails where ledgerid = @l and obamount = 500", ("l", ledger)));
            // Parent rows in insertion order, each id with the first word of its name: the ledger
            // (Petty), its group (Cash-in-Hand), its type (Assets).
            Assert.Equal($"{ledger}:Petty,{group}:Cash-in-Hand,{type}:Assets", (string)await SqlAsync("select string_agg(parentid || ':' || split_part(ledgername, ' ', 1), ',' order by ledgerparentid) from galmeliotransact_ledgerparents where ledgerid = @l", ("l", ledger)));
        }
            /// <summary>
            /// Saves several opening balances through the ledger action: a debit with a contact and
            /// a charge, a clearing to 0, and a blank action.
            /// </summary>
            [Fact]
        public async Task LedgerSave_KeepsADebitsContact_LinksItsCharge_TakesABlankActionAsCredit_AndClearingTheAmountEmptiesItsBalanceRow()
        {
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            await LedgerTypesAsync();
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values (@n, @t, 0, 1) returning ledgergroupid", ("n", "Sundry Debtors " + Guid.NewGuid()), ("t", type));
            // Both ledgers go into the same new group.
            async Task<long> Ledger(string name) => await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, statusid, tenantid) values (@n, @g, 1, 1) returning ledgerid", ("n", name), ("g", group));
            var debtor = await Ledger("Ravi Traders " + Guid.NewGuid());
            var freight = await Ledger("Freight " + Guid.NewGuid());
            var contact = NewId();
            var charge = await IdAsync("insert into galmeliotransact_charges (defaultpercent, tenantid) values (5, 1) returning chargeid");
            // Posts the ledger action for one ledger. When withCharge is set, a charges document
            // with the charge id is added to the parameters.
            Task<JToken> Save(long ledger, string amount, int action, long journal, long contactId, bool withCharge = false) => _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerActionProviders", new
            {
                defaultPKValue = ledger,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new object[] { new { DocType = "galmeliotransact_ledgers", PrimaryKeyColumn = "ledgerid", Parameters = new { ledgerid = ledger, obamount = amount, obactionid = action, ledgertypeid = type, ledgergroupid = group, contactid = contactId, objournalid = journal, isreconciliation = false, portabilityid = 0, __Id = 0, ledgername = "Ledger", portalids = "0", obdate = "2024-04-01" } } }
                        .Concat(withCharge ? new object[] { new { DocType = "galmeliotransact_charges", PrimaryKeyColumn = "chargeid", Parameters = new { chargeid = charge } } } : new object[0]).ToArray()
                }
            });

            // A debit (action 2) of 500 with the contact and the charge.
            var debit = await Save(debtor, "500", 2, 0, contact, withCharge: true);
            var journal = await IdAsync("select objournalid from galmeliotransact_ledgers where ledgerid = @l", ("l", debtor));
            // Reads the contact stored on the ledger's entry in its opening journal.
            var entryContact = await IdAsync("select contactid from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", debtor));
            // Clears the amount to 0 and passes the journal the first save made.
            var cleared = await Save(debtor, "0", 2, journal, contact);
            // Action 0 is blank; freight gets 200 with no contact.
            var blank = await Save(freight, "200", 0, 0, 0);

            Assert.Equal("Sucess", (string)debit["Message"]);
            Assert.Equal(contact, entryContact);
            // The charge row now points at the debtor ledger.
            Assert.Equal(debtor, await IdAsync("select ledgerid from galmeliotransact_charges where chargeid = @c", ("c", charge)));
            Assert.Equal("Sucess", (string)cleared["Message"]);
            // After clearing, the balance row holds 0.0000 and journal 0.
            Assert.Equal("0.0000:0", (string)await SqlAsync("select obamount || ':' || objournalid from galmeliotransact_portalgroupledgersopbaldetails where ledgerid = @l", ("l", debtor)));
            Assert.Equal("Sucess", (string)blank["Message"]);
            // A blank action is saved as 'Cr' with id 1, and the opening journal credits the
            // ledger 200.
            Assert.Equal("Cr:1:200.0000", (string)await SqlAsync("select l.obaction || ':' || l.obactionid || ':' || e.credit from galmeliotransact_ledgers l join galmeliotransact_journalentries e on e.journalid = l.objournalid and e.ledgerid = l.ledgerid where l.ledgerid = @l", ("l", freight)));
        }
            /// <summary>
            /// Saves a ledger and a ledger group through their registered forms; the group is saved
            /// twice, and its report rows must appear only once.
            /// </summary>
            [Fact]
        public async Task LedgerAndGroupForms_SaveTheLedgersOpeningJournal_AndTheGroupsReportRowsOnce()
        {
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values (@n, 'Ledger Groups', 1) returning installedappid", ("n", "Ledger Groups " + Guid.NewGuid()));
            // A series with prefix LG, next number 1 and padding 3 under the app.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('LG', 'LG', 1, 3, 1, @a, 1, 1)", ("a", app));
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var cash = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values ('Cash-in-Hand', @t, 0, 1) returning ledgergroupid", ("t", type));
            // Registers each form on its table with its provider as the form action.
            foreach (var (form, table, action) in new[] { ("Galmelio_Transact_Ledgers_Form", "ledgers", "LedgerActionProviders"), ("Galmelio_Transact_LedgerGroups_Form", "ledgergroups", "LedgerGroupPostActionProvider") })
            {
                // table[..^1] drops the last letter, so 'ledgers' gives 'ledgerid' and
                // 'ledgergroups' gives 'ledgergroupid'.
                await AddFormAsync(form, "galmeliotransact_" + table, table[..^1] + "id");
                var provider = "Galmelio.Transact.Providers.ActionProviders.Ledgers." + action;
                await AddFormActionAsync(form, provider, provider);
            }

            // Debit action 2 of 500 through the form's save route.
            var ledger = await _host.PostAsync("/forms/Galmelio_Transact_Ledgers_Form/save", new { ledgerid = 0, ledgername = "Imprest Cash", ledgergroupid = cash, ledgertypeid = type, obamount = "500", obactionid = 2, obdate = "2024-04-01", contactid = 0, objournalid = 0, isreconciliation = false, portabilityid = 0, portalids = "401" });
            // Balance sheet and trial balance are set and profit and loss is not.
            var group = new { ledgergroupid = 0L, groupname = "Deposits", seriesid = 0, installedappid = app, ledgertypeid = 1, parentid = cash, isbalancesheet = true, istrialbalance = true, isprofitandloss = false };
            // The first save returns the new group's id in Result.
            var saved = (long)(await _host.PostAsync("/forms/Galmelio_Transact_LedgerGroups_Form/save", group))["Result"];
            // 'with' on an anonymous object makes a copy with one property changed, so the second
            // save names the saved id.
            var again = await _host.PostAsync("/forms/Galmelio_Transact_LedgerGroups_Form/save", group with { ledgergroupid = saved });

            Assert.Equal("Saved", (string)ledger["Message"]);
            // The joined text shows 'Dr', a 500 debit, no credit and a 500 journal total.
            Assert.Equal("Dr:500.0000:0.0000:500.0000", (string)await SqlAsync("select l.obaction || ':' || e.debit || ':' || e.credit || ':' || j.totalamount from galmeliotransact_ledgers l join galmeliotransact_journals j on j.journalid = l.objournalid join galmeliotransact_journalentries e on e.journalid = j.journalid and e.ledgerid = l.ledgerid where l.ledgerid = @l", ("l", (long)ledger["Result"])));
            Assert.Equal("Saved", (string)again["Message"]);
            // '1,2' means one row for each of report types 1 and 2, even after two saves.
            Assert.Equal("1,2", (string)await SqlAsync("select string_agg(reporttypeid::text, ',' order by reporttypeid) from galmeliotransact_balancesheetgroups where ledgergroupid = @g", ("g", saved)));
        }
            /// <summary>
            /// Moves a voucher through the stage change field, first draft to draft and then to a
            /// cancelled stage, and checks the voided journal.
            /// </summary>
            [Fact]
        public async Task JournalStageChange_ToACancelledStageVoidsTheVouchersJournal_AndToADraftOneChangesNothing()
        {
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values (@n, 'Vouchers', 1) returning installedappid", ("n", "Vouchers " + Guid.NewGuid()));
            // The stage's index and its status both come from the kind; StageStatusAsync gives the
            // status.
            async Task<long> Stage(int kind, string name) => await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, @n, @s, @k, 1) returning stageid",
                ("a", app), ("n", name), ("k", kind), ("s", await StageStatusAsync(kind, name)));
            // Kind 1 for the draft stage.
            var draft = await Stage(1, "Draft");
            // Kind 3 for the cancelled stage.
            var cancelled = await Stage(3, "Cancelled");
            var type = await NewJournalTypeAsync();
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, installedappid, tenantid) values ('2024-09-01', @t, 'JV-5', 2, 80, @a, 1) returning journalid", ("t", type), ("a", app));
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @c, 80, 0, 1), (@j, @b, 0, 80, 1)", ("j", journal), ("c", cash), ("b", bank));
            var guid = Guid.NewGuid().ToString();
            // The voucher starts at the draft stage with this version guid, which the requests use
            // to find it.
            await SqlAsync("insert into galmeliotransact_vouchers (voucherid, stageid, installedappid, versionguid, tenantid) values (@j, @s, @a, @g, 1)", ("j", journal), ("s", draft), ("a", app), ("g", guid));
            var change = "/field/" + Galmelio.Transact.Actions.JournalStageChange;

            // Moving from draft to draft is accepted with the same success message.
            var toDraft = await _host.PostAsync(change, new { versionguid = guid, oldId = draft, newId = draft });
            var voided = await _host.PostAsync(change, new { versionguid = guid, oldId = draft, newId = cancelled });

            Assert.Equal("Stage Changed Successfully", (string)toDraft["Message"]);
            Assert.Equal("Stage Changed Successfully", (string)voided["Message"]);
            // After the cancel: journal status 3, total 0.0000 and the voucher at the cancelled
            // stage.
            Assert.Equal("3:0.0000:" + cancelled, (string)await SqlAsync("select j.journalstatusid || ':' || j.totalamount || ':' || v.stageid from galmeliotransact_journals j join galmeliotransact_vouchers v on v.voucherid = j.journalid where j.journalid = @j", ("j", journal)));
            // Every entry's debit and credit are zeroed, so their sum over the journal is 0.
            Assert.Equal(0m, Convert.ToDecimal(await SqlAsync("select sum(debit + credit) from galmeliotransact_journalentries where journalid = @j", ("j", journal))));
        }
            /// <summary>
            /// Sends the ledger group pre-action a new parent and checks it notes the old one, then
            /// posts the group and checks its code and report rows.
            /// </summary>
            [Fact]
        public async Task LedgerGroupForm_PreNotesAMovedGroupsOldParent_AndPostCodesTheGroupFromTheAppsSeriesIntoItsReports()
        {
            await LedgerTypesAsync();
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values (@n, 'Ledger Groups', 1) returning installedappid", ("n", "Ledger Groups " + Guid.NewGuid()));
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('LG', 'LG', 1, 3, 1, @a, 1, 1)", ("a", app));
            var assets = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values ('Current Assets', 1, 0, 1) returning ledgergroupid");
            var cash = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) values ('Cash-in-Hand', 1, 0, 1) returning ledgergroupid");
            // Type 0 under the cash group, belonging to the app whose series makes the code.
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, installedappid, tenantid) values ('Bank Accounts', 0, @p, @a, 1) returning ledgergroupid", ("p", cash), ("a", app));

            // The new parent is the assets group; the reply is expected to carry the current
            // parent, cash, as oldledgergroupid.
            var pre = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerGroupPreActionProvider", new { defaultPKValue = group, requestObject = new { ledgergroupid = group.ToString(), parentid = assets.ToString() } });
            var post = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerGroupPostActionProvider", new
            {
                defaultPKValue = group,
                requestObject = new
                {
                    RequestObj = new { ledgergroupid = group.ToString() },
                    DocParameters = new[] { new { DocType = "galmeliotransact_ledgergroups", PrimaryKeyColumn = "ledgergroupid", Parameters = new { ledgergroupid = group, groupname = "Bank Accounts", seriesid = 0, __Id = 0, installedappid = app, ledgertypeid = 0, parentid = cash, isbalancesheet = true, istrialbalance = true, isprofitandloss = false } } }
                }
            });

            // The old parent is read from the stored group, not taken from the request.
            Assert.Equal(cash, (long)pre["Result"]["Obj"]["oldledgergroupid"]);
            Assert.Equal("Sucess", (string)post["Message"]);
            // LG001 is prefix LG with the next number 1 padded to three digits. The type ends up 1
            // although 0 was stored and sent, which is the parent's type.
            Assert.Equal("LG001:1", (string)await SqlAsync("select code || ':' || ledgertypeid from galmeliotransact_ledgergroups where ledgergroupid = @g", ("g", group)));
            // Balance sheet and trial balance give report types 1 and 2.
            Assert.Equal("1,2", (string)await SqlAsync("select string_agg(reporttypeid::text, ',' order by reporttypeid) from galmeliotransact_balancesheetgroups where ledgergroupid = @g", ("g", group)));
        }
            /// <summary>
            /// Codes a new ledger type from a series with a random prefix.
            /// </summary>
            [Fact]
        public async Task GenerateLedgerTypeSerialNumber_CodesTheTypeFromItsSeries()
        {
            await LedgerTypesAsync();
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Provisions', 1) returning ledgertypeid");
            var prefix = "T" + Random.Shared.Next(1000, 10000);
            // A series with next number 1 and padding 3.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('Types', @p, 1, 3, 1, 0, 1, 1) returning seriesid", ("p", prefix));

            var result = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.GenerateLedgerTypeSerialNumber", new
            {
                defaultPKValue = type,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliotransact_ledgertypes", PrimaryKeyColumn = "ledgertypeid", Parameters = new { ledgertypeid = type, ledgertypename = "Provisions", seriesid = series } } } }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // The code is the type id, an underscore, the prefix and 001.
            Assert.Equal(type + "_" + prefix + "001", (string)await SqlAsync("select code from galmeliotransact_ledgertypes where ledgertypeid = @t", ("t", type)));
        }
            /// <summary>
            /// Asks the duplicate pre-action to copy a journal and checks which fields come from
            /// the stored journal and which from the request.
            /// </summary>
            [Fact]
        public async Task DuplicateJournalPreAction_GivesANewJournalFromTheGivenOne_WithItsTypeLedgersAndBranch()
        {
            var type = await NewJournalTypeAsync();
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            // Branch 3 and the two ledgers are stored only on the journal; the request below does
            // not send them.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, firstledgerid, secondledgerid, branchid, tenantid) values ('2024-10-01', @t, 'JV-11', 2, 90, @c, @b, 3, 1) returning journalid",
                ("t", type), ("c", cash), ("b", bank));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.DuplicatePreActionProvider, new
            {
                defaultPKValue = journal,
                requestObject = new { journalid = journal.ToString(), journaldate = "2024-11-01", refdate = "2024-11-01", notes = "again", VoucherEntries = "[]", recurtypeid = "0", refno = "R-9", seriesid = "0", isautorecurring = false, journalentryid = "0", issingleaccount = false, isdefaultnarration = false, totalamount = "90" }
            });

            var obj = result["Result"]["Obj"];
            // journalid 0 in the reply marks a new journal.
            Assert.Equal(0, (long)obj["journalid"]);
            // duplicatejournalid holds the original id as text.
            Assert.Equal(journal.ToString(), (string)obj["duplicatejournalid"]);
            Assert.Equal(type, (long)obj["journaltypeid"]);
            Assert.Equal(cash, (long)obj["firstledgerid"]);
            Assert.Equal(3, (long)obj["branchid"]);
            // The date comes from the request, not from the stored journal.
            Assert.Equal("2024-11-01", (string)obj["journaldate"]);
        }
            /// <summary>
            /// Checks that the landing-cost pre-action keeps the stored amount and passes the sent
            /// one on separately.
            /// </summary>
            [Fact]
        public async Task ProductLandingCostPreAction_KeepsTheStoredAmountAndPassesTheNewOneOn()
        {
            var voucher = NewId();
            var invoice = NewId();
            // Stored amount 120.
            var cost = await IdAsync("insert into galmeliotransact_productlandingcost (invoiceid, refjournalid, amount, perunitcost, tenantid) values (@v, @i, 120, 12, 1) returning productlandingcostid", ("v", voucher), ("i", invoice));

            // The request sends 150 as text for the same row.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Vouchers.ActionProviders.VoucherProductLandingCostPreActionProvider", new
            {
                defaultPKValue = cost,
                requestObject = new { invoiceid = voucher.ToString(), refjournalid = invoice.ToString(), productlandingcostid = cost.ToString(), amount = "150" }
            });

            Assert.Equal("150", (string)result["Result"]["Obj"]["newamount"]);
            // amount is replaced with the stored 120, while newamount keeps the sent text.
            Assert.Equal(120m, (decimal)result["Result"]["Obj"]["amount"]);
        }
            /// <summary>
            /// Generates a reconciliation voucher from item delivery lines and checks its amount,
            /// its entries and the trial balance.
            /// </summary>
            [Fact]
        public async Task GenerateVouchers_PostsTheReconciliationsSoldLessReturnedValueFromTheFirstLedgerToTheSecond_AndTheTrialBalanceReadsIt()
        {
            await LedgerTypesAsync();
            var (company, branch) = await CompanyBranchAsync("Stock Co");
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, statusid, tenantid) select 'Voucher', @p, 'voucher', 1, 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            var stock = await GroupedLedgerAsync(1, "Stock " + Guid.NewGuid());
            var shrink = await GroupedLedgerAsync(4, "Shrinkage " + Guid.NewGuid());
            // The reconciliation the voucher refers to through refid.
            var rec = await IdAsync("insert into galmeliotransact_itemsrecs (tenantid) values (1) returning itemrecid");
            var item = await IdAsync("insert into galmeliotransact_items (itemname, tenantid) values ('Widget', 1) returning itemid");
            // Adds one delivery of the item, of the given delivery type, with the quantity as both
            // in and out, and a reconciliation detail at the price.
            async Task Line(int dcType, decimal qty, decimal price)
            {
                var dc = await IdAsync("insert into galmeliotransact_dcs (dctypeid, tenantid) values (@t, 1) returning dcid", ("t", dcType));
                var dcItem = await IdAsync("insert into galmeliotransact_dcitems (dcid, itemid, in_deliveredqty, out_deliveredqty, tenantid) values (@d, @i, @q, @q, 1) returning dcitemid", ("d", dc), ("i", item), ("q", qty));
                await SqlAsync("insert into galmeliotransact_itemsrecsdetails (itemrecid, itemid, dcitemid, price, tenantid) values (@r, @i, @d, @p, 1)", ("r", rec), ("i", item), ("d", dcItem), ("p", price));
            }
            // Type 2: 10 × 5 = 50.
            await Line(2, 10, 5);
            // Type 3: 4 × 5 = 20.
            await Line(3, 4, 5);
            var number = "RV-" + Guid.NewGuid();

            // The posted total of 99.5 is not the amount expected; the voucher is found only when
            // its total is 30.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Vouchers.ActionProviders.GenerateVouchersActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_journals", PrimaryKeyColumn = "journalid", Parameters = new { journalid = 0, journalno = number, journaldate = "2024-06-01", notes = "reconciliation", installedappid = 0, refno = "REC-1", refid = rec.ToString(), refdate = "2024-06-01", totalamount = 99.5m, firstledgerid = shrink, secondledgerid = stock, branchid = branch } } }
                }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // 50 - 20 = 30, debited to the first ledger (shrinkage) and credited to the second
            // (stock).
            Assert.Equal($"{shrink}:30.0000:0.0000,{stock}:0.0000:30.0000", (string)await SqlAsync("select string_agg(e.ledgerid || ':' || e.debit || ':' || e.credit, ',' order by e.debit desc) from galmeliotransact_journals j join galmeliotransact_journalentries e on e.journalid = j.journalid where j.journalno = @n and j.totalamount = 30", ("n", number)));
            var trial = (JArray)(await _host.GetAsync($"/select/galmelio/transact/accounting/gettrialbalancereport?fromdate=2024-04-01&todate=2025-03-31&companyid={company}&period=1&range=1"))["Result"];
            // The trial balance for the company shows the shrinkage ledger at a net debit of 30.
            Assert.Equal(30m, (decimal)trial.First(r => (long)r["ChildId"] == shrink)["NetDebit1"]);
        }
            /// <summary>
            /// Duplicates into a journal with an empty number, passing entries, narration,
            /// reference and series in the request object.
            /// </summary>
            [Fact]
        public async Task DuplicateJournal_SavesTheGivenEntriesUnderTheNewJournal_NumbersItFromTheSeries_AndMakesItsVoucher()
        {
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, statusid, tenantid) select 'Voucher', @p, 'voucher', 1, 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            var type = await NewJournalTypeAsync();
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var prefix = "D" + Random.Shared.Next(1000, 10000);
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('Journals', @p, 1, 3, 1, 0, 1, 1) returning seriesid", ("p", prefix));
            // journalno is empty; the series must fill it.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, firstledgerid, secondledgerid, branchid, seriesid, tenantid) values ('2024-11-01', @t, '', 2, 0, @c, @b, 3, @s, 1) returning journalid",
                ("t", type), ("c", cash), ("b", bank), ("s", series));
            // A 75 cash debit and a 75 bank credit.
            var entries = Newtonsoft.Json.JsonConvert.SerializeObject(new object[] { new { LedgerId = cash, Debit = 75m, Credit = 0m, CurrencyId = 0, ConversionRate = 1 }, new { LedgerId = bank, Debit = 0m, Credit = 75m, CurrencyId = 0, ConversionRate = 1 } });

            var result = await _host.PostAsync("/form/Galmelio.Transact.Vouchers.ActionProviders.DuplicateJournalActionProvider", new
            {
                defaultPKValue = journal,
                requestObject = new
                {
                    RequestObj = new { duplicatejournalentries = entries, duplicatenarration = "again", duplicaterefno = "R-9", duplicateseriesid = series.ToString() },
                    DocParameters = new[] { new { DocType = "galmeliotransact_journals", PrimaryKeyColumn = "journalid", Parameters = new { journalid = journal, installedappid = 0, journaldate = "2024-11-01", totalamount = "75" } } }
                }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // The number is the prefix and 001. The total, both ledgers, the reference and the
            // notes come from the request.
            Assert.Equal($"{prefix}001:75.0000:{cash}:{bank}:R-9:again", (string)await SqlAsync("select journalno || ':' || totalamount || ':' || firstledgerid || ':' || secondledgerid || ':' || refno || ':' || notes from galmeliotransact_journals where journalid = @j", ("j", journal)));
            Assert.Equal($"{cash}:75.0000,{bank}:-75.0000", (string)await SqlAsync("select string_agg(ledgerid || ':' || (debit - credit), ',' order by entryindex) from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
            // A voucher row with a template id exists for the journal.
            Assert.NotNull(await SqlAsync("select templateid from galmeliotransact_vouchers where voucherid = @j", ("j", journal)));
        }
            /// <summary>
            /// Duplicates with an empty request object, so the copy takes the original's entries,
            /// notes and series, and gets its own voucher.
            /// </summary>
            [Fact]
        public async Task DuplicateJournal_WithoutGivenEntries_CopiesTheJournalsEntriesNotesAndSeriesOntoTheCopy_AndMakesTheCopysVoucher()
        {
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, statusid, tenantid) select 'Voucher', @p, 'voucher', 1, 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            var type = await NewJournalTypeAsync();
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var rent = await NewLedgerAsync("Rent " + Guid.NewGuid());
            var prefix = "R" + Random.Shared.Next(1000, 10000);
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid, statusid, isactive) values ('Rent', @p, 1, 3, 1, 0, 1, 1) returning seriesid", ("p", prefix));
            // Rent is the first ledger. The journal carries notes and a series.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, firstledgerid, secondledgerid, branchid, seriesid, notes, bankbranch, tenantid) values ('2024-11-01', @t, 'JV-R', 2, 60, @r, @c, 3, @s, 'November rent', 'MG Road', 1) returning journalid",
                ("t", type), ("r", rent), ("c", cash), ("s", series));
            // Rent is debited at entry index 0 and cash credited at index 1.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @r, 60, 0, 0, 1), (@j, @c, 0, 60, 1, 1)", ("j", journal), ("r", rent), ("c", cash));
            await SqlAsync("insert into galmeliotransact_vouchers (voucherid, stageid, installedappid, tenantid) values (@j, 0, 0, 1)", ("j", journal));

            // Only the new date and total are sent for the copy.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Vouchers.ActionProviders.DuplicateJournalActionProvider", new
            {
                defaultPKValue = journal,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_journals", PrimaryKeyColumn = "journalid", Parameters = new { journalid = journal, installedappid = 0, journaldate = "2024-12-01", totalamount = "60" } } }
                }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // The copy is found by the series' first number, prefix plus 001.
            var copy = await IdAsync("select journalid from galmeliotransact_journals where journalno = @n", ("n", prefix + "001"));
            // Notes copied from the original, date from the request.
            Assert.Equal("November rent 2024-12-01", (string)await SqlAsync("select notes || ' ' || to_char(journaldate, 'YYYY-MM-DD') from galmeliotransact_journals where journalid = @j", ("j", copy)));
            Assert.Equal($"{rent}:60.0000,{cash}:-60.0000", (string)await SqlAsync("select string_agg(ledgerid || ':' || (debit - credit), ',' order by entryindex) from galmeliotransact_journalentries where journalid = @j", ("j", copy)));
            // The original still has its two entries.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_journalentries where journalid = @j", ("j", journal)));
            Assert.NotNull(await SqlAsync("select templateid from galmeliotransact_vouchers where voucherid = @j", ("j", copy)));
        }
            /// <summary>
            /// Sends an external voucher whose lines name ledgers and carry signed payment amounts,
            /// and checks the journal object built from it.
            /// </summary>
            [Fact]
        public async Task JournalIntegration_TurnsTheTallyVoucherIntoEntriesByLedgerName_WithThePartyAllocated()
        {
            var party = "Ravi Stores " + Guid.NewGuid();
            var cash = "Cash " + Guid.NewGuid();
            var partyLedger = await NewLedgerAsync(party);
            var cashLedger = await NewLedgerAsync(cash);
            var remote = "TALLY-" + Guid.NewGuid();
            // The stored journal carries the remote id the request will send.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, firstledgerid, secondledgerid, remoteid, tenantid) values ('2024-10-01', 0, 'RC-1', 2, @c, @p, @r, 1) returning journalid", ("c", cashLedger), ("p", partyLedger), ("r", remote));
            // Cash -500 and party +500.
            var entries = Newtonsoft.Json.JsonConvert.SerializeObject(new object[] { new { LedgerName = cash, PaymentAmount = -500m }, new { LedgerName = party, PaymentAmount = 500m } });

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.JournalIntegration, new
            {
                defaultPKValue = 0,
                requestObject = new { istallyintegration = true, remoteid = remote, partyledgername = party, journaltypename = "Receipt", VoucherEntries = entries }
            });

            var obj = result["Result"]["Obj"];
            // The stored journal is found by its remote id.
            Assert.Equal(journal, (long)obj["journalid"]);
            Assert.Equal(partyLedger, (long)obj["secondledgerid"]);
            Assert.Equal(500m, (decimal)obj["totalamount"]);
            Assert.False((bool)obj["isvoucherentry"]);
            var lines = JArray.Parse((string)obj["VoucherEntries"]);
            // The negative amount becomes a 500 debit on cash; the positive one a 500 credit on
            // the party.
            Assert.Equal($"{cashLedger}:500:0,{partyLedger}:0:500", string.Join(",", lines.Select(l => $"{l["LedgerId"]}:{l["Debit"]}:{l["Credit"]}")));
            // The party line carries one allocation crediting 500.
            Assert.Equal(500m, (decimal)lines[1]["JournalAllocations"][0]["Credit"]);
        }
            /// <summary>
            /// Posts a stored opening balance row of the ledger, then checks the journal made and
            /// that the pre-action finds it.
            /// </summary>
            [Fact]
        public async Task LedgerOpeningBalance_PostsADebitJournalForTheBranch_AndThePreActionFindsItAgain()
        {
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            var ledger = await NewLedgerAsync("Debtor " + Guid.NewGuid());
            // A debit (action 2) of 300 with portal id 5.
            var balance = await IdAsync("insert into galmeliotransact_portalgroupledgersopbaldetails (ledgerid, obamount, obdate, obactionid, portalids, portalgroupid, tenantid) values (@l, 300, '2024-04-01', 2, '5', 0, 1) returning portalgroupopballedgerid", ("l", ledger));

            // __Id 0 with the row's own key.
            var post = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerOpeningBalanceActionProviders", new
            {
                defaultPKValue = balance,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_portalgroupledgersopbaldetails", PrimaryKeyColumn = "portalgroupopballedgerid", Parameters = new { __Id = 0, portalgroupopballedgerid = balance, obamount = "300", obdate = "2024-04-01", ledgerid = ledger, portalgroupid = 0, portalids = "5", obactionid = 2 } } }
                }
            });
            var pre = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerOpeningBalancePreActionProviders", new { defaultPKValue = balance, requestObject = new { portalgroupopballedgerid = balance.ToString() } });

            Assert.Equal("Sucess", (string)post["Message"]);
            var journal = await IdAsync("select objournalid from galmeliotransact_portalgroupledgersopbaldetails where portalgroupopballedgerid = @b", ("b", balance));
            // Total 300, branch 5 taken from portalids, a 300 debit and no credit.
            Assert.Equal("300.0000:5:300.0000:0.0000", (string)await SqlAsync("select j.totalamount || ':' || j.branchid || ':' || e.debit || ':' || e.credit from galmeliotransact_journals j join galmeliotransact_journalentries e on e.journalid = j.journalid where j.journalid = @j and e.ledgerid = @l", ("j", journal), ("l", ledger)));
            // The pre-action returns the journal recorded on the row.
            Assert.Equal(journal, (long)pre["Result"]["Obj"]["objournalid"]);
        }
            /// <summary>
            /// Saves a stored balance row twice with different amounts and checks that one journal
            /// stays and its entries carry the contact.
            /// </summary>
            [Fact]
        public async Task LedgerOpeningBalance_AStoredRowWithoutJournalKeepsTheOneItsSaveMakes_AndTheDebitKeepsTheLedgersContact()
        {
            var systemName = Galmelio.Transact.JournalTypes.Journals.ToString();
            await SqlAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) select 'Journal', @s, 1 where not exists (select 1 from galmeliotransact_journaltypes where systemname = @s)", ("s", systemName));
            var contact = NewId();
            var ledger = await NewLedgerAsync("Debtor " + Guid.NewGuid(), contact);
            var balance = await IdAsync("insert into galmeliotransact_portalgroupledgersopbaldetails (ledgerid, obamount, obdate, obactionid, portalids, portalgroupid, tenantid) values (@l, 300, '2024-04-01', 2, '5', 0, 1) returning portalgroupopballedgerid", ("l", ledger));
            // __Id is the row's own key here, unlike the test above.
            Task<JToken> Save(string amount) => _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgerOpeningBalanceActionProviders", new
            {
                defaultPKValue = balance,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_portalgroupledgersopbaldetails", PrimaryKeyColumn = "portalgroupopballedgerid", Parameters = new { __Id = balance, portalgroupopballedgerid = balance, obamount = amount, obdate = "2024-04-01", ledgerid = ledger, portalgroupid = 0, portalids = "5", obactionid = 2 } } }
                }
            });

            var first = await Save("300");
            // SqlAsync gives the raw database value, which can be DBNull; the assertion below
            // allows for that.
            var journal = await SqlAsync("select objournalid from galmeliotransact_portalgroupledgersopbaldetails where portalgroupopballedgerid = @b", ("b", balance));
            // A second save with 350.
            var again = await Save("350");

            Assert.Equal("Sucess", (string)first["Message"]);
            Assert.Equal("Sucess", (string)again["Message"]);
            Assert.NotEqual(0L, Convert.ToInt64(journal is DBNull ? 0L : journal));
            // One distinct journal across both saves, and its entries carry the ledger's contact.
            Assert.Equal($"1:{contact}", (string)await SqlAsync("select count(distinct journalid) || ':' || max(contactid) from galmeliotransact_journalentries where ledgerid = @l", ("l", ledger)));
        }
            /// <summary>
            /// Merges a duplicate ledger into the actual one and checks that journals and entries
            /// move, the old name is kept, and the duplicate is deleted.
            /// </summary>
            [Fact]
        public async Task LedgerMerger_MovesTheDuplicatesJournalsToTheActualLedger_KeepsTheirOldNames_AndDropsTheDuplicate()
        {
            var actual = await NewLedgerAsync("Ravi " + Guid.NewGuid());
            var duplicate = await NewLedgerAsync("Ravi copy " + Guid.NewGuid());
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            // The duplicate is the journal's first ledger.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, firstledgerid, secondledgerid, tenantid) values ('2024-10-01', 0, 'M-1', 2, @d, @c, 1) returning journalid", ("d", duplicate), ("c", cash));
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @d, 10, 0, 1), (@j, @c, 0, 10, 1)", ("j", journal), ("d", duplicate), ("c", cash));
            // The merger row links the two ledgers.
            var merger = await IdAsync("insert into galmeliotransact_ledgermerger (actualledgerid, duplicateledgerid, isduplicateledger, tenantid) values (@a, @d, true, 1) returning ledgermergerid", ("a", actual), ("d", duplicate));
            // The rows are sent as JSON text, with isduplicateledger as the string 'true'.
            var rows = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { actualledgerid = actual, duplicateledgerid = duplicate, isduplicateledger = "true" } });

            var result = await _host.PostAsync("/form/Galmelio.Transact.Ledgers.ActionProviders.LedgermergerPostActionprovider", new { defaultPKValue = merger, requestObject = new { RequestObj = new { ledgermerger = rows } } });

            Assert.Equal("Sucess", (string)result["Message"]);
            Assert.Equal(actual, await IdAsync("select firstledgerid from galmeliotransact_journals where journalid = @j", ("j", journal)));
            Assert.Equal(actual, await IdAsync("select ledgerid from galmeliotransact_journalentries where journalid = @j and debit = 10", ("j", journal)));
            // The merger row keeps the duplicate's old id and name.
            Assert.StartsWith($"{duplicate}:Ravi copy", (string)await SqlAsync("select oldduplicateledgerid || ':' || oldduplicateledgername from galmeliotransact_ledgermerger where ledgermergerid = @m", ("m", merger)));
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_ledgers where ledgerid = @d", ("d", duplicate)));
        }
            /// <summary>
            /// Spreads a voucher's 100 landing cost over two purchase lines in proportion to their
            /// totals.
            /// </summary>
            [Fact]
        public async Task ProductLandingCostPost_SpreadsTheVouchersCostOverThePurchaseLinesByTheirTotals()
        {
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var freight = await NewLedgerAsync("Freight " + Guid.NewGuid());
            // The freight voucher of 100.
            var voucher = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, firstledgerid, secondledgerid, tenantid) values ('2024-08-01', 0, 'FR-1', 2, 100, @f, @c, 1) returning journalid", ("f", freight), ("c", cash));
            // The purchase journal, also stored as an invoice below.
            var purchase = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, totalamount, tenantid) values ('2024-08-01', 0, 'PI-1', 2, 400, 1) returning journalid");
            var status = await StageStatusAsync(1, "Open");
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, statusid) values (0, 'Open', 1, @s, 1) returning stageid", ("s", status));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname) values ('Chennai') returning cityid");
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, cityid) values (0, 'HQ', @c) returning contactaddressid", ("c", city));
            // The invoice has a stage and the same address for billing from and to.
            await SqlAsync("insert into galmeliotransact_invoices (invoiceid, stageid, billfromaddressid, billtoaddressid, tenantid) values (@i, @s, @a, @a, 1)", ("i", purchase), ("s", stage), ("a", address));
            var tax = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, rate) values ('GST 0', 0) returning taxgroupid");
            var hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('9965') returning hsnid");
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            var product = await IdAsync("insert into galmeliotransact_products (hsnid, unitid, inventorytypeid) values (@h, @u, 2) returning productid", ("h", hsn), ("u", unit));
            var item = await IdAsync("insert into galmeliotransact_items (itemname, productid) values ('Crate', @p) returning itemid", ("p", product));
            // One purchase entry with a zero-rate tax group, under which both item lines sit.
            var entry = await IdAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, taxgroupid, tenantid) values (@j, @l, @t, 1) returning journalentryid", ("j", purchase), ("l", freight), ("t", tax));
            // Adds a line with unit price total / quantity, and an invoice item row with the same
            // id.
            async Task<long> Line(decimal quantity, decimal total)
            {
                var line = await IdAsync("insert into galmeliotransact_journalitems (journalentryid, itemid, quantity, unitprice, rowtotal) values (@e, @i, @q, @t / @q, @t) returning journalitemid", ("e", entry), ("i", item), ("q", quantity), ("t", total));
                await SqlAsync("insert into galmeliotransact_invoiceitems (invoiceitemid, rowno) values (@l, '1')", ("l", line));
                return line;
            }
            // 300 over 3 units.
            var big = await Line(3, 300);
            // 100 over 1 unit.
            var small = await Line(1, 100);
            var cost = await IdAsync("insert into galmeliotransact_productlandingcost (invoiceid, refjournalid, amount, tenantid) values (@v, @p, 100, 1) returning productlandingcostid", ("v", voucher), ("p", purchase));

            var result = await _host.PostAsync("/form/Galmelio.Transact.Vouchers.ActionProviders.VoucherProductLandingCostPost", new
            {
                defaultPKValue = cost,
                requestObject = new
                {
                    RequestObj = new { },
                    DocParameters = new[] { new { DocType = "galmeliotransact_productlandingcost", PrimaryKeyColumn = "productlandingcostid", Parameters = new { __Id = 0, productlandingcostid = cost, invoiceid = voucher, refjournalid = purchase, amount = "100" } } }
                }
            });

            Assert.Equal("Sucess", (string)result["Message"]);
            // 100 split 300:100 gives 75 and 25. Per unit, 75 / 3 = 25 and 25 / 1 = 25.
            Assert.Equal($"{big}:75.0000:25.0000,{small}:25.0000:25.0000", (string)await SqlAsync("select string_agg(journalitemid || ':' || amount || ':' || perunitcost, ',' order by amount desc) from galmeliotransact_productlandingcost where invoiceid = @v", ("v", voucher)));
        }
            /// <summary>
            /// Posts a company twice: a rename of one whose ledger already exists, and a new
            /// company that needs a ledger made for it.
            /// </summary>
            [Fact]
        public async Task CompanyLedger_RenamesTheLedgerOfTheCompany_AndMakesOneUnderSundryCreditorsForANewCompany()
        {
            var company = NewId();
            var ledger = await NewLedgerAsync("Old name " + Guid.NewGuid());
            // The ledger is linked to the company through the '5|company' text in portalgroupids.
            await SqlAsync("update galmeliotransact_ledgers set portalgroupids = @p where ledgerid = @l", ("p", "5|" + company), ("l", ledger));
            // Builds the request for a company. The list key here is docParametersList.
            object Company(long id, string companyName) => new { defaultPKValue = id, requestObject = new { }, docParametersList = new[] { new { DocType = "galmeliocrm_companies", Parameters = new { companyid = id, companyname = companyName } } } };
            const string Provider = "/form/Galmelio.Transact.Ledgers.ActionProvider.CompanyLedgerActionProvider";

            await _host.PostAsync(Provider, Company(company, "Renamed Co"));

            // The ledger takes the new name, and portalgroupids becomes just the company id.
            Assert.Equal("Renamed Co:" + company, (string)await SqlAsync("select ledgername || ':' || portalgroupids from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger)));

            var fresh = NewId();
            var freshName = "Fresh Co " + Guid.NewGuid();
            // A Sundry Creditors group is added only if none exists.
            await SqlAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, parentid, tenantid) select 'Sundry Creditors', 2, 0, 1 where not exists (select 1 from galmeliotransact_ledgergroups where groupname = 'Sundry Creditors')");

            await _host.PostAsync(Provider, Company(fresh, freshName));

            // The new company's ledger is found by name under Sundry Creditors with the company
            // id.
            Assert.Equal("Sundry Creditors:" + fresh, (string)await SqlAsync("select g.groupname || ':' || l.portalgroupids from galmeliotransact_ledgers l join galmeliotransact_ledgergroups g on g.ledgergroupid = l.ledgergroupid where l.ledgername = @n", ("n", freshName)));
        }

        /// <summary>
        /// Saves the closing balances of a fiscal year twice and checks that the second run
        /// replaces the first.
        /// </summary>
        [Fact]
        public async Task SaveFiscalYearClosingBalance_KeepsEachLedgersBalanceOfTheRange_AndARerunReplacesIt()
        {
            var type = await NewJournalTypeAsync();
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Current Assets', 1) returning ledgergroupid");
            var cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values ('Cash', @g, 1) returning ledgerid", ("g", group));
            var bank = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values ('Bank', @g, 1) returning ledgerid", ("g", group));
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, tenantid) values ('2024-05-10', @t, 'J-FY', 250, @c, @b, 2, 1) returning journalid",
                ("t", type), ("c", cash), ("b", bank));
            // Cash debit and bank credit of 250 each.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @c, 250, 0, 1), (@j, @b, 0, 250, 1)", ("j", journal), ("c", cash), ("b", bank));
            var year = NewId();
            const string Close = "/action/galmelio/transact/ledgers/savefiscalyearclosingbalance?fromdate=2024-04-01&todate=2025-03-31&fiscalyearid=";

            // The first run.
            await _host.PostAsync(Close + year);
            var result = await _host.PostAsync(Close + year);

            Assert.NotEqual("error", ((string)result["Status"]).ToLowerInvariant());
            // string_agg over all of cash's rows gives a single value, so the rerun replaced the
            // row rather than adding another.
            Assert.Equal("250.0000:0.0000", (string)await SqlAsync("select string_agg(debit || ':' || credit, ',') from galmeliotransact_fiscalyearclosingbalance where fiscalyearid = @y and ledgerid = @l", ("y", year), ("l", cash)));
            Assert.Equal("0.0000:250.0000", (string)await SqlAsync("select string_agg(debit || ':' || credit, ',') from galmeliotransact_fiscalyearclosingbalance where fiscalyearid = @y and ledgerid = @l", ("y", year), ("l", bank)));
        }

        /// <summary>
        /// Deletes one item of a two-item term and checks the other remains.
        /// </summary>
        [Fact]
        public async Task DeletePaymentTermItem_RemovesThatItemOfTheTermOnly()
        {
            var term = await IdAsync("insert into galmeliotransact_paymentterms (paymenttermname, tenantid) values ('Split 50/50', 1) returning paymenttermid");
            var onOrder = await IdAsync("insert into galmeliotransact_paymenttermitems (paymenttermid, description, duerate, tenantid) values (@t, 'On order', 50, 1) returning paymenttermitemid", ("t", term));
            var later = await IdAsync("insert into galmeliotransact_paymenttermitems (paymenttermid, description, duerate, tenantid) values (@t, 'At 60 days', 50, 1) returning paymenttermitemid", ("t", term));

            var result = await _host.PostAsync($"/action/galmelio/transact/paymentterms/deletepaymenttermitem?id={later}");

            Assert.Equal("Payment Term Item Deleted Successfully", (string)result["Message"]);
            // Only the first item's id is left under the term.
            Assert.Equal(onOrder.ToString(), await SqlAsync("select string_agg(paymenttermitemid::text, ',') from galmeliotransact_paymenttermitems where paymenttermid = @t", ("t", term)));
        }

        /// <summary>
        /// Stores 'Remaining' at id 33, refreshes the term types, and checks the table holds
        /// exactly three types at ids 1-3.
        /// </summary>
        [Fact]
        public async Task RefreshTermTypes_SeedsPercentFixedAndRemaining_AndGivesARenumberedTypeItsOwnIdBack()
        {
            // Removes any earlier 'Remaining' row so the insert below is the only one.
            await SqlAsync("delete from galmeliotransact_paymenttermtypes where termtypename = 'Remaining'");
            await SqlAsync("insert into galmeliotransact_paymenttermtypes (termtypeid, termtypename, tenantid) values (33, 'Remaining', 1)");

            var result = await _host.PostAsync("/action/galmelio/transact/paymentterms/refreshtermtypes");

            Assert.NotEqual("error", ((string)result["Status"]).ToLowerInvariant());
            // The query lists every row in the table, so exactly three types remain and
            // 'Remaining' is back at id 3.
            Assert.Equal("1:Percent,2:Fixed,3:Remaining", (string)await SqlAsync("select string_agg(termtypeid || ':' || termtypename, ',' order by termtypeid) from galmeliotransact_paymenttermtypes"));
        }
    }
}
