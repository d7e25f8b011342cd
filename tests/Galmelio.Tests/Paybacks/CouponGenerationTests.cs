/*
 * Checks that the coupon generation post-action, run on a generation of ten, makes ten serial
 * numbers as stock rows and one coupon for each, then completes the generation. Setup builds the
 * chain the action walks: the generation and coupon apps with their stages, and the serial numbers
 * app on the stocks table. It also adds numbering series for coupons and for serials, the item
 * with its product, and the item's serial number settings. Finally it adds a current offer whose
 * plan lists the item with a payout of 20. Inserts guarded by "where not exists" leave rows
 * already present from earlier runs or other tests of the shared host alone.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks coupon generation without GRN through the host: the form's post-action generates
    /// the item's serial numbers and a coupon for each of them, for each offer of the item.</summary>
    [Collection("host")]
    public class CouponGenerationTests
    {
        private readonly HostFixture _host;

        public CouponGenerationTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task Generating_ten_coupons_makes_ten_serial_numbers_and_their_coupons_and_completes_the_generation()
        {
            // The generation app gets Open, In Progress and Completed with ref status kinds 1, 2
            // and 3. The generation is posted in Open and must end in Completed.
            var open = await CouponsTests.StageAsync("Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations", "Open", 1);
            await CouponsTests.StageAsync("Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations", "In Progress", 2);
            var completed = await CouponsTests.StageAsync("Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations", "Completed", 3);
            var generated = await CouponsTests.StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "Generated", 2);
            // The serial numbers app is registered on galmeliotransact_stocks with key stockid,
            // which is where the generated serials are counted below.
            await SqlAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, statusid, tenantid) select 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers', 'galmeliotransact_stocks', 'stockid', 1, 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers')");
            await CouponsTests.StageAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "Available", 1);
            var couponsApp = await IdAsync("select installedappid from unibase_stages where stageid = @s", ("s", generated));
            await SqlAsync("insert into unibase_forms (uniquename, forminstalledappid, tenantid) select 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon', @a, 1 where not exists (select 1 from unibase_forms where uniquename = 'Galmelio_Paybacks_Apps_Coupons_CreateCoupon')", ("a", couponsApp));
            // The coupon series is tied to the coupon app's installed app id, with prefix CPN- and
            // padding 6.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid, installedappid) select 'Coupons', 'CPN-', 1, 6, 1, @a where not exists (select 1 from unibase_series where installedappid = @a)", ("a", couponsApp));
            // Contact 7 is created only if missing, with a fixed id rather than a generated one.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid, statusid) select 7, 'User', 1, 1 where not exists (select 1 from galmeliocrm_contacts where contactid = 7)");

            var item = await CouponsTests.ItemAsync();
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement default values returning unitid");
            var lob = await IdAsync("insert into galmeliocmn_lobs default values returning lobid");
            // The product gets a fresh unit and line of business and is attached to the item after
            // the item already exists.
            var product = await IdAsync("insert into galmeliotransact_products (productname, unitid, lobid) values ('Brakes', @u, @l) returning productid", ("u", unit), ("l", lob));
            await SqlAsync("update galmeliotransact_items set productid = @p where itemid = @i", ("p", product), ("i", item));
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, tenantid) values ('Serials', '', 1, 4, 1) returning seriesid");
            // The series format, "SN" followed by the item id, is valid from a day back to a day
            // ahead, so it is current when the action runs. The serial count below matches on this
            // prefix.
            var format = "SN" + item;
            await SqlAsync("insert into unibase_seriesformats (seriesid, seriesformat, fromdate, todate, tenantid) values (@s, @f, now() - interval '1 day', now() + interval '1 day', 1)", ("s", series), ("f", format));
            // The item's serial number settings point at this series; without such settings a
            // coupon request is refused, as CouponsTests shows.
            await SqlAsync("insert into galmeliotransact_serialnumbersettings (itemid, snoseriesid, seriestypeid) values (@i, @s, 3)", ("i", item), ("s", series));
            // The offer runs from ten days back to ten days ahead. Its plan volume's payout value
            // of 20, with percent 0, is the value every coupon is checked for.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, fromdate, todate, tenantid, statusid) values ('Coupons', now() - interval '10 days', now() + interval '10 days', 1, 1) returning offerid");
            var plan = await IdAsync("insert into galmeliotransact_plans (offerid, planname, tenantid, statusid) values (@o, 'Plan', 1, 1) returning planid", ("o", offer));
            await SqlAsync("insert into galmeliotransact_planitems (planid, itemid, tenantid, statusid) values (@p, @i, 1, 1)", ("p", plan), ("i", item));
            await SqlAsync("insert into galmeliotransact_planvolumes (planid, payoutvalue, payoutpercent, tenantid, statusid) values (@p, 20, 0, 1, 1)", ("p", plan));
            var request = await IdAsync("insert into galmeliopaybacks_couponrequests (requestno, itemid, tenantid) values ('CR', @i, 1) returning couponrequestid", ("i", item));
            var app = await IdAsync("select installedappid from unibase_stages where stageid = @s", ("s", open));
            // The generation asks for 10, sits in Open under the generation app, and points at a
            // request for the item.
            var generation = await IdAsync("insert into galmeliopaybacks_coupongenerations (generationno, couponrequestid, generatedquantity, stageid, installedappid, createddate, tenantid) values ('CG', @r, 10, @s, @a, now(), 1) returning coupongenerationid",
                ("r", request), ("s", open), ("a", app));

            // The quantity 10 is sent twice: as a number in the document parameters and as the
            // string "10" in RequestObj.
            var result = await _host.PostAsync("/form/Galmelio.Paybacks.Providers.ActionProviders.CouponGenerationWithoutGRNPostActionProvider", new
            {
                defaultPKValue = generation,
                requestObject = new { DocParameters = new[] { new { DocType = "galmeliopaybacks_coupongenerations", PrimaryKeyColumn = "coupongenerationid", Parameters = new { coupongenerationid = generation, __Id = generation, generatedquantity = 10 } } }, RequestObj = new { generatedquantity = "10" } }
            });

            Assert.Equal("success", (string)result["Message"]);
            Assert.Equal(10L, await IdAsync("select count(*) from galmeliotransact_stocks where refid = @g and itemid = @i and serialno like @f", ("g", generation), ("i", item), ("f", format + "%")));
            // Coupons are joined to their serials by refid1 to the stock id and ref1 to the serial
            // number. A count of 10 therefore means each serial has its own coupon of value 20 in
            // the Generated stage.
            Assert.Equal(10L, await IdAsync("select count(*) from galmeliopaybacks_coupons c join galmeliotransact_stocks s on s.stockid = c.refid1 and s.serialno = c.ref1 where s.refid = @g and c.couponvalue = 20 and c.stageid = @s", ("g", generation), ("s", generated)));
            Assert.Equal(completed, await IdAsync("select stageid from galmeliopaybacks_coupongenerations where coupongenerationid = @g", ("g", generation)));
        }
    }
}
