/*
 * Seeds rows with HostFixture's SQL helpers and posts a body built by TallyExportTests.Body to a
 * provider's ExecuteRequestAsync route. It then checks the entries that come back for the changed
 * units, ledgers, receipts, invoices and items. In XML mode, Result.Xml is an array of JSON
 * strings, and each one is picked out by the text of its Sql lookup query. With an ISJSON setting,
 * Result is a JSON array string; a body carrying json is pushed back and answered with a "Saved"
 * message. Names carry a random GUID fragment so rows left by other tests in the shared "host"
 * collection never match.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>Busy exports through the host, Busy being the outside services' stand-in.</summary>
    [Collection("host")]
    public class BusyExportTests
    {
        /// <summary>
        /// Injected by xUnit for the "host" collection; every test goes through its routes and its
        /// in-process services client.
        /// </summary>
        private readonly HostFixture _host;

        public BusyExportTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Appends "busy" to the services base address; the providers are sent there, and the
        /// receipt test queries the same route directly.
        /// </summary>
        private string Url => _host.Services.BaseAddress + "busy";

        /// <summary>
        /// Parses every element of the Xml array from its string and keeps the one whose Sql text
        /// contains name; Single fails the test when no entry or several entries match, so each
        /// name searched must be unique.
        /// </summary>
        private static JObject Entry(JToken xml, string name) => xml.Select(x => JObject.Parse((string)x)).Single(x => ((string)x["Sql"]).Contains(name));

        [Fact]
        public async Task UnitsChangedSinceTheLastSyncAreBusyUnitMasters_AndNoneAskedIsRefused()
        {
            // Eight hex characters of a new GUID make the seeded names unique to this run.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Both units are stamped now(), so they fall after the five-minute-old since below and
            // count as changed.
            await HostFixture.SqlAsync("insert into galmeliotransact_unitofmeasurement (unitname, lastupdateddate, tenantid) values (@a, now(), 1), (@b, now(), 1)", ("a", "Nos" + tag), ("b", "Kg" + tag));
            var since = DateTime.Now.AddMinutes(-5);

            // The default Body mode returns Result.Xml, one entry per changed record.
            var result = await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, since));
            var unit = Entry(result["Result"]["Xml"], "Nos" + tag);
            // Only the header value 8 is asserted, together with the master XML built from the
            // unit name alone.
            Assert.Equal("8", (string)unit["HeaderCollection"]["MasterType"]);
            Assert.Equal("<Unit><Name>Nos" + tag + "</Name></Unit>", (string)unit["HeaderCollection"]["MasterXML"]);
            // The Sql of each entry looks up the unit by type and exact name, which is also the
            // text Entry searches.
            Assert.Equal("select * from Master1 where Mastertype=8 and name='Kg" + tag + "'", (string)Entry(result["Result"]["Xml"], "Kg" + tag)["Sql"]);

            // With isXml false and no json given, the provider refuses with a no-data text. Only
            // the fixed start is asserted, because the "To" part carries the current date.
            var refused = await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, new DateTime(2020, 1, 1), isXml: false));
            Assert.StartsWith("No Data : Units Not Found in Galmelio. From 01 January 2020 To ", (string)refused["Result"]);
        }

        [Fact]
        public async Task LedgersChangedSinceTheLastSyncAreBusyAccounts_DebitNegative()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The group name is what the ledger's ParentGroup shows in the export.
            var group = await HostFixture.IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            // The first ledger is stamped now() with a 500 Dr opening balance. The second is
            // stamped years back, so it falls before since.
            await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, obamount, obaction, lastupdateddate, tenantid) values (@a, @g, 500, 'Dr', now(), 1), (@b, @g, 100, 'Cr', '2010-01-01', 1)", ("a", "Acme " + tag), ("b", "Old " + tag), ("g", group));

            var result = await _host.PostAsync("/provider/LedgerBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            // A Dr opening balance comes out negated, so 500 Dr becomes OPBal -500; StartsWith
            // leaves room for the decimals and tags that follow.
            Assert.StartsWith("<Account><Name>Acme " + tag + "</Name><ParentGroup>Sundry Debtors</ParentGroup><OPBal>-500", (string)Entry(result["Result"]["Xml"], "Acme " + tag)["HeaderCollection"]["MasterXML"]);
            // The old ledger's lastupdateddate predates since, so no entry mentions it.
            Assert.DoesNotContain(result["Result"]["Xml"], x => ((string)x).Contains("Old " + tag));
        }

        [Fact]
        public async Task CashReceiptIsABusyReceiptOfItsAmount_ReadAsJsonAndPushedBack()
        {
            // Seeds a cash receipt and returns the voucher number it is found by, with the party
            // named "Party " plus that number.
            var number = await TallyExportTests.ReceiptAsync();

            var result = await _host.PostAsync("/provider/PaymentsBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            var voucher = (string)Entry(result["Result"]["Xml"], number)["HeaderCollection"]["VchXML"];
            Assert.StartsWith("<Receipt>", voucher);
            // The party line carries the receipt's 1000 with four decimals.
            Assert.Contains("<AccountName>Party " + number + "</AccountName><AmountType>2</AmountType><AmtMainCur>1000.0000</AmtMainCur>", voucher);

            // Converting Body to a JObject lets the settings be replaced before posting.
            var read = JObject.FromObject(TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5), isXml: false));
            // ISJSON true makes Result a JSON array string of records instead of Xml entries.
            read["settings"] = new JArray(new JObject { ["SettingName"] = "ISJSON", ["SettingValue"] = "true" });
            // Other receipts may fall in the same window, so the array is narrowed to this test's
            // voucher number.
            var receipt = JArray.Parse((string)(await _host.PostAsync("/provider/PaymentsBusyProvider/ExecuteRequestAsync", read))["Result"]).Where(p => (string)p["VoucherNumber"] == number);
            // The narrowed records go back as json with isXml false; since is now because only the
            // push is wanted.
            var pushed = await _host.PostAsync("/provider/PaymentsBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now, isXml: false, json: new JArray(receipt).ToString()));
            // Trim because the message is compared without surrounding whitespace.
            Assert.Equal("Voucher " + number + " Saved", ((string)pushed["Result"]).Trim());
            // Asks the services route directly, via SC and Qry headers, for a type-14 voucher with
            // this number; a "z:row" in the reply shows the pushed receipt was stored.
            var query = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "/busy") { Headers = { { "SC", "1" }, { "Qry", "Select VchCode from Tran1 where VchType=14 and VchNo='" + number + "'" } } };
            Assert.Contains("z:row", await (await _host.Services.SendAsync(query)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task ApprovedSalesInvoiceIsABusySale()
        {
            var number = "INV-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // "on conflict do nothing" keeps this insert harmless when type 1 already exists.
            await HostFixture.SqlAsync("insert into galmeliotransact_invoicetypes (invoicetypeid, invoicetypename) values (1, 'Sales') on conflict do nothing");
            var buyer = await HostFixture.IdAsync("insert into galmeliocrm_contacts (contactname, tenantid, statusid) values ('Acme Buyer', 1, 1) returning contactid");
            var branch = await HostFixture.IdAsync("insert into galmeliocrm_contactaddress (contactid, aliasname, tenantid, statusid) values (@c, 'Head Office', 1, 1) returning contactaddressid", ("c", buyer));
            // StageStatusAsync(3) gives the stage the approved kind that the export requires.
            var stage = await HostFixture.IdAsync("insert into unibase_stages (stagestatusid, tenantid) values (@s, 1) returning stageid", ("s", await HostFixture.StageStatusAsync(3)));
            // The journal number doubles as the unique tag; the total is 1180.
            var journal = await HostFixture.IdAsync("insert into galmeliotransact_journals (journalno, journaldate, journaltypeid, contactid, branchid, totalamount, lastupdateddate, tenantid, statusid) values (@n, now(), 1, @c, @b, 1180, now(), 1, 1) returning journalid", ("n", number), ("c", buyer), ("b", branch));
            // The invoice takes the journal's id as its own, so both rows describe one document.
            await HostFixture.SqlAsync("insert into galmeliotransact_invoices (invoiceid, invoicetypeid, organizationid, branchid, stageid, versionguid, lastupdateddate, tenantid, statusid) values (@j, 1, @c, @b, @s, @n, now(), 1, 1)", ("j", journal), ("c", buyer), ("b", branch), ("s", stage), ("n", number));

            var result = await _host.PostAsync("/provider/VoucherBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            var voucher = Entry(result["Result"]["Xml"], number)["HeaderCollection"];
            // The sales invoice maps to voucher type 9 in the header and in the XML.
            Assert.Equal("9", (string)voucher["Vchtype"]);
            Assert.Contains("<VchType>9</VchType><VchNo>" + number + "</VchNo>", (string)voucher["VchXML"]);
            // The branch address alias appears as MasterName2.
            Assert.Contains("<MasterName2>Head Office</MasterName2>", (string)voucher["VchXML"]);
        }

        [Fact]
        public async Task ApprovedDebitNoteAndPurchaseReturnSavedByTheNoteFormAreInTheWholeExport_TheNoteBilledLessItsRefund()
        {
            // Both invoice types are seeded only if absent, because CreditNoteAsync saves
            // documents of types 6 and 4.
            await HostFixture.SqlAsync("insert into galmeliotransact_invoicetypes (invoicetypeid, invoicetypename) values (4, 'Purchase Return'), (6, 'Debit Note') on conflict do nothing");
            // One branch address is shared by the note and the return.
            var branch = await HostFixture.IdAsync("insert into galmeliocrm_contactaddress (aliasname, tenantid, statusid) values ('Head Office', 1, 1) returning contactaddressid");
            // Saves a 300 note of type 6 through the note form. It yields the form response, the
            // sale whose approved stage is reused, and the ledger account that the refund is
            // booked against.
            var (note, sale, _, _, _, account) = await Transact.InvoicesTests.CreditNoteAsync(_host, 300m, "DN" + HostFixture.NewId() + "/", 6, branch);
            // Saves a 1000 return of type 4; bought supplies the item id that the return's
            // ItemName is asserted on.
            var (ret, bought, _, _, _, _) = await Transact.InvoicesTests.CreditNoteAsync(_host, 1000m, "PR" + HostFixture.NewId() + "/", 4, branch);
            // The id and numbers are read from the saved form object under Result.Obj.
            var (noteId, noteNo, retNo) = (long.Parse((string)note["Result"]["Obj"]["journalid"]), (string)note["Result"]["Obj"]["journalno"], (string)ret["Result"]["Obj"]["journalno"]);
            // Both approved (the sale's stage, of kind 3); a refund of 100 allocated against the note.
            await HostFixture.SqlAsync("update galmeliotransact_invoices set stageid = @s where invoiceid in (@n, @r)", ("s", sale.Stage), ("n", noteId), ("r", long.Parse((string)ret["Result"]["Obj"]["journalid"])));
            // Allocation type 2 credits 100 against the note's journal on its account; this is the
            // refund the export subtracts.
            await HostFixture.SqlAsync("insert into galmeliotransact_journalallocs (journalid, alloctypeid, ledgerid, credit, debit, tenantid) values (@j, 2, @l, 100, 0, 1)", ("j", noteId), ("l", account));

            var result = await _host.PostAsync("/provider/VoucherBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));

            var debit = Entry(result["Result"]["Xml"], noteNo)["HeaderCollection"];
            // A debit note exports as voucher type 17, with a "Debit Note" account line for the
            // full 300.
            Assert.Equal("17", (string)debit["Vchtype"]);
            Assert.Contains("<AccountName>Debit Note</AccountName><AmountType>2</AmountType><AmtMainCur>300", (string)debit["VchXML"]);
            // With the numbers here, 300 less the 100 refund gives 200 first, followed by 100.
            Assert.Matches("<RefNo>" + noteNo + "</RefNo>.*<Value1>200.*<Value1>100", (string)debit["VchXML"]); // its own allocation less the refund, then the refund
            var purchaseReturn = Entry(result["Result"]["Xml"], retNo)["HeaderCollection"];
            // A purchase return exports as voucher type 10, with the item and its 1000 amount.
            Assert.Equal("10", (string)purchaseReturn["Vchtype"]);
            Assert.Matches("<PurchaseReturn>.*<VchNo>" + retNo + "</VchNo>.*<ItemName>W-" + bought.Id + "</ItemName>.*<Amt>1000", (string)purchaseReturn["VchXML"]);
        }

        [Fact]
        public async Task ItemReadFromGalmelioOrPushedIsAWholeBusyItemMaster()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var name = "Engine Oil " + tag;
            // The item group and unit names become ParentGroup and MainUnit in the master XML.
            var group = await HostFixture.IdAsync("insert into galmeliotransact_itemgroups (itemgroupname, tenantid) values ('Lubricants', 1) returning itemgroupid");
            var unit = await HostFixture.IdAsync("insert into galmeliotransact_unitofmeasurement (unitname, tenantid) values ('Nos', 1) returning unitid");
            var product = await HostFixture.IdAsync("insert into galmeliotransact_products (productname, itemgroupid, unitid, tenantid) values (@n, @g, @u, 1) returning productid", ("n", name), ("g", group), ("u", unit));
            // The SKU is unique per run, and the entry is found by it; it appears as Alias.
            await HostFixture.SqlAsync("insert into galmeliotransact_items (itemname, sku, productid, versionguid, lastupdateddate, tenantid, statusid) values (@n, @s, @p, @n, now(), 1, 1)", ("n", name), ("s", "EO-" + tag), ("p", product));
            var read = await _host.PostAsync("/provider/ItemBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5)));
            // The master is asserted whole; opening stock and amount are 0 because none was
            // seeded.
            Assert.Equal("<Item><Name>" + name + "</Name><Alias>EO-" + tag + "</Alias><ParentGroup>Lubricants</ParentGroup><MainUnit>Nos</MainUnit><OPStockInMainUnit>0</OPStockInMainUnit><OPAmount>0</OPAmount></Item>",
                (string)Entry(read["Result"]["Xml"], "EO-" + tag)["HeaderCollection"]["MasterXML"]);

            // A record shaped like the JSON read; pushing it needs none of the seeded rows.
            var json = new JArray(new JObject { ["ItemId"] = 5, ["ItemName"] = name, ["SKU"] = "EO1", ["UnitName"] = "Nos", ["ItemGroupName"] = "Lubricants" }).ToString();

            var result = await _host.PostAsync("/provider/ItemBusyProvider/ExecuteRequestAsync", TallyExportTests.Body(Url, DateTime.Now, isXml: false, json: json));

            // The reply names the item by its ItemName.
            Assert.Equal("Item " + name + " Saved", ((string)result["Result"]).Trim());
        }

        [Fact]
        public async Task UnitsReadAsJsonAreTheChangedUnits_AndAnExportGivenNoJsonIsNoData()
        {
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // One unit is stamped now(), so a JSON read from five minutes back includes it.
            await HostFixture.SqlAsync("insert into galmeliotransact_unitofmeasurement (unitname, lastupdateddate, tenantid) values (@a, now(), 1)", ("a", "Box" + tag));
            var read = JObject.FromObject(TallyExportTests.Body(Url, DateTime.Now.AddMinutes(-5), isXml: false));
            read["settings"] = new JArray(new JObject { ["SettingName"] = "ISJSON", ["SettingValue"] = "true" });

            // With ISJSON set, Result parses as an array of unit records carrying UnitName.
            var units = JArray.Parse((string)(await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", read))["Result"]);
            Assert.Contains(units, u => (string)u["UnitName"] == "Box" + tag);

            var none = JObject.FromObject(TallyExportTests.Body(Url, new DateTime(2020, 1, 1), isXml: false));
            // Removing the json key leaves the provider nothing to push, and the old since gives
            // it nothing to read.
            none.Remove("json");
            Assert.StartsWith("No Data : Units Not Found in Galmelio.", (string)(await _host.PostAsync("/provider/UnitBusyProvider/ExecuteRequestAsync", none))["Result"]);
            // The same body on the payments provider yields its own no-data text; Trim strips
            // surrounding whitespace.
            Assert.StartsWith("No Data : Payments/Receipts Not Found in Galmelio.", ((string)(await _host.PostAsync("/provider/PaymentsBusyProvider/ExecuteRequestAsync", none))["Result"]).Trim());
        }
    }
}
