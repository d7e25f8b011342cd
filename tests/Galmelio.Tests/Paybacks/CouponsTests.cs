/*
 * Exercises the coupon reads and actions and the coupon forms' providers through the host; each
 * test seeds its rows with SQL and posts forms under NS. StageAsync and ItemAsync are shared with
 * CouponGenerationTests. StageAsync makes sure tenant 1, the named installed app and a named stage
 * exist, and returns the stage id; ItemAsync makes a fresh item with a random key. Tests read
 * results from both the provider's reply and the tables, so a form's answer and what it stored are
 * checked against each other. Stages are found by name, so a stage made by an earlier test or run
 * is reused.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Paybacks
{
    /// <summary>031_GalmelioPaybacks coupons through the host: the coupon and generation reads and actions, and the
    /// coupon forms' providers (/form/{class name}).</summary>
    [Collection("host")]
    public class CouponsTests
    {
        private readonly HostFixture _host;

        public CouponsTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Prefix of the form path, to which the provider's class name is appended, as in NS +
        /// "SchemeActionProvider".
        /// </summary>
        private const string NS = "/form/Galmelio.Paybacks.Providers.ActionProviders.";

        /// <summary>
        /// Random key from 1,000,000,000 up to but not including 9,000,000,000, for rows whose id
        /// the test supplies itself.
        /// </summary>
        private static long NewId() => Random.Shared.NextInt64(1_000_000_000, 9_000_000_000);

        /// <summary>The installed app of the unique name (the providers find it by it), made once, and its stage of the
        /// name given (made when missing) with the stage status given, of the kind (ref status) given.</summary>
        internal static async Task<long> StageAsync(string app, string stage, int refStatus = 1, string status = "Active")
        {
            // Tenant 1 is inserted only when absent, so every app and stage made here can carry
            // tenantid 1.
            await SqlAsync("insert into unibase_tenants (tenantid, tenantname, statusid) select 1, 'Tenant', 1 where not exists (select 1 from unibase_tenants where tenantid = 1)");
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, statusid, tenantid) select @u, @u, 1, 1 where not exists (select 1 from unibase_installedapps where uniquename = @u)", ("u", app));
            // min(installedappid) picks a single id even when more than one row carries this
            // unique name.
            var appId = await IdAsync("select min(installedappid) from unibase_installedapps where uniquename = @u", ("u", app));
            var found = await SqlAsync("select stageid from unibase_stages where installedappid = @a and stagename = @s", ("a", appId), ("s", stage));
            // An existing stage is returned as it is, so refStatus and status only matter when the
            // stage is first made. A stage made earlier with another status keeps that status.
            if (found != null) return Convert.ToInt64(found);
            // The status row for the ref status kind and name comes from StageStatusAsync, and the
            // new stage is then inserted under the app.
            var statusId = await StageStatusAsync(refStatus, status);
            return await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid, statusid) values (@a, @s, @t, 1, 1) returning stageid",
                ("a", appId), ("s", stage), ("t", statusId));
        }

        internal static async Task<long> ItemAsync()
        {
            // Each call inserts a new item with a NewId key, name Brake Pad and SKU BP01, so tests
            // never share an item.
            return await IdAsync("insert into galmeliotransact_items (itemid, itemname, sku) values (@i, 'Brake Pad', 'BP01') returning itemid", ("i", NewId()));
        }

        /// <summary>
        /// Builds one DocParameters entry from the document type, the primary key column and the
        /// row's parameters.
        /// </summary>
        private static object Doc(string docType, string pk, object parameters) =>
            new { DocType = docType, PrimaryKeyColumn = pk, Parameters = parameters };

        [Fact]
        public async Task Coupon_reads_find_an_unredeemed_coupon_and_a_requests_generations_and_refresh_activates_delivered_coupons()
        {
            var item = await ItemAsync();
            var unredeemed = await StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "UnRedeemed");
            var inactive = await StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "In-Active");
            var couponNo = "CP-" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var coupon = await IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, stageid, validitydate, couponvalue, tenantid) values (@n, @i, @s, now() + interval '30 days', 25, 1) returning couponid",
                ("n", couponNo), ("i", item), ("s", unredeemed));

            // The redeem lookup finds the coupon by its number. ItemName comes back as the SKU and
            // the name joined by " - ", here "BP01 - Brake Pad".
            var found = (JObject)(await _host.GetAsync("/select/galmelio/paybacks/coupons/getradeemcoupon?couponno=" + couponNo))["Result"];
            Assert.Equal(coupon, (long)found["CouponId"]);
            Assert.Equal("UnRedeemed", (string)found["StageName"]);
            Assert.Equal("BP01 - Brake Pad", (string)found["ItemName"]);

            // One request with one generation of 10. Looking up by generation id gives one object,
            // and looking up by request id gives a list that must hold exactly that generation.
            var request = await IdAsync("insert into galmeliopaybacks_couponrequests (requestno, itemid, tenantid) values ('CR', @i, 1) returning couponrequestid", ("i", item));
            var generation = await IdAsync("insert into galmeliopaybacks_coupongenerations (generationno, couponrequestid, generatedquantity, tenantid) values ('CG', @r, 10, 1) returning coupongenerationid", ("r", request));
            var one = (JObject)(await _host.GetAsync("/select/galmelio/paybacks/coupons/getcoupongenerations?coupongenerationid=" + generation))["Result"];
            Assert.Equal(item, (long)one["ItemId"]);
            var list = (JArray)(await _host.GetAsync("/select/galmelio/paybacks/coupons/getcoupongenerations?couponrequestid=" + request))["Result"];
            Assert.Equal(generation, (long)Assert.Single(list)["CouponGenerationId"]);
            // A draft coupon of the batch whose Ref1 starts "#E" gives its contact product the serial after its index.
            var draft = await IdAsync("select coalesce((select s.stageid from unibase_stages s join unibase_stagestatus t on t.stagestatusid = s.stagestatusid where t.refstatusid = 1 order by s.stageindex, s.stageid limit 1), 1)");
            var productGeneration = NewId();
            // Every draft coupon of the batch takes the first one's values (validity, points).
            await SqlAsync("insert into galmeliopaybacks_coupons (couponno, itemid, coupongenerationid, generationid, couponindex, ref1, stageid, validitydate, bizloyaltypoints, tenantid) values (@n, @i, @g, @pg, 41, '#E1234567', @s, current_date + 60, 5, 1)",
                ("n", couponNo + "E"), ("i", item), ("g", generation), ("pg", productGeneration), ("s", draft));
            // The second coupon has index 42, ref1 'X', 90 days' validity and 7 points, unlike the
            // first's 60 days and 5 points. A single distinct pair afterwards shows that both were
            // rewritten to one set of values.
            await SqlAsync("insert into galmeliopaybacks_coupons (couponno, itemid, coupongenerationid, couponindex, ref1, stageid, validitydate, bizloyaltypoints, tenantid) values (@n, @i, @g, 42, 'X', @s, current_date + 90, 7, 1)",
                ("n", couponNo + "F"), ("i", item), ("g", generation), ("s", draft));
            // The contact product under the first coupon's generationid starts with an empty
            // serial.
            await SqlAsync("insert into galmeliocrm_contactproducts (generationid, serialno, tenantid) values (@pg, '', 1)", ("pg", productGeneration));
            var resaved = await _host.PostAsync("/action/galmelio/paybacks/coupons/resavecoupongeneration?coupongenerationid=" + generation);
            Assert.Equal("Coupons Regenerated Sucessfully", (string)resaved["Message"]);
            // The first coupon's index is 41, so the serial is 42 zero-padded to ten digits:
            // "0000000042".
            Assert.Equal("0000000042", await SqlAsync("select serialno from galmeliocrm_contactproducts where generationid = @pg", ("pg", productGeneration)));
            // Two checks are folded into one string: the number of the batch's coupons with those
            // validities that now have lastupdateddate, and the number of distinct (validity,
            // points) pairs among them.
            Assert.Equal("2 rewritten, 1 value", await SqlAsync("select count(*) || ' rewritten, ' || count(distinct (validitydate, bizloyaltypoints)) || ' value' from galmeliopaybacks_coupons where coupongenerationid = @g and lastupdateddate is not null and validitydate in (current_date + 60, current_date + 90)", ("g", generation)));

            // A serial number delivered on a challan (its stock row gone out) activates its in-active coupon.
            var stock = await IdAsync("insert into galmeliotransact_stocks (serialno, itemid, outwarddcitemid, currentparentid, currentparentname) values (@s, @i, 9, 300, 'Org 300') returning stockid", ("s", couponNo), ("i", item));
            var app = await IdAsync("select installedappid from unibase_stages where stageid = @s", ("s", unredeemed));
            // The coupon points at that stock through refid1 and starts In-Active under the
            // coupons app.
            var delivered = await IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, refid1, stageid, installedappid, tenantid) values (@n, @i, @k, @s, @a, 1) returning couponid",
                ("n", couponNo + "D"), ("i", item), ("k", stock), ("s", inactive), ("a", app));
            // refreshcoupondata takes no arguments. Afterwards the coupon must be UnRedeemed, with
            // ref2 holding the stock's current parent name.
            await _host.PostAsync("/action/galmelio/paybacks/coupons/refreshcoupondata");
            Assert.Equal(unredeemed, await IdAsync("select stageid from galmeliopaybacks_coupons where couponid = @c", ("c", delivered)));
            Assert.Equal("Org 300", await SqlAsync("select ref2 from galmeliopaybacks_coupons where couponid = @c", ("c", delivered)));
        }

        [Fact]
        public async Task Scheme_generation_and_plan_forms_take_their_apps_active_stage_and_the_plan_its_items_and_contacts()
        {
            // The schemes app gets an Active stage of ref status kind 2, and the scheme is stored
            // with stage 0.
            var active = await StageAsync("Galmelio_Paybacks_Coupons_Schemes_App_Schemes", "Active", 2);
            var scheme = await IdAsync("insert into galmeliopaybacks_couponschemes (stageid) values (0) returning couponschemeid");
            // The form is posted with stageid "0". The provider answers with the Active stage id
            // in RequestObj and writes that id to the scheme row.
            var result = await _host.PostAsync(NS + "SchemeActionProvider", new { defaultPKValue = scheme, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_couponschemes", "couponschemeid", new { couponschemeid = scheme }) }, RequestObj = new { stageid = "0" } } });
            Assert.Equal("success", (string)result["Message"]);
            Assert.Equal(active, (long)result["Result"]["Obj"]["RequestObj"]["stageid"]);
            Assert.Equal(active, await IdAsync("select stageid from galmeliopaybacks_couponschemes where couponschemeid = @s", ("s", scheme)));

            var generationActive = await StageAsync("Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations", "Active", 2);
            var generation = await IdAsync("insert into galmeliopaybacks_coupongenerations (generationno, stageid) values ('CG', 0) returning coupongenerationid");
            // The generation form follows the same path: sent with stageid "0", it is stored in
            // the generation app's Active stage.
            await _host.PostAsync(NS + "CouponGenerationActionProvider", new { defaultPKValue = generation, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_coupongenerations", "coupongenerationid", new { coupongenerationid = generation }) }, RequestObj = new { stageid = "0" } } });
            Assert.Equal(generationActive, await IdAsync("select stageid from galmeliopaybacks_coupongenerations where coupongenerationid = @g", ("g", generation)));

            // A new plan (__Id 0): its stage, its item row and one contact row for each contact of its tag.
            var planActive = await StageAsync("Galmelio_Paybacks_Coupons_CouponPlans_App_CouponPlans", "Active", 2);
            // The plan contacts doctype is registered when absent, for the contact rows the plan
            // provider writes.
            await SqlAsync("insert into unibase_doctypes (doctypename, tablename, tenantid) select 'galmeliopaybacks_couponplancontacts', 'galmeliopaybacks_couponplancontacts', 1 where not exists (select 1 from unibase_doctypes where doctypename = 'galmeliopaybacks_couponplancontacts')");
            var item = await ItemAsync();
            var tag = await IdAsync("insert into unibasecmn_tags (tagname, tenantid) values ('Retailers', 1) returning tagid");
            var contact = NewId();
            // The tag holds one contact with a random id, and the plan must end up with exactly
            // that contact.
            await SqlAsync("insert into unibasecmn_tagitems (tagid, refid, statusid) values (@t, @c, 1)", ("t", tag), ("c", contact));
            var plan = await IdAsync("insert into galmeliopaybacks_couponplans (planname, stageid) values ('Plan', 0) returning couponplanid");
            // PlanForm builds a new-plan form (__Id 0) with the item, the tag and the incentives
            // JSON passed in.
            object PlanForm(string incentives) => new { defaultPKValue = plan, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_couponplans", "couponplanid", new { couponplanid = plan, __Id = 0 }) }, RequestObj = new { stageid = "0", itemid = item.ToString(), tagid = tag.ToString(), couponincentives = incentives } } };
            // Incentive percentages of 60 + 40 = 100 are accepted.
            var saved = await _host.PostAsync(NS + "PaybackPlanActionProvider", PlanForm("[{\"percentage\":\"60\"},{\"percentage\":\"40\"}]"));
            Assert.Equal("success", (string)saved["Message"]);
            Assert.Equal(planActive, await IdAsync("select stageid from galmeliopaybacks_couponplans where couponplanid = @p", ("p", plan)));
            Assert.Equal(item, await IdAsync("select itemid from galmeliopaybacks_couponplanitems where couponplanid = @p and tagid = @t", ("p", plan), ("t", tag)));
            Assert.Equal(contact, await IdAsync("select contactid from galmeliopaybacks_couponplancontacts where couponplanid = @p", ("p", plan)));
            // Percentages of 70 + 40 = 110 exceed 100, so with ok: false the test reads the
            // refused reply's message.
            var refused = await _host.PostAsync(NS + "PaybackPlanActionProvider", PlanForm("[{\"percentage\":\"70\"},{\"percentage\":\"40\"}]"), ok: false);
            Assert.Equal("Percentage cannot be not greater than 100.", (string)refused["Message"]);
            // Saved again from a form that has no stageid field: the plan still takes the Active stage.
            await SqlAsync("update galmeliopaybacks_couponplans set stageid = 0 where couponplanid = @p", ("p", plan));
            // __Id equal to the plan's id marks an existing plan, RequestObj has no stageid, and
            // the stored stage was just reset to 0.
            var again = await _host.PostAsync(NS + "PaybackPlanActionProvider", new { defaultPKValue = plan, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_couponplans", "couponplanid", new { couponplanid = plan, __Id = plan }) }, RequestObj = new { itemid = item.ToString(), tagid = tag.ToString() } } });
            Assert.Equal("success", (string)again["Message"]);
            Assert.Equal(planActive, await IdAsync("select stageid from galmeliopaybacks_couponplans where couponplanid = @p", ("p", plan)));
        }

        [Fact]
        public async Task Coupon_request_form_takes_its_apps_active_stage_or_the_first_stage_when_none_is_active()
        {
            const string App = "Galmelio_Paybacks_Coupons_CouponRequests_App_CouponRequests";
            // The Draft stage has ref status 1 and a status named "Draft"; it is the app's first
            // stage.
            var draft = await StageAsync(App, "Draft", 1, "Draft");
            var request = await IdAsync("insert into galmeliopaybacks_couponrequests (requestno, stageid, tenantid) values ('CR', 0, 1) returning couponrequestid");
            // Form builds the request form with the given stage id, sent as a number.
            object Form(long stage) => new { defaultPKValue = request, requestObject = new { RequestObj = new { stageid = stage }, DocParameters = new[] { new { DocType = "galmeliopaybacks_couponrequests", PrimaryKeyColumn = "couponrequestid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { couponrequestid = request } } } } };

            // No stage named Active yet: the app's first stage.
            var first = await _host.PostAsync(NS + "CuponRequestActionProvider", Form(0));
            Assert.Equal(draft, (long)first["Result"]["Obj"]["RequestObj"]["stageid"]);
            Assert.Equal(draft, await IdAsync("select stageid from galmeliopaybacks_couponrequests where couponrequestid = @r", ("r", request)));

            // Once an Active stage exists, a request posted in Draft is moved to it.
            var active = await StageAsync(App, "Active", 2);
            var result = await _host.PostAsync(NS + "CuponRequestActionProvider", Form(draft));
            Assert.Equal("success", (string)result["Message"]);
            Assert.Equal(active, (long)result["Result"]["Obj"]["RequestObj"]["stageid"]);
            Assert.Equal(active, await IdAsync("select stageid from galmeliopaybacks_couponrequests where couponrequestid = @r", ("r", request)));
        }

        [Fact]
        public async Task Coupon_forms_activate_renumber_and_submit_coupons_and_only_an_unredeemed_coupon_is_scrapped()
        {
            var item = await ItemAsync();
            // The coupon starts with number OLD and value 25, and the form will give it the number
            // CP- followed by its id.
            var coupon = await IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, couponvalue) values ('OLD', @i, 25) returning couponid", ("i", item));
            var couponNo = "CP-" + coupon;

            // The coupon post-action gives the coupon the number of the active coupon form.
            await _host.PostAsync(NS + "CouponPostActionProvider", new { defaultPKValue = coupon, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_activecoupons", "couponid", new { couponid = coupon, __Id = coupon, stageid = 0, couponno = couponNo }) }, RequestObj = new { couponno = couponNo } } });
            Assert.Equal(couponNo, await SqlAsync("select couponno from galmeliopaybacks_coupons where couponid = @c", ("c", coupon)));

            // The active coupon form carries the coupon's references and value as strings. The
            // provider answers with the message "Sucess" and writes a row to
            // galmeliopaybacks_coupons_active with analysis status authenticnew.
            var active = await _host.PostAsync(NS + "ActiveCouponPostActionProvider", new { defaultPKValue = coupon, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_coupons", "couponid", new { couponid = coupon, __Id = coupon, couponno = couponNo }) },
                RequestObj = new { couponno = couponNo, refid3 = "5", couponname = "Plan", ref1 = "SN1", ref2 = "Org", ref3 = "Retailers", refid1 = "1", refid2 = "2", couponvalue = "25" } } });
            Assert.Equal("Sucess", (string)active["Message"]);
            Assert.Equal("authenticnew", await SqlAsync("select analysisstatus__c from galmeliopaybacks_coupons_active where couponid = @c and couponno = @n", ("c", coupon), ("n", couponNo)));

            // The coupon is not yet redeemed, so this scrap is accepted.
            var scrapped = await _host.PostAsync(NS + "CouponScrappedPostActionProvider", new { defaultPKValue = coupon, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_coupons", "couponid", new { couponid = coupon, __Id = coupon, stageid = 0 }) }, RequestObj = new { couponid = coupon.ToString() } } });
            Assert.Equal("success", (string)scrapped["Message"]);

            // A submission redeems its scanned coupons for the contact and totals their values.
            var redeemed = await StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "Redeemed", 3, "Redeemed");
            var generated = await StageAsync("Galmelio_Paybacks_Coupons_Submissions_App_Submissions", "Generated", 3, "authenticsucessfullygenerated");
            var second = await IdAsync("insert into galmeliopaybacks_coupons (couponno, itemid, couponvalue) values ('CP2', @i, 15) returning couponid", ("i", item));
            // The submission row starts with an empty number. The form then supplies the number,
            // the contact and the scanned coupons as a JSON array of couponid objects.
            var submission = await IdAsync("insert into galmeliopaybacks_submissions (submissionno) values ('') returning submissionid");
            var contact = NewId();
            var submitted = await _host.PostAsync(NS + "SubmissionPostActionProvider", new { defaultPKValue = submission, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_submissions", "submissionid", new { submissionid = submission, __Id = submission }) },
                RequestObj = new { submissionno = "SUB-" + submission, seriesid = "0", contactid = contact.ToString(), couponscancontol = "[{\"couponid\":" + coupon + "},{\"couponid\":" + second + "}]" } } });
            Assert.Equal("success", (string)submitted["Message"]);
            // The total is 25 + 15 = 40, and the submission row must be in the Generated stage.
            Assert.Equal(40m, Convert.ToDecimal(await SqlAsync("select submissiontotal from galmeliopaybacks_submissions where submissionid = @s and stageid = @g", ("s", submission), ("g", generated))));
            // Both coupons must now be redeemed, applied to the contact and in the Redeemed stage.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliopaybacks_coupons where submissionid = @s and isredeemed and appliedcontactid = @c and stageid = @r", ("s", submission), ("c", contact), ("r", redeemed)));

            // Redeemed now, the coupon is not scrapped.
            var refused = await _host.PostAsync(NS + "CouponScrappedPostActionProvider", new { defaultPKValue = coupon, requestObject = new { DocParameters = new[] { Doc("galmeliopaybacks_coupons", "couponid", new { couponid = coupon, __Id = coupon, stageid = 0 }) }, RequestObj = new { couponid = coupon.ToString() } } }, ok: false);
            // The refusal text is compared exactly, including its leading space.
            Assert.Equal(" This Coupon Number : " + couponNo + " : already Redeemd Stage So not move to scrapped stage", (string)refused["Message"]);
        }

        [Fact]
        public async Task Coupon_analysis_maps_its_status_to_the_coupon_stage_and_a_coupon_request_needs_offers_and_serial_number_settings()
        {
            var redeemed = await StageAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "Redeemed", 3, "Redeemed");
            // analysisstatus "Submitted" comes back lower-cased as "submitted" with id 24, and
            // stageid becomes the Redeemed stage made above.
            var analysed = await _host.PostAsync(NS + "CouponPreActionProvider", new { defaultPKValue = 1, requestObject = new { couponno = "CP-1", analysisstatus = "Submitted", analysisstatusid = "0", stageid = "0" } });
            Assert.Equal("submitted", (string)analysed["Result"]["Obj"]["analysisstatus"]);
            Assert.Equal(24, (int)analysed["Result"]["Obj"]["analysisstatusid"]);
            Assert.Equal(redeemed, (long)analysed["Result"]["Obj"]["stageid"]);
            // A status whose enum name is in camel case (jobOrderCreated) is read whatever its case.
            var jobOrder = await _host.PostAsync(NS + "CouponPreActionProvider", new { defaultPKValue = 1, requestObject = new { couponno = "CP-1", analysisstatus = "Job Order Created", analysisstatusid = "0", stageid = "0" } });
            // "Job Order Created", written with spaces, maps to id 25 and also lands in Redeemed.
            Assert.Equal(25, (int)jobOrder["Result"]["Obj"]["analysisstatusid"]);
            Assert.Equal(redeemed, (long)jobOrder["Result"]["Obj"]["stageid"]);

            var item = await ItemAsync();
            // Request builds a pre-action form holding only the item id, so every call checks the
            // same fresh item.
            object Request() => new { defaultPKValue = 0, requestObject = new { itemid = item.ToString() } };
            // A fresh item is in no plan of a current offer, so the first check refuses.
            var noOffers = await _host.PostAsync(NS + "CouponRequestPreActionProvider", Request(), ok: false);
            Assert.Equal("Offers not found.", (string)noOffers["Message"]);
            // An offer running ten days either side, its plan and the item's plan row make offers
            // found. The item still has no serial number settings, so the next refusal comes from
            // that check.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, fromdate, todate, tenantid, statusid) values ('Coupons', now() - interval '10 days', now() + interval '10 days', 1, 1) returning offerid");
            var plan = await IdAsync("insert into galmeliotransact_plans (offerid, planname, tenantid, statusid) values (@o, 'Plan', 1, 1) returning planid", ("o", offer));
            await SqlAsync("insert into galmeliotransact_planitems (planid, itemid, tenantid, statusid) values (@p, @i, 1, 1)", ("p", plan), ("i", item));
            var noSettings = await _host.PostAsync(NS + "CouponRequestPreActionProvider", Request(), ok: false);
            Assert.Equal("Please Configure Serial Number for this Item", (string)noSettings["Message"]);
        }
    }
}
