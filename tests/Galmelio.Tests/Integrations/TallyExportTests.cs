/*
 * Exercises host provider routes that exchange XML envelopes with the services host's /tally
 * endpoint. Export providers read rows changed since a last sync date and return their envelopes
 * as a JSON array under Result.Xml. LedgerTallyProvider pushes ledgers given as JSON.
 * OrganizationTallyProvider and PaymentsTallyProvider read back exports posted as XML. Body builds
 * the request every provider call takes, pointing at Url, and ReceiptAsync seeds a balanced cash
 * receipt. Names are tagged with fragments of new GUIDs, so each test can pick out its own rows
 * and envelopes from whatever other tests leave behind.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Integrations
{
    /// <summary>Tally exports and the customer/supplier import through the host, Tally being the outside services' stand-in.</summary>
    [Collection("host")]
    public class TallyExportTests
    {
        /// <summary>
        /// Collection fixture giving the program host, where providers run, and the services host,
        /// where /tally answers.
        /// </summary>
        private readonly HostFixture _host;

        public TallyExportTests(HostFixture host) { _host = host; }

        /// <summary>
        /// The ISXML setting picks XML or JSON mode, and the pSettings entry of type 32 carries the
        /// endpoint URL. lastSyncDate uses the sortable "s" format, for example
        /// 2024-05-10T09:30:00. json carries rows to push, and postData stays empty; tests that
        /// read an export replace it through a JObject.
        /// </summary>
        internal static object Body(string url, DateTime lastSyncDate, bool isXml = true, string json = "") => new
        {
            settings = new object[] { new { SettingName = "ISXML", SettingValue = isXml ? "true" : "false", SettingTypeId = 0 } },
            pSettings = new object[] { new { SettingTypeId = 32, SettingValue = url }, new { SettingTypeId = 3, SettingValue = "busyuser|secret" } },
            lastSyncDate = lastSyncDate.ToString("s"),
            toDate = "2100-01-01T00:00:00",
            dataApiLogId = "1",
            serviceIntegratorId = 1,
            json,
            postData = "",
            isToDate = false
        };

        /// <summary>
        /// Plain concatenation, so the services host's base address must end with "/" for this to
        /// reach its /tally route.
        /// </summary>
        private string Url => _host.Services.BaseAddress + "tally";

        /// <summary>A cash receipt of 1000 from a new party, approved (its stage's kind Paid), with the party's and the cash ledger's entries.</summary>
        internal static async Task<string> ReceiptAsync()
        {
            // Eight hex characters of a new GUID keep the receipt number unique across runs.
            var number = "RC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var party = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid, statusid) values (@n, 1, 1) returning contactid", ("n", "Party " + number));
            // The receipt's stage belongs to no app and takes its status from StageStatusAsync(2).
            var stage = await IdAsync("insert into unibase_stages (stagestatusid, stagename, tenantid) values (@s, 'Approved', 1) returning stageid", ("s", await StageStatusAsync(2)));
            // Journal of type 3 for the party, total 1000, payment mode 1, with now() as its last
            // update so a sync date in the past picks it up.
            var journal = await IdAsync("insert into galmeliotransact_journals (journalno, journaldate, journaltypeid, contactid, totalamount, paymentmodeid, lastupdateddate, tenantid, statusid) values (@n, now(), 3, @c, 1000, 1, now(), 1, 1) returning journalid", ("n", number), ("c", party));
            // The payment row uses the journal's id as its own id, and the receipt number as its
            // version guid.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, paymentamount, paymentmodeid, paymenttypeid, stageid, versionguid, tenantid, statusid) values (@j, @c, 1000, 1, 1, @s, @n, 1, 1)", ("j", journal), ("c", party), ("s", stage), ("n", number));
            var partyLedger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, contactid, tenantid) values (@n, @c, 1) returning ledgerid", ("n", "Party " + number), ("c", party));
            // A new Cash ledger is inserted on every call rather than looked up.
            var cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Cash', 1) returning ledgerid");
            // Party credited 1000 and cash debited 1000, so the two entries balance.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, credit, debit, entryindex, tenantid) values (@j, @p, 1000, 0, 1, 1), (@j, @k, 0, 1000, 2, 1)", ("j", journal), ("p", partyLedger), ("k", cash));
            return number;
        }

        [Fact]
        public async Task BranchChangedSinceTheLastSyncIsExportedAsAGodown()
        {
            var name = "Depot " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The country, state, district and city chain gives the branch address a resolvable
            // city.
            var country = await IdAsync("insert into galmeliocrm_countries (countryname, tenantid, statusid) values ('India', 1, 1) returning countryid");
            var state = await IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid, statusid) values ('Karnataka', @c, 1, 1) returning stateid", ("c", country));
            var district = await IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid, statusid) values ('Bengaluru Urban', @s, 1, 1) returning districtid", ("s", state));
            var city = await IdAsync("insert into galmeliocrm_cities (cityname, districtid, tenantid, statusid) values ('Bengaluru', @d, 1, 1) returning cityid", ("d", district));
            var company = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid, statusid) values ('Galmelio Co', 1, 1) returning contactid");
            // The company row reuses the contact's id as its companyid.
            await SqlAsync("insert into galmeliocrm_companies (companyid, companyname, tenantid, statusid) values (@c, 'Galmelio Co', 1, 1)", ("c", company));
            var branch = await IdAsync("insert into galmeliocrm_contactaddress (contactid, aliasname, cityid, lastupdateddate, tenantid, statusid) values (@c, @n, @city, now(), 1, 1) returning contactaddressid", ("c", company), ("n", name), ("city", city));
            // The branch row reuses the address id as its branchid, tying the branch to that
            // address.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid, branchtypeid, tenantid, statusid) values (@b, @c, 1, 1, 1)", ("b", branch), ("c", company));

            // A last sync five minutes back puts the branch's now() update after it.
            var result = await _host.PostAsync("/provider/BranchTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now.AddMinutes(-5)));

            var envelopes = JArray.Parse((string)result["Result"]["Xml"]);
            // Exactly one envelope names the depot, so it is exported once.
            Assert.Single(envelopes, e => ((string)e).Contains(name));
        }

        [Fact]
        public async Task CustomersAndSuppliersAreImportedFromTallysLedgers()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Each ledger's name and GUID carry the tag, so they stay distinct across runs.
            string Ledger(string name, string group) => "<LEDGER NAME=\"" + name + " " + tag + "\"><GUID>" + name + tag + "</GUID><PARENT>" + group + "</PARENT></LEDGER>";
            // The Import envelope seeds ledgers straight into the services host under three
            // groups: a debtor, a bank account and a creditor.
            var import = "<ENVELOPE><HEADER><TALLYREQUEST>Import</TALLYREQUEST></HEADER><BODY><DATA><TALLYMESSAGE>" + Ledger("Acme Traders", "Sundry Debtors")
                + Ledger("HDFC Bank", "Bank Accounts") + Ledger("Steel Supplier", "Sundry Creditors") + "</TALLYMESSAGE></DATA></BODY></ENVELOPE>";
            (await _host.Services.PostAsync("/tally", new System.Net.Http.StringContent(import))).EnsureSuccessStatusCode();
            // A customer and a supplier the program itself pushed (LedgerTallyProvider writes PARENT inside NAME.LIST).
            var pushed = new[] { new { LedgerId = 1, LedgerName = "Nova Retail " + tag, GroupName = "Sundry Debtors", VersionGuid = "nova-" + tag },
                new { LedgerId = 2, LedgerName = "Iron Works " + tag, GroupName = "Sundry Creditors", VersionGuid = "iron-" + tag } };
            // JSON mode push; the provider answers one line per ledger, joined with "\n" in the
            // order sent.
            var push = await _host.PostAsync("/provider/LedgerTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now, isXml: false, json: JArray.FromObject(pushed).ToString()));
            Assert.Equal("Ledger Nova Retail " + tag + " Saved\nLedger Iron Works " + tag + " Saved", (string)push["Result"]);
            var body = JObject.FromObject(Body(Url, DateTime.Now, isXml: false));
            // The Export request for the Ledger collection is sent as postData in JSON mode.
            body["postData"] = "<ENVELOPE><HEADER><TALLYREQUEST>Export</TALLYREQUEST><TYPE>Collection</TYPE><ID>Ledger</ID></HEADER></ENVELOPE>";

            var result = await _host.PostAsync("/provider/OrganizationTallyProvider/BuildRequestAsync", body);

            var ledgers = JArray.Parse((string)result);
            // The imported debtor keeps its group as LedgerGroupName.
            Assert.Contains(ledgers, l => (string)l["LedgerName"] == "Acme Traders " + tag && (string)l["LedgerGroupName"] == "Sundry Debtors");
            Assert.Contains(ledgers, l => (string)l["LedgerName"] == "Steel Supplier " + tag);
            // The ledger under Bank Accounts is left out, so only the debtor and creditor groups
            // come back.
            Assert.DoesNotContain(ledgers, l => (string)l["LedgerName"] == "HDFC Bank " + tag);
            // Pushed ledgers come back with their VersionGuid as Guid and their group intact.
            Assert.Contains(ledgers, l => (string)l["LedgerName"] == "Nova Retail " + tag && (string)l["Guid"] == "nova-" + tag && (string)l["LedgerGroupName"] == "Sundry Debtors");
            Assert.Contains(ledgers, l => (string)l["LedgerName"] == "Iron Works " + tag && (string)l["Guid"] == "iron-" + tag && (string)l["LedgerGroupName"] == "Sundry Creditors");
        }

        [Fact]
        public async Task ALedgerNamedWithAnAmpersandAndAnAccentIsKeptInTallyAsNamed()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The name mixes an ampersand and an accented letter, both of which need care in XML.
            var name = "Café & Sons " + tag;
            var pushed = new[] { new { LedgerId = 3, LedgerName = name, GroupName = "Sundry Debtors", VersionGuid = "cafe-" + tag } };
            await _host.PostAsync("/provider/LedgerTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now, isXml: false, json: JArray.FromObject(pushed).ToString()));
            var body = JObject.FromObject(Body(Url, DateTime.Now, isXml: false));
            body["postData"] = "<ENVELOPE><HEADER><TALLYREQUEST>Export</TALLYREQUEST><TYPE>Collection</TYPE><ID>Ledger</ID></HEADER></ENVELOPE>";

            var ledgers = JArray.Parse((string)await _host.PostAsync("/provider/OrganizationTallyProvider/BuildRequestAsync", body));

            // Read back by its guid, the ledger's name is unchanged after the push and the export.
            Assert.Contains(ledgers, l => (string)l["Guid"] == "cafe-" + tag && (string)l["LedgerName"] == name);
        }

        [Fact]
        public async Task ALedgerTallyRefusesIsReportedAsNotSaved()
        {
            // A blank name is sent so the push is refused.
            var pushed = new[] { new { LedgerId = 4, LedgerName = "", GroupName = "Sundry Debtors", VersionGuid = "blank-" + Guid.NewGuid().ToString("N") } };

            var push = await _host.PostAsync("/provider/LedgerTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now, isXml: false, json: JArray.FromObject(pushed).ToString()));

            // The refusal comes back in Result, prefixed "ERROR" and naming the ledger id 4.
            Assert.StartsWith("ERROR : Ledger ID '4' LEDGER has no name", (string)push["Result"]);
        }

        [Fact]
        public async Task VouchersOfAnExportGivenInXmlModeAreRead()
        {
            var number = "RV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Default Body, so this runs in XML mode.
            var body = JObject.FromObject(Body(Url, DateTime.Now));
            // One receipt voucher with a single cash ledger entry of -250.00, sent as the export
            // to parse.
            body["postData"] = "<ENVELOPE><BODY><DATA><TALLYMESSAGE><VOUCHER OBJVIEW=\"Accounting Voucher View\"><DATE>20240510</DATE><VOUCHERTYPENAME>Receipt</VOUCHERTYPENAME>"
                + "<VOUCHERNUMBER>" + number + "</VOUCHERNUMBER><PARTYLEDGERNAME>Walk-in " + number + "</PARTYLEDGERNAME><PARTYNAME>Walk-in " + number + "</PARTYNAME><COSTCENTRENAME/><CLASSNAME/>"
                + "<LEDGERENTRIES.LIST><LEDGERNAME>Cash</LEDGERNAME><AMOUNT>-250.00</AMOUNT><ISPARTYLEDGER>No</ISPARTYLEDGER><ISDEEMEDPOSITIVE>Yes</ISDEEMEDPOSITIVE></LEDGERENTRIES.LIST></VOUCHER></TALLYMESSAGE></DATA></BODY></ENVELOPE>";

            // GetData parses the posted XML into rows instead of calling the endpoint.
            var rows = JArray.Parse((string)await _host.PostAsync("/provider/PaymentsTallyProvider/GetData", body));

            var row = Assert.Single(rows);
            Assert.Equal(number, (string)row["VoucherNumber"]);
            // The entry becomes the row's one due and keeps its negative sign: -250.
            Assert.Equal(-250m, (decimal)Assert.Single(row["Dues"])["Amount"]);
        }

        [Fact]
        public async Task ItemGroupsUnitsAndItemsChangedSinceTheLastSyncAreExportedAsStockMasters()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Group and unit are stamped now(); the item reaches both through its product.
            var group = await IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, lastupdateddate, tenantid) values (@n, now(), 1) returning itemgroupid", ("n", "Lubricants " + tag));
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname, lastupdateddate, tenantid) values (@n, now(), 1) returning unitid", ("n", "Nos" + tag));
            var product = await IdAsync("insert into galmeliotransact_products (productname, itemgroupid, unitid, tenantid) values (@n, @g, @u, 1) returning productid", ("n", "Engine Oil " + tag), ("g", group), ("u", unit));
            await SqlAsync("insert into galmeliotransact_items (itemname, sku, productid, versionguid, lastupdateddate, tenantid, statusid) values (@n, @s, @p, @n, now(), 1, 1)", ("n", "Engine Oil " + tag), ("s", "EO-" + tag), ("p", product));
            // One "since" is shared by the three providers, so all three see the same changes.
            var since = DateTime.Now.AddMinutes(-5);

            var groups = JArray.Parse((string)(await _host.PostAsync("/provider/ItemGroupTallyProvider/ExecuteRequestAsync", Body(Url, since)))["Result"]["Xml"]);
            var units = JArray.Parse((string)(await _host.PostAsync("/provider/UnitTallyProvider/ExecuteRequestAsync", Body(Url, since)))["Result"]["Xml"]);
            var items = JArray.Parse((string)(await _host.PostAsync("/provider/ItemTallyProvider/ExecuteRequestAsync", Body(Url, since)))["Result"]["Xml"]);

            // The group is exported with an empty REMOTEID.
            Assert.Single(groups, e => ((string)e).Contains("<STOCKGROUP REMOTEID=\"\" NAME=\"Lubricants " + tag + "\">"));
            Assert.Single(units, e => ((string)e).Contains("<UNIT NAME=\"Nos" + tag + "\""));
            // The item's envelope names its group too, reached through the product.
            Assert.Single(items, e => ((string)e).Contains("Engine Oil " + tag) && ((string)e).Contains("Lubricants " + tag));
        }

        [Fact]
        public async Task DeliveryChallanChangedSinceTheLastSyncIsExportedAsAnInventoryVoucher()
        {
            var number = "DC-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var maker = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid, statusid) values ('Maker', 1, 1) returning contactid");
            // Challan of type 2 whose number is both its dcno and its version guid.
            var dc = await IdAsync("insert into galmeliotransact_dcs (dcno, dcdate, dctypeid, createdby, versionguid, lastupdateddate, tenantid, statusid) values (@n, now(), 2, @c, @n, now(), 1, 1) returning dcid", ("n", number), ("c", maker));
            // An outward line of 5 goes out with its quantity, and its description (the editor's HTML, URL-encoded) as text.
            var item = await IdAsync("insert into galmeliotransact_items (itemname, tenantid, statusid) values (@n, 1, 1) returning itemid", ("n", "Pipe " + number));
            // The description is stored URL-encoded, so the export has to decode it.
            var orderItem = await IdAsync("insert into galmeliotransact_orderitems (itemid, quantity, unitprice, rowtotal, description) values (@i, 5, 10, 50, '%3Cp%3EBlue%3Cbr%3E%3C%2Fp%3E') returning orderitemid", ("i", item));
            // Only an outward quantity of 5, with nothing coming in.
            await SqlAsync("insert into galmeliotransact_dcitems (dcid, orderitemid, in_quantity, out_quantity) values (@d, @o, 0, 5)", ("d", dc), ("o", orderItem));

            var result = await _host.PostAsync("/provider/DcTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now.AddMinutes(-5)));

            var envelopes = JArray.Parse((string)result["Result"]["Xml"]);
            // The voucher is found by the number as both REMOTEID and VOUCHERNUMBER.
            var voucher = Assert.Single(envelopes, e => ((string)e).Contains("<VOUCHER REMOTEID=\"" + number + "\"") && ((string)e).Contains("<VOUCHERNUMBER>" + number + "</VOUCHERNUMBER>"));
            Assert.Contains("<STOCKITEMNAME>Pipe " + number + "</STOCKITEMNAME>", (string)voucher);
            // The quantity is written with four decimals.
            Assert.Contains("<ACTUALQTY>5.0000</ACTUALQTY>", (string)voucher);
            // Parsing the envelope yields the decoded HTML as element text, so it was escaped
            // inside the XML and not left as markup.
            Assert.Equal("<p>Blue<br></p>", (string)Assert.Single(System.Xml.Linq.XElement.Parse((string)voucher).Descendants("BASICUSERDESCRIPTION")));
        }

        [Fact]
        public async Task CashReceiptIsExportedAsAVoucherOfItsAmount()
        {
            var number = await ReceiptAsync();

            // A last sync five minutes back covers the receipt seeded just before.
            var result = await _host.PostAsync("/provider/PaymentsTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now.AddMinutes(-5)));

            var envelopes = JArray.Parse((string)result["Result"]["Xml"]);
            var voucher = Assert.Single(envelopes, e => ((string)e).Contains("<VOUCHERNUMBER>" + number + "</VOUCHERNUMBER>"));
            // The amount is written with four decimals: 1000.0000.
            Assert.Contains("<AMOUNT>1000.0000</AMOUNT>", (string)voucher);
        }

        [Fact]
        public async Task NoLineOfBusinessChangedSinceTheLastSyncIsRefused()
        {
            // A last sync a day ahead leaves no line of business changed since then.
            var result = await _host.PostAsync("/provider/LoBTallyProvider/ExecuteRequestAsync", Body(Url, DateTime.Now.AddDays(1)));

            Assert.Equal("ERROR", (string)result["Status"]);
            // With nothing to send, the provider reports Status "ERROR" and this message.
            Assert.Equal("No Data : CostCenter Not Found in Galmelio.", (string)result["Message"]);
        }
    }
}
