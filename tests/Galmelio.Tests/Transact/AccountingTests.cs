using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>010_GalmelioTransact (ledgers, vouchers, payment terms) through the host.</summary>
    [Collection("host")]
    public class AccountingTests
    {
        private readonly HostFixture _host;

        public AccountingTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static async Task<long> Id(string sql, params (string, object)[] p) => Convert.ToInt64(await Sql(sql, p));

        [Fact]
        public async Task GetPaymentTerm_GivesTheTermOfTheId()
        {
            var name = "Net 30 " + Guid.NewGuid();
            var id = await Id("insert into galmeliotransact_paymentterms (paymenttermname, duedays, statusid, tenantid) values (@n, 30, 1, 1) returning paymenttermid", ("n", name));

            var found = await _host.GetAsync($"/select/galmelio/transact/paymentterms/getpaymentterm?paymenttermid={id}");
            var missing = await _host.GetAsync("/select/galmelio/transact/paymentterms/getpaymentterm?paymenttermid=-1");

            Assert.Equal(name, (string)found["Result"]["PaymentTermName"]);
            Assert.Equal(30, (int)found["Result"]["DueDays"]);
            Assert.Equal(JTokenType.Null, missing["Result"].Type);
        }

        [Fact]
        public async Task GetJournalEntryData_GivesTheEntryOfTheLedgerInTheJournal()
        {
            var type = await Id("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            var cash = await Id("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Cash', 1) returning ledgerid");
            var bank = await Id("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Bank', 1) returning ledgerid");
            var journal = await Id("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, tenantid) values (now(), @t, 'J-1', 250, @c, @b, 2, 1) returning journalid",
                ("t", type), ("c", cash), ("b", bank));
            await Sql("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 250, 0, 1, 1)", ("j", journal), ("l", cash));
            var bankEntry = await Id("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 0, 250, 2, 1) returning journalentryid", ("j", journal), ("l", bank));

            var entry = await _host.GetAsync($"/select/galmelio/transact/vouchers/getjournalentrydata?journalid={journal}&ledgerid={bank}");

            Assert.Equal(bankEntry, (long)entry["Result"]["JournalEntryId"]);
            Assert.Equal(250m, (decimal)entry["Result"]["Credit"]);
            Assert.Equal("Bank", (string)entry["Result"]["LedgerName"]);
        }

        [Fact]
        public async Task GetDefaultVoucherSeries_GivesTheDefaultSeriesOfTheVouchersApp()
        {
            var appKey = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            await Sql("delete from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_Vouchers_App_Vouchers'");
            var app = await Id("insert into unibase_installedapps (uniquename, apptitle, appkeyid, tenantid) values ('Galmelio_Extension_Transact_Vouchers_App_Vouchers', 'Vouchers', @k, 1) returning installedappid", ("k", appKey));
            await Sql("insert into unibase_series (seriesname, appkeyid, installedappid, isdefault, tenantid) values ('Other', @k, @a, 0, 1)", ("k", appKey), ("a", app));
            var series = await Id("insert into unibase_series (seriesname, appkeyid, installedappid, isdefault, tenantid) values ('Cash Vouchers', @k, @a, 1, 1) returning seriesid", ("k", appKey), ("a", app));

            var result = await _host.GetAsync("/select/galmelio/transact/vouchers/getdefaultvoucherseries");

            var value = JObject.Parse((string)result["Result"]);
            Assert.Equal(series, (long)value["seriesId"]);
            Assert.Equal("Cash Vouchers", (string)value["seriesName"]);
            Assert.Equal(app, (long)value["installedAppId"]);
        }
            [Fact]
        public async Task VouchersTemplate_PrintsTheJournalOnceACopy()
        {
            // No sign-in handler gives the user a branch here, so the voucher is printed for branch 0.
            var company = await Id("insert into galmeliocrm_companies (companyname) values ('Acme') returning companyid");
            await Sql("delete from galmeliocrm_branches where branchid = 0");
            await Sql("insert into galmeliocrm_branches (branchid, companyid, phone) values (0, @c, '555')", ("c", company));
            var provider = Galmelio.Transact.TemplateProviders.Vouchers.ToString();
            await Sql("delete from unibase_templates where providername = @p", ("p", provider));
            var template = await Id("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Voucher', @p, @t, 1) returning templateid",
                ("p", provider), ("t", "<h1>{{CopyTitle}} {{journalno}}</h1><table><tr id=\"item-row\"><td></td></tr></table><p>{{Totaldebit}}</p>"));
            await Sql("insert into unibase_templatecopyitems (templateid, copyitemname, displayindex) values (@t, 'Original', 1), (@t, 'Duplicate', 2)", ("t", template));
            var type = await Id("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            var cash = await Id("insert into galmeliotransact_ledgers (ledgername, code, tenantid) values ('Cash', 'C1', 1) returning ledgerid");
            var bank = await Id("insert into galmeliotransact_ledgers (ledgername, code, tenantid) values ('Bank', 'B1', 1) returning ledgerid");
            var number = "JV-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var journal = await Id("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, branchid, tenantid) values (now(), @t, @n, 250, @c, @b, 2, 0, 1) returning journalid",
                ("t", type), ("n", number), ("c", cash), ("b", bank));
            await Sql("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @c, 250, 0, 1, 1), (@j, @b, 0, 250, 2, 1)", ("j", journal), ("c", cash), ("b", bank));

            var html = (string)await _host.PostAsync($"/provider/VouchersTemplateProvider/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={journal}");
            var none = (string)await _host.PostAsync("/provider/VouchersTemplateProvider/GetHtmlAsync?TemplateId=0&IsExcise=false&Id=-1");

            Assert.Contains("<h1>Original " + number + "</h1>", html);
            Assert.Contains("<h1>Duplicate " + number + "</h1>", html);
            Assert.Contains("<p class='pagebreak'></p>", html);
            Assert.Contains("<td align='left'>Cash</td>", html);
            Assert.Contains("<td align='left'>Bank</td>", html);
            Assert.Contains("<p>250.00</p>", html);
            Assert.Equal("Voucher Not Found", none);
        }
            private static async Task<long> NewLedgerAsync(string name, long contact = 0)
        {
            var type = await Id("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await Id("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Current Assets', @t, 1) returning ledgergroupid", ("t", type));
            return await Id("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, contactid, statusid, tenantid) values (@n, @g, @c, 1, 1) returning ledgerid", ("n", name), ("g", group), ("c", contact));
        }

        [Fact]
        public async Task GetLedgerByLedgerId_GivesTheLedgerWithItsGroup()
        {
            var name = "Ledger " + Guid.NewGuid();
            var ledger = await NewLedgerAsync(name);

            var result = await _host.GetAsync($"/select/galmelio/transact/ledgers/getledgerbyledgerid?ledgerid={ledger}");

            Assert.Equal(name, (string)result["Result"]["LedgerName"]);
            Assert.Equal("Current Assets", (string)result["Result"]["LedgerGroupName"]);
        }

        [Fact]
        public async Task LedgerAutoComplete_FindsByNameOrContactPhoneWithTheBalance_AndEndsWithCreateNew()
        {
            var word = "Zq" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var phone = Random.Shared.NextInt64(1_000_000_000, 9_999_999_999).ToString();
            var contact = await Id("insert into galmeliocrm_contacts (contactname, phoneno, tenantid) values ('Buyer', @p, 1) returning contactid", ("p", phone));
            var byName = await NewLedgerAsync(word + " Sales");
            var byPhone = await NewLedgerAsync("Buyer account " + Guid.NewGuid(), contact);
            var type = await Id("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            var journal = await Id("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, 'J-2', 2, 1) returning journalid", ("t", type));
            await Sql("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, tenantid) values (@j, @l, 120, 20, 1)", ("j", journal), ("l", byName));

            var named = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/ledgerautocomplete?term={word}"))["Result"];
            var phoned = (JArray)(await _host.GetAsync($"/select/galmelio/transact/ledgers/ledgerautocomplete?term={phone}"))["Result"];

            Assert.Equal(2, named.Count);
            Assert.Equal(byName.ToString(), (string)named[0]["Id"]);
            Assert.Equal(100m, decimal.Parse((string)named[0]["AddlData"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("-1", (string)named[1]["Id"]);
            Assert.Contains(phoned, o => (string)o["Id"] == byPhone.ToString());
        }
            [Fact]
        public async Task UpdateBalSheetIndexes_OrdersTheGroupsAsGiven_AndAllBalanceSheetsListsThemSo()
        {
            var report = Random.Shared.Next(1000, 1_000_000);
            var assets = await Id("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Assets', 1) returning ledgergroupid");
            var income = await Id("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Income', 1) returning ledgergroupid");
            var first = await Id("insert into galmeliotransact_balancesheetgroups (ledgergroupid, reporttypeid, index, tenantid) values (@g, @r, 1, 1) returning balsheetid", ("g", assets), ("r", report));
            var second = await Id("insert into galmeliotransact_balancesheetgroups (ledgergroupid, reporttypeid, index, tenantid) values (@g, @r, 2, 1) returning balsheetid", ("g", income), ("r", report));

            var updated = await _host.PostAsync("/action/galmelio/transact/ledgers/UpdateBalSheetIndexes", new { balsheetids = $"[{second}, {first}]", reporttypeid = report.ToString() });
            var empty = await _host.PostAsync("/action/galmelio/transact/ledgers/UpdateBalSheetIndexes", new { balsheetids = "[]", reporttypeid = report.ToString() });
            var list = (JArray)(await _host.PostAsync($"/action/galmelio/transact/ledgers/AllBalanceSheets?Reporttypeid={report}"))["Result"];

            Assert.NotEqual("error", ((string)updated["Status"]).ToLowerInvariant());
            Assert.Equal("error", ((string)empty["Status"]).ToLowerInvariant());
            Assert.Equal(new[] { "Income", "Assets" }, list.Select(r => (string)r["groupname"]).ToArray());
            Assert.Equal(1, (int)list[0]["index"]);
        }
            [Fact]
        public async Task SaveReconcile_StampsTheEntriesWithTheReconcileNumberAndDate()
        {
            var type = await Id("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            var journal = await Id("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, 'J-3', 2, 1) returning journalid", ("t", type));
            var byId = await Id("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, tenantid) values (@j, @l, 75, 1) returning journalentryid", ("j", journal), ("l", bank));
            var other = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var byLedger = await Id("insert into galmeliotransact_journalentries (journalid, ledgerid, credit, tenantid) values (@j, @l, 75, 1) returning journalentryid", ("j", journal), ("l", other));

            var result = await _host.PostAsync("/action/galmelio/transact/ledgers/savereconcile", new[]
            {
                new { JournalId = journal, LedgerId = bank, JournalEntryId = byId, ReconciliationDetailsId = 0, BankReconcileId = 0, ReconcileNo = "R-1", ReconcileDate = "05/03/2024" },
                new { JournalId = journal, LedgerId = other, JournalEntryId = 0L, ReconciliationDetailsId = 0, BankReconcileId = 0, ReconcileNo = "R-2", ReconcileDate = "06/03/2024" }
            });

            Assert.NotEqual("error", ((string)result["Status"]).ToLowerInvariant());
            Assert.Equal("R-1 2024-03-05", (string)await Sql("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byId)));
            Assert.Equal("R-2 2024-03-06", (string)await Sql("select reconcileno || ' ' || to_char(reconciledate, 'YYYY-MM-DD') from galmeliotransact_journalentries where journalentryid = @e", ("e", byLedger)));
        }
            [Fact]
        public async Task FiscalYearPost_SavesThePartition_PointsTheYearAtIt_AndMakesThePartitionTables()
        {
            var parent = "tc_fyparts_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await Sql($"create table {parent} (id bigint, partitionid bigint) partition by list (partitionid)");
            await Sql("update unibase_doctypes set enablepartition = false");
            await Sql("insert into unibase_doctypes (doctypename, tablename, enablepartition, tenantid) values (@n, @n, true, 1)", ("n", parent));
            var year = await Id("insert into galmeliotransact_fiscalyears (fiscalyearname, tenantid) values ('FY 25-26', 1) returning fiscalyearid");
            var key = Galmelio.Transact.Actions.FiscalYearPostAction.ToString();

            await _host.PostAsync("/form/" + key, new
            {
                defaultPKValue = year,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_fiscalyears", Parameters = new { fiscalyearid = year, fiscalyearname = "FY 25-26", fromdate = "2025-04-01", todate = "2026-03-31", partitionid = 0 } } }
                }
            });

            var partition = Convert.ToInt64(await Sql("select partitionid from galmeliotransact_fiscalyears where fiscalyearid = @y", ("y", year)));
            Assert.NotEqual(0, partition);
            Assert.Equal("FY 25-26", (string)await Sql("select partitionname from unibase_partitions where partitionid = @p and refid = @y", ("p", partition), ("y", year)));
            Assert.Equal(parent + "_" + partition, (string)await Sql("select partitiontablename from unibase_partitionlogs where partitionid = @p", ("p", partition)));
            Assert.Equal(1L, Convert.ToInt64(await Sql("select count(*) from pg_tables where tablename = @t", ("t", parent + "_" + partition))));
        }
        [Fact]
        public async Task LedgerPreAction_TakesTheStoredCodeOfAnExistingLedger_AndMarksDebitAndBlanksAsZero()
        {
            var ledger = await NewLedgerAsync("Pre " + Guid.NewGuid());
            var group = Convert.ToInt64(await Sql("select ledgergroupid from galmeliotransact_ledgers where ledgerid = @l", ("l", ledger)));
            await Sql("update galmeliotransact_ledgers set code = 'L-7', objournalid = 0 where ledgerid = @l", ("l", ledger));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.LedgerPreAction, new
            {
                requestObject = new { ledgerid = ledger, ledgergroupid = group, obaction = "Dr", applytypeid = "", code = "" }
            });

            var obj = result["Result"]["Obj"];
            Assert.Equal("L-7", (string)obj["code"]);
            Assert.Equal(2, (int)obj["obactionid"]);
            Assert.Equal(0, (int)obj["applytypeid"]);
            Assert.Equal(group, (long)obj["oldledgergroupid"]);
        }
        [Fact]
        public async Task BankReconciliationPreAction_RefusesANewStatementOverlappingAnImportedOne()
        {
            await Sql("insert into unibase_installedapps (uniquename, tenantid) select 'Galmelio_Extension_Transact_BankReconcile_App_BankReconcile', 1 where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_BankReconcile_App_BankReconcile')");
            var app = await Id("select installedappid from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_BankReconcile_App_BankReconcile' order by installedappid limit 1");
            var status = await Id("insert into unibase_stagestatus (refstatusid, stagestatusname) values (2, 'Reconciled') returning stagestatusid");
            var stage = await Id("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Reconciled', @s, 1) returning stageid", ("a", app), ("s", status));
            var bank = await NewLedgerAsync("Bank " + Guid.NewGuid());
            await Sql("insert into galmeliotransact_reconciliation (ledgerid, fromdate, todate, filepathname, stageid, tenantid) values (@l, '2024-03-10', '2024-03-20', 'march.csv', @s, 1)", ("l", bank), ("s", stage));

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.BankReconcilitionPreAction, new
            {
                requestObject = new { ledgerid = bank, fromdate = "2024-03-01", todate = "2024-03-31", filepathid = "" }
            });

            Assert.Equal("417", (string)result["Code"]);
            Assert.Contains("Statement already imported", (string)result["Message"]);
        }
        [Fact]
        public async Task JournalEntriesPostAction_SavesTheVoucherEntriesOfTheJournal()
        {
            var type = await Id("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            var journal = await Id("insert into galmeliotransact_journals (journaldate, journaltypeid, journalno, journalstatusid, tenantid) values (now(), @t, 'JV-9', 2, 1) returning journalid", ("t", type));
            var cash = await NewLedgerAsync("Cash " + Guid.NewGuid());
            var sales = await NewLedgerAsync("Sales " + Guid.NewGuid());
            await Sql("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            var entries = Newtonsoft.Json.JsonConvert.SerializeObject(new object[] { new { LedgerId = cash, Debit = 40m }, new { LedgerId = sales, Credit = 40m } });

            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.JournalEntry, new
            {
                defaultPKValue = journal,
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_journals", Parameters = new { journalid = journal, journalno = "JV-9", journaldate = "2024-03-05T00:00:00", notes = "cash sale", installedappid = 0L } } },
                    RequestObj = new { isNew = false, VoucherEntries = entries }
                }
            });

            Assert.Equal("Ok", (string)result["Status"]);
            Assert.Equal(40m, Convert.ToDecimal(await Sql("select debit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", cash))));
            Assert.Equal(40m, Convert.ToDecimal(await Sql("select credit from galmeliotransact_journalentries where journalid = @j and ledgerid = @l", ("j", journal), ("l", sales))));
        }
            [Fact]
        public async Task GetLobLedgerSetting_GivesTheSettingOfTheLobAndBranchWithItsLedger()
        {
            var lob = Random.Shared.NextInt64(1_000_000, 1_000_000_000);
            var guid = Guid.NewGuid().ToString();
            var ledger = await NewLedgerAsync("Discount " + guid);
            var lobLedger = await Id("insert into galmeliotransact_lobledgers (lobid, updateguid, tenantid) values (@l, @g, 1) returning lobledgerid", ("l", lob), ("g", guid));
            await Sql("insert into galmeliotransact_lobledgersettings (lobid, branchid, settingname, settingvalue1, updateguid, tenantid) values (@l, 0, 'DiscountLedger', @v, @g, 1), (@l, 0, 'RoundOffLedger', '0', @g, 1)",
                ("l", lob), ("v", ledger.ToString()), ("g", guid));

            var result = await _host.GetAsync($"/select/galmelio/transact/ledgers/getlobledgersetting?lobid={lob}&settingname=DiscountLedger&branchid=0");

            Assert.Equal(lobLedger, (long)result["Result"]["LobLedgerId"]);
            Assert.Equal(ledger.ToString(), (string)result["Result"]["SettingValue1"]);
            Assert.Equal("Discount " + guid, (string)result["Result"]["LedgerName"]);
            Assert.Equal("All", (string)result["Result"]["BranchName"]);
        }
    }
}
