/*
 * Drives the tax-control and add-contact form actions through the shared host. Each test first
 * seeds rows directly with SqlAsync and IdAsync, then posts a form request to an action provider,
 * and finally checks both the returned Message and the rows left in the database. TaxGroupAsync
 * builds the reference data, Line renders one tax line as JSON, and TaxControlAsync wraps an array
 * of those lines into a request for one group. Requests are posted with ok: false, and the tests
 * read Message whether the save was accepted or refused.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Taxes (012): a tax group's tax lines and a rule's contacts through the host.</summary>
    [Collection("host")]
    public class TaxesTests
    {
        private readonly HostFixture _host;

        public TaxesTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Seeds an agency, a classification, two codes named CGST and SGST under them, and a tax
        /// group with no tax lines, then returns the ids. It is internal static, so other test
        /// classes in the assembly can build the same fixture.
        /// </summary>
        internal static async Task<(long Group, long Code1, long Code2)> TaxGroupAsync()
        {
            // The conflict clause lets repeated calls, from this or other tests, reuse status 1
            // instead of failing on a duplicate key.
            await SqlAsync("insert into unibase_status (statusid) values (1) on conflict do nothing");
            var agency = await IdAsync("insert into galmeliotransact_taxagencies (taxagencyname, tenantid) values ('GST', 1) returning taxagencyid");
            var taxClass = await IdAsync("insert into galmeliotransact_taxclassifications (taxclassname, tenantid) values ('Goods', 1) returning taxclassid");
            var code1 = await IdAsync("insert into galmeliotransact_taxcodes (taxcodename, agencyid, taxclassid, tenantid) values ('CGST', @a, @c, 1) returning taxcodeid", ("a", agency), ("c", taxClass));
            var code2 = await IdAsync("insert into galmeliotransact_taxcodes (taxcodename, agencyid, taxclassid, tenantid) values ('SGST', @a, @c, 1) returning taxcodeid", ("a", agency), ("c", taxClass));
            var group = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, tenantid) values ('GST 18', 1) returning taxgroupid");
            return (group, code1, code2);
        }

        /// <summary>
        /// Each call sends a single DocParameters entry keyed on taxgroupid with a fresh
        /// versionguid. Its installedappid of 5 is the value the first test later reads back from
        /// the saved rows.
        /// </summary>
        private Task<JToken> TaxControlAsync(long group, string lines)
        {
            var document = new { DocType = "galmeliotransact_taxgroups", PrimaryKeyColumn = "taxgroupid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { taxgroupid = group, installedappid = 5, versionguid = Guid.NewGuid().ToString() } };
            return _host.PostAsync("/form/Galmelio.Transact.Taxes.ActionProviders.TaxControlActionProvider",
                new { defaultPKValue = group, requestObject = new { DocParameters = new[] { document }, RequestObj = new { TaxControl = lines } } }, ok: false);
        }

        /// <summary>
        /// The rate fills both Rate and AmountPercent. The tests pass TaxId 0 when adding a line
        /// and an existing taxid when changing one.
        /// </summary>
        private static string Line(long taxId, long code, decimal rate, string from, string to) =>
            $"{{\"TaxId\":{taxId},\"TaxCodeId\":{code},\"LedgerId\":11,\"Rate\":{rate},\"AmountPercent\":{rate},\"TaxRateTypeId\":1,\"TaxStatusId\":1,\"_FromDate\":\"{from}\",\"_ToDate\":\"{to}\",\"IsBranchWiseLedger\":false,\"BranchList\":[{{\"BranchId\":0}}]}}";

        [Fact]
        public async Task TaxControlSavesTheGroupsLinesAndRefusesAToDateBeforeTheFromDate()
        {
            var (group, code1, code2) = await TaxGroupAsync();
            // The to-date 2023-03-31 falls before the from-date 2024-04-01, so the save is
            // refused, and the next check confirms that no tax row was written for the group.
            var refused = await TaxControlAsync(group, "[" + Line(0, code1, 9, "2024-04-01", "2023-03-31") + "]");
            Assert.Equal("To Date must be greater than or equal to From Date", (string)refused["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_taxes where taxgroupid = @g", ("g", group)));

            var saved = await TaxControlAsync(group, "[" + Line(0, code1, 9, "2024-04-01", "2025-03-31") + "," + Line(0, code2, 9, "2024-04-01", "2025-03-31") + "]");
            Assert.Equal("Tax Group Saved Successfully", (string)saved["Message"]);
            // Rows come out ordered by taxcodeid, one per code. Each reads rate 9 stored with four
            // decimals, then installedappid 5 from the request parameters, giving
            // "9.0000:5,9.0000:5".
            Assert.Equal("9.0000:5,9.0000:5", await SqlAsync("select string_agg(rate || ':' || installedappid, ',' order by taxcodeid) from galmeliotransact_taxes where taxgroupid = @g and fromdate = '2024-04-01' and todate = '2025-03-31'", ("g", group)));
        }

        [Fact]
        public async Task TaxControlRefusesARateChangeOnAGroupWithJournalEntries()
        {
            var (group, code1, _) = await TaxGroupAsync();
            // This existing tax line has rate 15, so the expected final value shows the row was
            // left untouched.
            var tax = await IdAsync("insert into galmeliotransact_taxes (taxgroupid, taxcodeid, ledgerid, rate, statusid, tenantid) values (@g, @c, 11, 15, 1, 1) returning taxid", ("g", group), ("c", code1));
            var ledger = await IdAsync("insert into galmeliotransact_ledgers (ledgername, tenantid) values ('Output GST', 1) returning ledgerid");
            var type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, tenantid) values ('Sales', 1) returning journaltypeid");
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journaltypeid, tenantid) values (now(), @t, 1) returning journalid", ("t", type));
            // A journal entry that references the group is what makes the rate change below
            // refused.
            await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, taxgroupid, tenantid) values (@j, @l, 100, @g, 1)", ("j", journal), ("l", ledger), ("g", group));
            // Sending the existing taxid with rate 18 asks to change that line's rate from 15.
            var result = await TaxControlAsync(group, "[" + Line(tax, code1, 18, "2024-04-01", "2025-03-31") + "]");
            Assert.Equal("Cannot modify Tax Rate, Since Transaction Exists With this Tax Group", (string)result["Message"]);
            Assert.Equal(15m, Convert.ToDecimal(await SqlAsync("select rate from galmeliotransact_taxes where taxid = @t", ("t", tax))));
        }

        [Fact]
        public async Task TaxControlImportsALineByNamesOnceAndRefusesAnUnknownTaxCode()
        {
            var (group, gstCode, _) = await TaxGroupAsync();
            // An eight-character random suffix keeps the code name, and the ledger named after it,
            // unique across runs.
            var name = "IGST " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The new code copies its agency and classification from the CGST code of this group.
            var code = await IdAsync("insert into galmeliotransact_taxcodes (taxcodename, agencyid, taxclassid, tenantid) select @n, agencyid, taxclassid, 1 from galmeliotransact_taxcodes where taxcodeid = @c returning taxcodeid", ("n", name), ("c", gstCode));
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Liabilities', 1) returning ledgertypeid");
            var ledgerGroup = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Duties and taxes', @t, 1) returning ledgergroupid", ("t", type));
            // The ledger name matches the LedgerName that Imported sends, so the import can
            // resolve it by name.
            await SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values (@n, @g, 1)", ("n", "Output " + name), ("g", ledgerGroup));
            // Imported lines carry names instead of ids, with rate "9" as a string and type
            // "Percent". The code name is padded with spaces, and this test expects it to resolve
            // anyway.
            string Imported(string codeName) => $"[{{\"TaxId\":0,\"IsPortabilityProvider\":true,\"TaxCodeName\":\" {codeName} \",\"LedgerName\":\"Output {name}\",\"TaxRate\":\"9\",\"TaxRateType\":\"Percent\",\"TaxStatusId\":1," +
                "\"_FromDate\":\"2024-04-01\",\"_ToDate\":\"2025-03-31\",\"IsBranchWiseLedger\":false,\"BranchList\":[]}]";

            // Imported twice at the same rate (and with no branch list), the group keeps one tax of the code.
            Assert.Equal("Tax Group Saved Successfully", (string)(await TaxControlAsync(group, Imported(name)))["Message"]);
            Assert.Equal("Tax Group Saved Successfully", (string)(await TaxControlAsync(group, Imported(name)))["Message"]);
            // After two identical imports only one row exists for the code, so string_agg returns
            // the single value "9.0000".
            Assert.Equal("9.0000", (string)await SqlAsync("select string_agg(rate::text, ',') from galmeliotransact_taxes where taxgroupid = @g and taxcodeid = @c", ("g", group), ("c", code)));

            // A name built from a new GUID matches no tax code.
            var refused = await TaxControlAsync(group, Imported("No code " + Guid.NewGuid()));
            Assert.Equal("Tax Code Doesnot Exist with the given TaxCodeName", (string)refused["Message"]);
        }

        [Fact]
        public async Task AddContactAddsTheContactToAnOrderApprovalAndAPaymentTermRuleOnce()
        {
            // Both forms are registered on the contactdefault table, keyed by contactdefaultid,
            // before any contact is posted.
            foreach (var form in new[] { "Galmelio_Transct_OrderApprovalruleConatct", "Galmelio_Transact_automation_paymenttermrule_includedContacts" })
                await AddFormAsync(form, "galmeliotransact_contactdefault", "contactdefaultid");
            var contact = NewId();
            var rule = NewId();
            // The first body targets an order approval rule, the second a payment term rule with
            // LobId 2. Their key casing differs.
            var requests = new object[]
            {
                new { contactid = contact, OrderApprovalRuleId = rule },
                new { ContactId = contact, PaymentTermRuleId = rule, LobId = 2 },
            };
            foreach (var body in requests)
            {
                var added = await _host.PostAsync("/form/Galmelio.Transact.Taxes.ActionProviders.AddContactPreAction", new { defaultPKValue = 0, requestObject = body }, ok: false);
                Assert.Equal("Customer Added Successfully", (string)added["Message"]);
                // Posting the same body a second time is refused, so each rule holds the contact
                // once.
                var again = await _host.PostAsync("/form/Galmelio.Transact.Taxes.ActionProviders.AddContactPreAction", new { defaultPKValue = 0, requestObject = body }, ok: false);
                Assert.Equal("Customer Already Exist In This Rule", (string)again["Message"]);
            }
            // Ordered by contactdefaultid, the order-approval row fills only the first column and
            // the payment-term row only the second. For rule 42 the expected string is "42|,|42".
            Assert.Equal(rule + "|," + "|" + rule,
                await SqlAsync("select string_agg(coalesce(orderapprovalruleid::text, '') || '|' || coalesce(paymenttermruleid::text, ''), ',' order by contactdefaultid) from galmeliotransact_contactdefault where contactid = @c", ("c", contact)));
        }
    }
}
