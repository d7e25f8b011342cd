/*
 * Drives the loyalty-points scan action and the audit-import form through the host, then checks
 * their effects straight in the database. The scan test ties a fresh organization to an unredeemed
 * coupon through a shared serial and a Retailer tag, then checks the wallet credit, the coupon's
 * scanned flag, a wallet transaction and an audit row. The import test posts a matching serial and
 * then an unknown one. The last test posts no contact at all.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks loyalty-points scan through the host.</summary>
    [Collection("host")]
    public class LoyaltyScanTests
    {
        private readonly HostFixture _host;

        public LoyaltyScanTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ScanningASerialNumberCreditsTheOrganizationsWalletWithItsCouponsPoints()
        {
            // A random id from 1,000,000,000 up to but not including 9,000,000,000 keeps this
            // run's rows apart from other tests that share the host collection. The same id is
            // used as both the contact and the organization.
            var organization = Random.Shared.NextInt64(1_000_000_000, 9_000_000_000);
            // SN- plus the first 10 hex digits of a fresh Guid, for example SN-3f2a9c01bd. The
            // coupon's ref1 and couponno are built from it, so the scan finds this coupon.
            var serial = "SN-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Stage ids come from CouponsTests.StageAsync, given a workflow key and a stage name.
            // The organization goes into Approved and the coupon into UnRedeemed.
            var stage = await CouponsTests.StageAsync("Galmelio_CRM_Organizations_Loyalty", "Approved");
            var unredeemed = await CouponsTests.StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "UnRedeemed");
            await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid, statusid) values (@o, 'Org', 1, 1)", ("o", organization));
            await HostFixture.SqlAsync("insert into galmeliocrm_organizations (organizationid, stageid, statusid, tenantid) values (@o, @s, 1, 1)", ("o", organization), ("s", stage));
            // Contact 7 is inserted only when absent, so repeated runs don't add it twice.
            await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid, statusid) select 7, 'User', 1, 1 where not exists (select 1 from galmeliocrm_contacts where contactid = 7)");
            // Retailer plus the organization id is written again into the coupon's ref3. The tag,
            // its two tagitems and the coupon are all linked through this name.
            var tag = await HostFixture.IdAsync("insert into unibasecmn_tags (tagname, tenantid) values (@n, 1) returning tagid", ("n", "Retailer" + organization));
            var item = await CouponsTests.ItemAsync();
            await HostFixture.SqlAsync("insert into unibasecmn_tagitems (tagid, refid, statusid) values (@t, @o, 1), (@t, @i, 1)", ("t", tag), ("o", organization), ("i", item));
            var coupon = await HostFixture.IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, ref1, refid1, ref3, stageid, validitydate, loyaltypoints) values (@n, @i, @s, 77, @t, @u, now() + interval '30 days', 15) returning couponid",
                ("n", "CP" + serial), ("i", item), ("s", serial), ("t", "Retailer" + organization), ("u", unredeemed));

            // The body is an array holding one selected value. Value carries the organization id
            // as a string, and IsScannedCoupon is the string true.
            var result = await _host.PostAsync("/action/galmelio/paybacks/coupons/loyaltypoints?serialno=" + serial, new[] { new { Value = organization.ToString(), IsScannedCoupon = "true" } });

            Assert.Equal("Ok", (string)result["Status"]);
            // Year 0 is the all-time wallet row, the same one LoyaltyPointsTests reads. 15 is the
            // coupon's loyaltypoints value.
            Assert.Equal(15m, Convert.ToDecimal(await HostFixture.SqlAsync("select points from galmeliopaybacks_loyaltypoints where contactid = @o and year = 0", ("o", organization))));
            Assert.True((bool)await HostFixture.SqlAsync("select loyaltyscanned from galmeliopaybacks_coupons where couponid = @c", ("c", coupon)));
            Assert.Equal(15m, Convert.ToDecimal(await HostFixture.SqlAsync("select points from galmeliopaybacks_loyaltywallettransactions where contactid = @o and couponid = @c", ("o", organization), ("c", coupon))));
            // The audit row is found by organization and serial, and its sku must read BP01.
            Assert.Equal("BP01", await HostFixture.SqlAsync("select sku from galmeliopaybacks_loyaltyaudits where contactid = @o and serialno = @s", ("o", organization), ("s", serial)));
        }

        [Fact]
        public async Task AnAuditImportLineMarksTheContactsAuditOfTheSerialNumberGiftedAndRefusesAnUnknownSerial()
        {
            var organization = Random.Shared.NextInt64(1_000_000_000, 9_000_000_000);
            // The import finds the organization by this sapcin value: C followed by the id.
            var sapCin = "C" + organization;
            var serial = "SN-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var item = await CouponsTests.ItemAsync();
            await HostFixture.SqlAsync("insert into galmeliocrm_organizations (organizationid, sapcin, statusid, tenantid) values (@o, @s, 1, 1)", ("o", organization), ("s", sapCin));
            var stock = await HostFixture.IdAsync("insert into galmeliotransact_stocks (serialno, itemid) values (@s, @i) returning stockid", ("s", serial), ("i", item));
            var audit = await HostFixture.IdAsync("insert into galmeliopaybacks_loyaltyaudits (contactid, stockid, serialno) values (@o, @k, @s) returning loyaltyauditid", ("o", organization), ("k", stock), ("s", serial));
            const string Portability = "/form/Galmelio.Paybacks.Providers.ActionProviders.LoyalityAuditsPortabilityActionProvider";

            // requestObject stands for one import line. gifttedstatus keeps its spelling and is
            // sent as the string true.
            var result = await _host.PostAsync(Portability, new { defaultPKValue = 0, requestObject = new { serialno = serial, sapcin = sapCin, gifteddate = "2026-06-01", gifttedstatus = "true" } });

            Assert.Equal("Ok", (string)result["Status"]);
            // The query also filters on the posted gifteddate. A row flagged without that date
            // returns nothing, and the cast to bool then fails.
            Assert.True((bool)await HostFixture.SqlAsync("select gifttedstatus from galmeliopaybacks_loyaltyaudits where loyaltyauditid = @a and gifteddate = '2026-06-01'", ("a", audit)));
            // ok: false is passed because a refusal is expected here. The message must begin with
            // the posted serial.
            var unknown = await _host.PostAsync(Portability, new { defaultPKValue = 0, requestObject = new { serialno = serial + "X", sapcin = sapCin, gifteddate = "2026-06-01", gifttedstatus = "true" } }, ok: false);
            Assert.Equal(serial + "X Serial Number not found", (string)unknown["Message"]);
        }

        [Fact]
        public async Task ScanWithNoContactSelectedIsRefused()
        {
            // An empty array means no contact was chosen.
            var result = await _host.PostAsync("/action/galmelio/paybacks/coupons/loyaltypoints?serialno=SN0001", new object[0], ok: false);
            Assert.Equal("Please select contact", (string)result["Message"]);
        }
    }
}
