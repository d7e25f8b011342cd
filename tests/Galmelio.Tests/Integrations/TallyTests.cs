/*
 * Runs the export providers through the host with ISXML true and checks the XML envelopes they
 * return. One test exports a voucher type from a series row, the other a ledger from a ledger row
 * under its group. Each test seeds one row updated a minute ago, posts the settings and sync
 * window, and looks for its master among the returned envelopes.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Integrations
{
    /// <summary>Tally providers through the host.</summary>
    [Collection("host")]
    public class TallyTests
    {
        private readonly HostFixture _host;

        public TallyTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task VoucherTypesAreExportedAsTallyVoucherTypeMasters()
        {
            // The " & Co" ending puts an ampersand in the name, so the match below must use its
            // XML-escaped form, with & written as &amp;.
            var name = "Sales " + Guid.NewGuid().ToString("N").Substring(0, 8) + " & Co";
            // lastupdateddate one minute back falls inside the window from lastSyncDate to toDate
            // sent below.
            await HostFixture.SqlAsync("insert into unibase_series (seriesname, lastupdateddate, tenantid) values (@n, now() - interval '1 minute', 1)", ("n", name));
            var body = new
            {
                settings = new object[] { new { SettingName = "ISXML", SettingValue = "true" }, new { SettingName = "REMOTEPK", SettingValue = "seriesid", SettingTypeId = 26 } },
                pSettings = new[] { new { SettingTypeId = 32, SettingValue = "http://127.0.0.1:9000" } },
                lastSyncDate = "2000-01-01T00:00:00",
                toDate = "2100-01-01T00:00:00",
                dataApiLogId = "log-1",
                serviceIntegratorId = 1,
                json = "",
                isToDate = false
            };
            var result = await _host.PostAsync("/provider/VoucherTypeTallyProvider/ExecuteRequestAsync", body);
            Assert.Equal("Tally", (string)result["Result"]["Type"]);
            // Type, Url and RemotePkId echo the request. Url is the value of the setting of type
            // 32, and RemotePkId is the REMOTEPK setting's value.
            Assert.Equal("http://127.0.0.1:9000", (string)result["Result"]["Url"]);
            Assert.Equal("seriesid", (string)result["Result"]["RemotePkId"]);
            var escaped = System.Security.SecurityElement.Escape(name);
            // Xml is a JSON array held in a string, with one envelope per element, and any element
            // may hold the master.
            var envelopes = JArray.Parse((string)result["Result"]["Xml"]);
            Assert.Contains(envelopes, e => ((string)e).Contains("<VOUCHERTYPE NAME=\"" + escaped + "\" RESERVEDNAME=\"" + escaped + "\">"));
        }

        [Fact]
        public async Task LedgersAreExportedAsTallyLedgerMastersUnderTheirGroup()
        {
            var name = "Ledger " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var group = await HostFixture.IdAsync("insert into galmeliotransact_ledgergroups (groupname, tenantid) values ('Sundry Debtors', 1) returning ledgergroupid");
            // The opening balance of 500 Dr and the fixed version guid are only filler, since just
            // the name and the group are checked.
            await HostFixture.SqlAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, obamount, obaction, versionguid, lastupdateddate, tenantid) values (@n, @g, 500, 'Dr', 'g-1', now() - interval '1 minute', 1)", ("n", name), ("g", group));
            var body = new
            {
                settings = new object[] { new { SettingName = "ISXML", SettingValue = "true" }, new { SettingName = "REMOTEPK", SettingValue = "ledgerid", SettingTypeId = 26 } },
                pSettings = new[] { new { SettingTypeId = 32, SettingValue = "http://127.0.0.1:9000" } },
                lastSyncDate = DateTime.Now.AddHours(-1).ToString("s"),
                toDate = "2100-01-01T00:00:00",
                dataApiLogId = "log-2",
                serviceIntegratorId = 1,
                json = "",
                isToDate = false
            };
            var result = await _host.PostAsync("/provider/LedgerTallyProvider/ExecuteRequestAsync", body);
            Assert.Equal("ledgerid", (string)result["Result"]["RemotePkId"]);
            var envelopes = JArray.Parse((string)result["Result"]["Xml"]);
            // The parent tag is matched with a space before its closing tag, which is the exact
            // text the envelope must hold.
            Assert.Contains(envelopes, e => ((string)e).Contains("NAME=\"" + name + "\">") && ((string)e).Contains("<PARENT>Sundry Debtors </PARENT>"));
        }
    }
}
