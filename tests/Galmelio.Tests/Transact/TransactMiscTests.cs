/*
 * Integration tests that drive coupon, automation-rule, wallet, payout, expense and offer
 * endpoints through the shared host, then read the database directly to check what each call
 * stored or refused. Each test seeds its own rows with raw SQL through IdAsync and SqlAsync,
 * mostly keyed by fresh ids from NewId or fresh Guid text, so rows left by other tests do not
 * match its queries. Calls go through _host.PostAsync with a path, an optional body and user, and
 * ok: false where a refusal message is expected. The returned JSON token's Message or Result is
 * then asserted. The coupon-number tests delete their numbering setting again in a finally block.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Coupons (015), Automation (028) and Wallets (003) through the host.</summary>
    [Collection("host")]
    public class TransactMiscTests
    {
        /// <summary>
        /// The one fixture instance that xUnit shares across every test class in the "host"
        /// collection, so the database rows it sees are shared as well.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit passes in the collection's HostFixture; the constructor only keeps it for the
        /// tests' posts.
        /// </summary>
        public TransactMiscTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task CouponAutocompleteOffersTheCouponsWhoseNameHasTheTerm()
        {
            // The "N" format gives 32 hex digits with no dashes, so the coupon name built from it
            // is unique to this run.
            var key = Guid.NewGuid().ToString("N");
            var name = "Coupon " + key;
            // The id is kept so the returned option can be matched to this coupon and not just to
            // its name.
            var id = await IdAsync("insert into galmeliotransact_coupons (couponname, statusid, tenantid) values (@n, 1, 1) returning couponid", ("n", name));
            // A second coupon under a different Guid: the search must leave it out, which is what
            // Assert.Single checks.
            await IdAsync("insert into galmeliotransact_coupons (couponname, statusid, tenantid) values (@n, 1, 1) returning couponid", ("n", "Coupon " + Guid.NewGuid().ToString("N")));
            // The term is a part of the name, in another case; a coupon whose name lacks it is not offered.
            var result = await _host.PostAsync($"/select/galmelio/transact/coupons/getcouponsautcomplete?term={key.Substring(4, 12).ToUpperInvariant()}&authtoken=t");
            // The term is 12 characters from the middle of the key, upper-cased: for a key
            // starting "0123456789abcdef" it is "456789ABCDEF". It matches only this coupon, so
            // exactly one option must come back.
            var option = Assert.Single(result["Result"]);
            // The option's Label carries the full coupon name, not just the part that matched.
            Assert.Equal(name, (string)option["Label"]);
            // The option's Id is the coupon id as a string, compared through ToString.
            Assert.Equal(id.ToString(), (string)option["Id"]);
        }

        [Fact]
        public async Task NewCouponIsNumberedAsTheCouponSettingSays()
        {
            // The setting row whose value picks how new coupons are numbered; the test deletes and
            // re-inserts it to reach each mode.
            const string setting = "Galmelio_Extension_Transact_Coupons_Setting_CouponNoSeries";
            var form = "/form/Galmelio.Transact.Coupons.ActionProviders.CouponActionProvider";
            // CouponNo "0" on a CouponId of 0 is a new coupon that still has to be numbered.
            var body = new { defaultPKValue = 0, requestObject = new { CouponId = 0, CouponNo = "0", CouponName = "New" } };
            // A fresh contact row used as the posting user for every save in this test.
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values ('Coupon clerk', 1, 1) returning contactid");
            // With the setting row gone, the save below must be refused before any number is
            // given.
            await SqlAsync("delete from galmeliotransact_couponsettings where settingname = @s", ("s", setting));
            var refused = await _host.PostAsync(form, body, user, ok: false);
            // The refusal message names the missing setting; the test compares its exact text.
            Assert.Equal("Please Configure Coupon number format in Coupon settings.", (string)refused["Message"]);
            // Value '2' with lobid 0 and coupontypeid 0; under it the coupon number comes back all
            // digits, with no series involved.
            await SqlAsync("insert into galmeliotransact_couponsettings (settingname, settingvalue, lobid, coupontypeid, tenantid) values (@s, '2', 0, 0, 1)", ("s", setting));
            try
            {
                // Under '2' the returned object's CouponNo must consist of digits only, checked by
                // the pattern below.
                var numbered = await _host.PostAsync(form, body, user);
                Assert.Matches("^[0-9]+$", (string)numbered["Result"]["Obj"]["CouponNo"]);
                // A new coupon posted with an empty number is numbered as well.
                var blank = await _host.PostAsync(form, new { defaultPKValue = 0, requestObject = new { CouponId = 0, CouponNo = "", CouponName = "New" } }, user);
                // The empty-number case goes through the same numbering as "0".
                Assert.Matches("^[0-9]+$", (string)blank["Result"]["Obj"]["CouponNo"]);
                // "1": the first series of the app the form is saved in.
                await SqlAsync("update galmeliotransact_couponsettings set settingvalue = '1' where settingname = @s", ("s", setting));
                // A fresh app id that has no series yet, so the '1' mode has nothing to draw from.
                var app = NewId();
                var unnumbered = await _host.PostAsync(form + "?appid=" + app, body, user, ok: false);
                // Under '1' with no series for the app, the save is refused with this lower-case
                // message.
                Assert.Equal("please create coupon series.", (string)unnumbered["Message"]);
                // A series for that app with prefix "CP-", next number 7 and padding 4.
                var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid) values ('Coupons', 'CP-', 7, 4, @a, 1) returning seriesid", ("a", app));
                var fromSeries = await _host.PostAsync(form + "?appid=" + app, body, user);
                // The number is the prefix plus next number 7 left-padded to 4 digits: "CP-" +
                // "0007" = "CP-0007".
                Assert.Equal("CP-0007", (string)fromSeries["Result"]["Obj"]["CouponNo"]);
                // Using the series advances its next number from 7 to 8 in the database.
                Assert.Equal(8L, await IdAsync("select nextnumber from unibase_series where seriesid = @id", ("id", series)));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests do not find this setting row
                // left behind.
                await SqlAsync("delete from galmeliotransact_couponsettings where settingname = @s", ("s", setting));
            }
        }

        [Fact]
        public async Task TheCouponFormNumbersANewCouponBeforeSavingIt()
        {
            // The setting name and the unique name of the coupon create form registered below.
            const string setting = "Galmelio_Extension_Transact_Coupons_Setting_CouponNoSeries", form = "Galmelio_Extension_Transact_Coupons_App_Coupons_CreateForm";
            // Registers the form against the coupons table with couponid as its key column.
            await AddFormAsync(form, "galmeliotransact_coupons", "couponid");
            // Attaches the coupon action provider, by class name, to the form under the "Coupons"
            // action.
            await AddFormActionAsync(form, "Coupons", "Galmelio.Transact.Objects.Providers.ActionProviders.CouponActionProvider");
            var user = await IdAsync("insert into galmeliocrm_contacts (contactname, defaultbranchid, tenantid) values ('Coupon clerk', 1, 1) returning contactid");
            // A fresh app id; the series inserted below belongs only to this app.
            var app = NewId();
            // The appid query value tells the save which app's series to number from.
            var path = $"/forms/{form}/save?appid={app}";
            // A unique coupon name lets the numbers query find only the rows this test saved.
            var body = new { CouponId = 0, CouponNo = "0", CouponName = "Coupon " + Guid.NewGuid() };
            // Joins the saved coupon numbers with '|' in couponid order, or '' when no row exists,
            // so one string shows both the count and the order.
            const string numbers = "select coalesce(string_agg(couponno, '|' order by couponid), '') from galmeliotransact_coupons where couponname = @n";
            await SqlAsync("delete from galmeliotransact_couponsettings where settingname = @s", ("s", setting));
            // Without the setting, the form save is refused with the same message as the
            // action-provider path.
            Assert.Equal("Please Configure Coupon number format in Coupon settings.", (string)(await _host.PostAsync(path, body, user, ok: false))["Message"]);
            // The refused save left no row, so the number check runs before the insert.
            Assert.Equal("", await SqlAsync(numbers, ("n", body.CouponName)));
            // Value '1' switches numbering to the app's series.
            await SqlAsync("insert into galmeliotransact_couponsettings (settingname, settingvalue, lobid, coupontypeid, tenantid) values (@s, '1', 0, 0, 1)", ("s", setting));
            // Series for this app starting at 7 with padding 4, as in the earlier test.
            await SqlAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid) values ('Coupons', 'CP-', 7, 4, @a, 1)", ("a", app));
            try
            {
                // The first save returns "Saved" and takes number 7.
                Assert.Equal("Saved", (string)(await _host.PostAsync(path, body, user))["Message"]);
                // The same body is saved again; its reply is not checked, only the row it leaves.
                await _host.PostAsync(path, body, user);
                // Two rows now exist in insert order, numbered 7 and then 8, as the series
                // advanced once per save.
                Assert.Equal("CP-0007|CP-0008", await SqlAsync(numbers, ("n", body.CouponName)));
            }
            finally
            {
                // Removes the '1' setting even on failure; the series row stays.
                await SqlAsync("delete from galmeliotransact_couponsettings where settingname = @s", ("s", setting));
            }
        }

        [Fact]
        public async Task EmployeeLeverageIsTheEmployeesRowForTheLineOfBusiness()
        {
            // A fresh employee id, so only the two rows below belong to it.
            var employee = NewId();
            // Two leverage rows for the same employee: 10 percent in line of business 1 and 25 in
            // line of business 2.
            await SqlAsync("insert into galmeliotransact_employeeleverages (employeeid, lobid, leveragepercent, tenantid) values (@e, 1, 10, 1), (@e, 2, 25, 1)", ("e", employee));
            // Asking for lob 2 must pick that row's 25, not the lob 1 row.
            var result = await _host.PostAsync($"/select/galmelio/transact/employeeleverages/getemployeeleverage?employeeid={employee}&lobid=2");
            // LeveragePercent comes back as a number that converts to decimal 25.
            Assert.Equal(25m, (decimal)result["Result"]["LeveragePercent"]);
        }

        [Fact]
        public async Task EmployeeLeverageOfAnotherLineOfBusinessIsNone()
        {
            // One row only, in lob 1, so lob 3 has nothing to find.
            var employee = NewId();
            await SqlAsync("insert into galmeliotransact_employeeleverages (employeeid, lobid, leveragepercent, tenantid) values (@e, 1, 10, 1)", ("e", employee));
            var result = await _host.PostAsync($"/select/galmelio/transact/employeeleverages/getemployeeleverage?employeeid={employee}&lobid=3");
            // No row for lob 3 gives a JSON null Result; the lob 1 row is not used in its place.
            Assert.Equal(JTokenType.Null, result["Result"].Type);
        }

        [Fact]
        public async Task PayoutRequestStagesAreTheStagesOfThePayoutRequestApp()
        {
            // The installed app that carries this unique name is the one whose stages the endpoint
            // reads.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) values ('Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest', 'Payout requests', 1) returning installedappid");
            // Two stages of that app, Submitted at index 1 and Paid at index 2, each with its own
            // stage status from StageStatusAsync.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Submitted', @ss1, 1, 1), (@a, 'Paid', @ss2, 2, 1)", ("ss1", await StageStatusAsync(1)), ("ss2", await StageStatusAsync(2)), ("a", app));
            // The stagename value "x" matches neither stage, yet both come back, so it does not
            // narrow the answer here.
            var result = await _host.PostAsync("/select/galmelio/transact/wallets/getpayoutrequestsubmissionstages?stagename=x");
            // Exactly these two names, in the order Submitted then Paid.
            Assert.Equal(new[] { "Submitted", "Paid" }, result["Result"].Select(s => (string)s["StageName"]).ToArray());
        }

        /// <summary>A form save through a provider of a CustomAction key.</summary>
        private Task<JToken> CustomForm(string action, object requestObject, bool ok = true) =>
            _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_CustomAction_" + action, new { defaultPKValue = 0, requestObject }, ok: ok);

        [Fact]
        public async Task AddContactToAPriceCodeRuleSavesItThroughTheRulesForm()
        {
            // The AddContact action saves through this rules form, so the form is registered first
            // against the contact-default table with contactdefaultid as its key.
            await AddFormAsync("Galmelio_Transact_PriceCodeRules_CreatePriceCodeRules", "galmeliotransact_contactdefault", "contactdefaultid");
            // A fresh contact id with no contact-default rows yet.
            var contact = NewId();
            // Adds the contact to price code rule 5 in line of business 2.
            var result = await CustomForm("AddContact", new { pricecoderuleid = 5, contactid = contact, lobid = 2 });
            Assert.Equal("Customer Added Successfully", (string)result["Message"]);
            // The new row for that contact and lob carries rule 5.
            Assert.Equal(5L, await IdAsync("select pricecoderuleid from galmeliotransact_contactdefault where contactid = @c and lobid = 2", ("c", contact)));
        }

        [Fact]
        public async Task AddContactRefusesAContactAlreadyInTheLineOfBusiness()
        {
            var contact = NewId();
            // The contact already has a row in lob 2, under another rule (9).
            await SqlAsync("insert into galmeliotransact_contactdefault (contactid, lobid, pricecoderuleid, ispricecodeexcluded, tenantid) values (@c, 2, 9, false, 1)", ("c", contact));
            // Adding it to rule 5 in the same lob is refused, even though the rule differs.
            var result = await CustomForm("AddContact", new { pricecoderuleid = 5, contactid = contact, lobid = 2 }, ok: false);
            Assert.Equal("Customer Already Exist In This Rule", (string)result["Message"]);
            // Still only the one row; the refused add inserted nothing.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_contactdefault where contactid = @c", ("c", contact)));
        }

        /// <summary>
        /// Seeds one contact-default row in lob 1 with payment term 3, rule 4 and automation on,
        /// returning its id for the update tests.
        /// </summary>
        private static Task<long> NewContactDefaultAsync(long contact) =>
            IdAsync("insert into galmeliotransact_contactdefault (contactid, lobid, paymenttermid, paymenttermruleid, ispaymenttermautomated, tenantid) values (@c, 1, 3, 4, 1, 1) returning contactdefaultid", ("c", contact));

        [Fact]
        public async Task UpdatePaymentTermRuleContactPutsTheRulesTermOnTheContact()
        {
            // A fresh contact so the seeded row is the only one it has.
            var id = await NewContactDefaultAsync(NewId());
            // Automated 1 with new term 8, rule 9 and lob 2.
            var result = await _host.PostAsync("/action/galmelio/transact/automationrules/updatepaymenttermrulecontact",
                new { ContactDefaultId = id, IsPaymentTermAutomated = 1, PaymentTermId = 8, PaymentTermRuleId = 9, LobId = 2 });
            Assert.Equal("Payment Term Rule Contact Updated Successfully", (string)result["Message"]);
            // concat_ws joins the three columns: "8,9,2" shows the term, the rule and also the lob
            // were replaced, from 3, 4 and 1.
            Assert.Equal("8,9,2", await SqlAsync("select concat_ws(',', paymenttermid, paymenttermruleid, lobid) from galmeliotransact_contactdefault where contactdefaultid = @id", ("id", id)));
        }

        [Fact]
        public async Task UpdatePaymentTermRuleContactNotAutomatedRemovesTheContactDefault()
        {
            var id = await NewContactDefaultAsync(NewId());
            // Automated 0 with only the id: the row is deleted, not updated.
            await _host.PostAsync("/action/galmelio/transact/automationrules/updatepaymenttermrulecontact", new { ContactDefaultId = id, IsPaymentTermAutomated = 0 });
            // No row with that id remains.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_contactdefault where contactdefaultid = @id", ("id", id)));
        }

        [Fact]
        public async Task SavePaymentTermRuleDefaultContactSavesTheContactsDefaultForTheLineOfBusiness()
        {
            // A fresh contact with no row yet, so the save must create one.
            var contact = NewId();
            // Saves term 6 and rule 7 for lob 4, with automation off; unlike the update above,
            // this keeps the row.
            await _host.PostAsync("/action/galmelio/transact/automationrules/savepaymenttermruledefaultcontact",
                new { ContactId = contact, LobId = 4, PaymentTermId = 6, PaymentTermRuleId = 7, IsPaymentTermAutomated = 0 });
            // The row found by contact and lob 4 holds term 6 and rule 7.
            Assert.Equal("6,7", await SqlAsync("select concat_ws(',', paymenttermid, paymenttermruleid) from galmeliotransact_contactdefault where contactid = @c and lobid = 4", ("c", contact)));
        }

        [Fact]
        public async Task SavePriceCodeRuleDefaultContactExcludesContactsFromTheRuleAndPutsThemBackUnderIt()
        {
            // Both the contact and the lob are fresh ids, so every row read below comes from this
            // test.
            long contact = NewId(), lob = NewId();
            // A rule for price code 41 in that lob, whose id the later saves refer to.
            var rule = await IdAsync("insert into galmeliotransact_pricecoderules (pricecoderulename, pricecodeid, lobid, statusid, tenantid) values ('Gold codes', 41, @l, 1, 1) returning pricecoderuleid", ("l", lob));
            const string save = "/action/galmelio/transact/automationrules/savepricecoderuledefaultcontact";
            // Renders each of the contact's rows as lob:pricecode:rule:excluded and joins them in
            // row id order.
            const string defaults = "select string_agg(concat_ws(':', lobid, pricecodeid, pricecoderuleid, ispricecodeexcluded::text), ',' order by contactdefaultid) from galmeliotransact_contactdefault where contactid = @c";
            // First save: a plain row for the lob with price code 0 and rule 0.
            await _host.PostAsync(save, new { ContactId = contact, LobId = lob, PriceCodeId = 0, PriceCodeRuleId = 0 });
            // A contact list with the rule and IsPriceCodeExcluded true adds a second row that
            // takes the lob and price code 41 from the rule and is marked excluded.
            await _host.PostAsync(save, new { ContactIds = contact.ToString(), PriceCodeRuleId = rule, IsPriceCodeExcluded = true });
            // Both rows, the plain one first: "lob:0:0:false,lob:41:rule:true".
            Assert.Equal($"{lob}:0:0:false,{lob}:41:{rule}:true", await SqlAsync(defaults, ("c", contact)));
            // The id of the excluded row, needed to bring the contact back under the rule.
            var excluded = await IdAsync("select contactdefaultid from galmeliotransact_contactdefault where contactid = @c and ispricecodeexcluded", ("c", contact));
            // With that ContactDefaultId and IsPriceCodeAutomated 1, the contact is put back under
            // the rule.
            await _host.PostAsync(save, new { ContactIds = contact.ToString(), ContactDefaultId = excluded, PriceCodeRuleId = rule, IsPriceCodeAutomated = 1 });
            // The contact ends with a single row: the rule's lob, price code and rule, no longer
            // excluded.
            Assert.Equal($"{lob}:41:{rule}:false", await SqlAsync(defaults, ("c", contact)));
        }

        [Fact]
        public async Task SavePriceCodeRuleDefaultContactSavesAManualPriceCodeForEachContactOfTheList()
        {
            // Two fresh contacts and a fresh lob, so the count below can only be these rows.
            long first = NewId(), second = NewId(), lob = NewId();
            // ContactIds is a comma-separated list; ManualPriceCode true with price code 45 and no
            // rule.
            await _host.PostAsync("/action/galmelio/transact/automationrules/savepricecoderuledefaultcontact",
                new { ContactIds = $"{first},{second}", LobId = lob, PriceCodeId = 45, ManualPriceCode = true });
            // Each of the two contacts has its own row in the lob with price code 45 and the
            // manual flag set.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_contactdefault where contactid in (@a, @b) and lobid = @l and pricecodeid = 45 and manualpricecode",
                ("a", first), ("b", second), ("l", lob)));
        }

        /// <summary>
        /// A coupon under a unique name, returning its id.
        /// </summary>
        private static Task<long> NewCouponAsync() =>
            IdAsync("insert into galmeliotransact_coupons (couponname, statusid, tenantid) values (@n, 1, 1) returning couponid", ("n", "Coupon " + Guid.NewGuid()));

        [Fact]
        public async Task DeleteCouponRemovesACouponNotYetAdjusted()
        {
            // A coupon with no redeemed rows.
            var id = await NewCouponAsync();
            // The id goes in the query string; this route starts with another prefix than the
            // other coupon routes.
            await _host.PostAsync($"/action/unibase/transact/coupons/deletecoupon?couponid={id}");
            // The coupon row is gone.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_coupons where couponid = @id", ("id", id)));
        }

        [Fact]
        public async Task DeleteCouponKeepsAnAdjustedCoupon()
        {
            var id = await NewCouponAsync();
            // One redeemed row of 50 is what marks the coupon as adjusted.
            await SqlAsync("insert into galmeliotransact_couponsredeemed (couponid, redeemvalue, tenantid) values (@id, 50, 1)", ("id", id));
            // The delete is refused for an adjusted coupon.
            var result = await _host.PostAsync($"/action/unibase/transact/coupons/deletecoupon?couponid={id}", ok: false);
            Assert.Equal("This Coupon is already adjusted and cannot be deleted", (string)result["Message"]);
            // The coupon row is still there after the refusal.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_coupons where couponid = @id", ("id", id)));
        }

        [Fact]
        public async Task PayoutRequestStageChangeMovesTheRequestToTheStageOfTheStatus()
        {
            // A unique status name, so the stage lookup can only find the stage made here.
            var status = "Settled " + Guid.NewGuid();
            // One statement inserts a stage status (refstatusid 3) under that name and a Settled
            // stage pointing to it, returning the stage id.
            var stage = await IdAsync("with ss as (insert into unibase_stagestatus (refstatusid, stagestatusname) values (3, @s) returning stagestatusid) " +
                "insert into unibase_stages (stagename, stagestatusid, tenantid) select 'Settled', stagestatusid, 1 from ss returning stageid", ("s", status));
            // The request starts at stage 0, so any move to the Settled stage is visible.
            var request = await IdAsync("insert into galmeliotransact_payoutrequest (contactid, stageid, redeemvalue, tenantid) values (@c, 0, 100, 1) returning payoutrequestid", ("c", NewId()));
            // A list whose later row fails moves none of its rows: the first row's move is rolled back with it.
            await _host.PostAsync("/action/galmelio/transact/wallets/payoutrequestsubmissonstagechanged", new object[] { new { PayoutRequestId = request, StageStatusName = status }, new { PayoutRequestId = "", StageStatusName = status } }, ok: false);
            // Still at stage 0 after the failed list.
            Assert.Equal(0L, await IdAsync("select stageid from galmeliotransact_payoutrequest where payoutrequestid = @id", ("id", request)));
            // A list of one valid row: the request moves.
            var result = await _host.PostAsync("/action/galmelio/transact/wallets/payoutrequestsubmissonstagechanged", new[] { new { PayoutRequestId = request, StageStatusName = status } });
            // The reply text is compared exactly, including its wording.
            Assert.Equal("payoutrequest submission's stage changed successfully", (string)result["Message"]);
            // The request now points at the stage whose status carries the posted name.
            Assert.Equal(stage, await IdAsync("select stageid from galmeliotransact_payoutrequest where payoutrequestid = @id", ("id", request)));
            // A status name no stage carries is skipped: the same answer, the request stays where it is.
            var unknown = await _host.PostAsync("/action/galmelio/transact/wallets/payoutrequestsubmissonstagechanged", new[] { new { PayoutRequestId = request, StageStatusName = "No such " + Guid.NewGuid() } });
            // The unknown name gives the same success reply.
            Assert.Equal("payoutrequest submission's stage changed successfully", (string)unknown["Message"]);
            // The request keeps the Settled stage.
            Assert.Equal(stage, await IdAsync("select stageid from galmeliotransact_payoutrequest where payoutrequestid = @id", ("id", request)));
        }

        [Fact]
        public async Task ExpenseTireSavesADesignationLimitOnceAndUpdatesItAfter()
        {
            // A fresh designation so the count of its limit rows starts at zero.
            var designation = NewId();
            // Builds the Tires value as JSON text of one tier row for the designation with the
            // given ExpLimit; it is posted as a string inside RequestObj, not as an object.
            string Tires(int limit) => "[{\"TireId\":1,\"DesignationId\":" + designation + ",\"ExpenseCategoryId\":4,\"ExpLimit\":" + limit + ",\"ProofLimit\":50}]";
            // First save, limit 500: inserts the designation's limit row.
            await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_ExpenseTire", new { defaultPKValue = 0, requestObject = new { RequestObj = new { Tires = Tires(500) } } });
            // Second save, limit 800, for the same designation and category.
            await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_ExpenseTire", new { defaultPKValue = 0, requestObject = new { RequestObj = new { Tires = Tires(800) } } });
            // Still one row for the designation, so the second save updated rather than inserted.
            Assert.Equal(1L, await IdAsync("select count(*) from galmelioexpense_designationexplimit where designationid = @d", ("d", designation)));
            // The row holds the later limit, 800.
            Assert.Equal(800m, Convert.ToDecimal(await SqlAsync("select explimit from galmelioexpense_designationexplimit where designationid = @d", ("d", designation))));
        }

        /// <summary>A claim of one item in an app with a Rejected stage; returns (expense, item, app, rejected stage).</summary>
        private static async Task<(long, long, long, long)> Claim()
        {
            // A fresh app id that owns both stages and the expense.
            var app = NewId();
            // The stage status used for the Rejected stage.
            var status = await StageStatusAsync(5, "Rejected");
            // The claim starts in this Draft stage, at index 1.
            var draft = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Draft', @ss, 1, 1) returning stageid", ("ss", await StageStatusAsync(1)), ("a", app));
            // The Rejected stage at index 2, whose id the tests expect the claim to move to.
            var rejected = await IdAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, tenantid) values (@a, 'Rejected', 2, @s, 1) returning stageid", ("a", app), ("s", status));
            // The expense belongs to the app and sits in Draft.
            var expense = await IdAsync("insert into galmelioexpense_expenses (code, installedappid, stageid, tenantid) values ('EXP-1', @a, @d, 1) returning expenseid", ("a", app), ("d", draft));
            // A single item of 250 with status 1, so rejecting it rejects every item of the claim.
            var item = await IdAsync("insert into galmelioexpense_expenseitems (expenseid, expamount, statusid, tenantid) values (@e, 250, 1, 1) returning expenseitemid", ("e", expense));
            // The tuple order is expense, item, app, rejected stage; callers discard the app.
            return (expense, item, app, rejected);
        }

        /// <summary>
        /// Posts one rejection row as JSON text; the description is placed inside the text as it
        /// stands, so it must not hold a double quote or backslash.
        /// </summary>
        private Task<JToken> RejectExpense(long expense, long item, string description) =>
            _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_RejectExpense", new
            {
                defaultPKValue = 0,
                requestObject = new { RejectExpense = "[{\"ExpenseItemId\":" + item + ",\"ExpenseId\":" + expense + ",\"ExpAmount\":250,\"Description\":\"" + description + "\"}]" }
            });

        [Fact]
        public async Task RejectingTheOnlyItemOfAClaimMovesTheClaimToItsRejectedStage()
        {
            // The app is not needed, so it is discarded.
            var (expense, item, _, rejected) = await Claim();
            // A non-empty description means the item is rejected.
            await RejectExpense(expense, item, "No bill");
            // The item's status goes from 1 to 2.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from galmelioexpense_expenseitems where expenseitemid = @i", ("i", item))));
            // With its only item rejected, the claim moves to the app's Rejected stage.
            Assert.Equal(rejected, await IdAsync("select stageid from galmelioexpense_expenses where expenseid = @e", ("e", expense)));
        }

        [Fact]
        public async Task ApprovingAnItemLeavesTheClaimInItsStage()
        {
            // Same claim setup as the rejecting test.
            var (expense, item, _, rejected) = await Claim();
            // An empty description is what makes this an approval.
            await RejectExpense(expense, item, "");
            // The item's status goes from 1 to 3.
            Assert.Equal(3, Convert.ToInt32(await SqlAsync("select statusid from galmelioexpense_expenseitems where expenseitemid = @i", ("i", item))));
            // The claim is not moved to Rejected.
            Assert.NotEqual(rejected, await IdAsync("select stageid from galmelioexpense_expenses where expenseid = @e", ("e", expense)));
        }

        /// <summary>The offer tag check (007) before the offer's tags are changed.</summary>
        private Task<JToken> OfferIncludedTags(long offer, bool ok = true) =>
            _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_OfferIncludedTagsActionProvider", new { defaultPKValue = 0, requestObject = new { RequestObj = new { offerid = offer } } }, ok: ok);

        [Fact]
        public async Task OfferTagsCannotChangeOnceContactsWereEnrolledFromThem()
        {
            // A fresh offer id, so this one enrolled row is the only one for it.
            var offer = NewId();
            // One contact enrolled with ismanualcontact false.
            await SqlAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, ismanualcontact, statusid, tenantid) values (@o, 7, false, 1, 1)", ("o", offer));
            // The tag check is refused while such a row exists.
            var result = await OfferIncludedTags(offer, ok: false);
            // The refusal text is compared exactly.
            Assert.Equal("Offer Contact tags Already Added", (string)result["Message"]);
        }

        [Fact]
        public async Task OfferTagsMayChangeWhenOnlyManualContactsAreEnrolled()
        {
            // As above, but the only enrolled contact is manual.
            var offer = NewId();
            // ismanualcontact true is the only difference from the refusing test.
            await SqlAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, ismanualcontact, statusid, tenantid) values (@o, 7, true, 1, 1)", ("o", offer));
            // The check passes, with the reply "success".
            var result = await OfferIncludedTags(offer);
            Assert.Equal("success", (string)result["Message"]);
        }

        [Fact]
        public async Task DeactivatingAPlanSetsItsStatusToInactive()
        {
            // Offer setup is shared with the offer tests; only the offer id is used.
            var (offer, _, _) = await OffersTests.Offer();
            // An active plan (status 1) of that offer.
            var plan = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('Plan', @o, 1, 1) returning planid", ("o", offer));
            // The plan id reaches the provider through DocParameters, naming the plans table and
            // its planid; RequestObj is left empty.
            await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_PlanDeactivate", new { defaultPKValue = 0, requestObject = new { RequestObj = new { },
                DocParameters = new[] { new { DocType = "galmeliotransact_plans", Parameters = new { planid = plan } } } } });
            // The plan's status is now 2.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_plans where planid = @p", ("p", plan))));
        }

        [Fact]
        public async Task RefreshingOfferContactsEnrolsTheTaggedContactsButNotTheExcluded()
        {
            // Three fresh tag ids: a parent tag, a child of it and a tag to exclude.
            long tag = NewId(), child = NewId(), excluded = NewId();
            // A line of business, a scheme type and an offer group carry the offer.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Offers', 1) returning lobid");
            var scheme = await IdAsync("insert into galmeliotransact_schemetype (schemename, tenantid) values ('Volume', 1) returning schemetypeid");
            var group = await IdAsync("insert into galmeliotransact_offergroups (offergroupname, lobid, schemetypeid, statusid, tenantid) values ('Campaign', @l, @s, 1, 1) returning offergroupid", ("l", lob), ("s", scheme));
            // An active stage status and a Live stage for the offer.
            var status = await StageStatusAsync(1, "Active");
            var stage = await IdAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Live', @s, 1) returning stageid", ("s", status));
            // The offer the contacts are enrolled into.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, offergroupid, stageid, fromdate, todate, tenantid) values ('Offer', @g, @st, '2026-01-01', '2026-12-31', 1) returning offerid", ("g", group), ("st", stage));
            // Three contacts: one tagged with the parent tag, one only with the child tag and one
            // with both the parent and the excluded tag.
            var tagged = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Tagged', 1) returning contactid");
            var byChild = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Child tag', 1) returning contactid");
            var barred = await IdAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Excluded', 1) returning contactid");
            // Makes the child tag a child of the parent tag.
            await SqlAsync("insert into unibasecmn_tagparents (tagid, parentid) values (@c, @t)", ("c", child), ("t", tag));
            // Tagged gets the parent tag, byChild the child tag, barred both the parent and the
            // excluded tag.
            await SqlAsync("insert into unibasecmn_tagitems (refid, tagid, tenantid) values (@a, @t, 1), (@b, @c, 1), (@x, @t, 1), (@x, @e, 1)", ("a", tagged), ("b", byChild), ("x", barred), ("t", tag), ("c", child), ("e", excluded));
            // Included and excluded tags go as id strings; DocParameters is an empty array.
            var result = await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_Action_RefreshOfferContacts", new { defaultPKValue = 0, requestObject = new { RequestObj = new { offerid = offer, includedtags = tag.ToString(), excludedtags = excluded.ToString() },
                DocParameters = new object[0] } });
            // Two contacts are added: the child tag counts under its parent, and the contact
            // holding the excluded tag is left out.
            Assert.Equal("2 contacts added", (string)result["Message"]);
            // The enrolled contact ids are stored in organizationid and read back sorted.
            var enrolled = await SqlAsync("select string_agg(organizationid::text, ',' order by organizationid) from galmeliotransact_offercontacts where offerid = @o", ("o", offer));
            // Exactly the tagged contact and the child-tag contact, compared as a comma-joined
            // string.
            Assert.Equal(tagged + "," + byChild, (string)enrolled);
        }

        /// <summary>
        /// Path prefix for posting to an offer action provider by its class name; the tests append
        /// the class.
        /// </summary>
        private const string OfferForms = "/form/Galmelio.Transact.Offers.ActionProviders.";

        [Fact]
        public async Task PlanStatusChangeSwitchesEachPlanOnOrOff()
        {
            // Offer setup is shared with the offer tests.
            var (offer, _, _) = await OffersTests.Offer();
            // One plan with status 1 and one with status 2, so each is flipped to the other value.
            var active = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('On', @o, 1, 1) returning planid", ("o", offer));
            var inactive = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('Off', @o, 2, 1) returning planid", ("o", offer));

            // A plan id no plan has is skipped: the answer is the same success (the code reports nothing of it).
            var result = await _host.PostAsync(OfferForms + "PlanStatusChangePreActionProvider", new { defaultPKValue = 0, requestObject = new { planid = $"{active}|{NewId()}|{inactive}|" } });

            // One success reply for the whole list.
            Assert.Equal("Plan Status Changed Successfully", (string)result["Message"]);

            // The plan that had status 1 now has 2.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_plans where planid = @p", ("p", active))));
            // The plan that had status 2 now has 1.
            Assert.Equal(1, Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_plans where planid = @p", ("p", inactive))));
        }

        [Fact]
        public async Task WalletPayoutBelowTheNewestMaximumIsRefused()
        {
            // Maximum 1000000, dated a day ahead so it sorts after any setting row created at the
            // current time.
            await SqlAsync("insert into galmeliotransact_walletpayoutsettings (maxpayout, createddate, tenantid) values (1000000, now() + interval '1 day', 1)");

            // Redeem 500 from a wallet of 800 is refused with the maximum message.
            var result = await _host.PostAsync(OfferForms + "WalletPayoutSettingsPreActionProvider", new { defaultPKValue = 0, requestObject = new { redeemvalue = 500, walletvalue = 800 } }, ok: false);
            // Redeem 500 from a wallet of 3000000 passes.
            var within = await _host.PostAsync(OfferForms + "WalletPayoutSettingsPreActionProvider", new { defaultPKValue = 0, requestObject = new { redeemvalue = 500, walletvalue = 3000000 } });
            // Redeem 2000000 is above the maximum and is refused.
            var above = await _host.PostAsync(OfferForms + "WalletPayoutSettingsPreActionProvider", new { defaultPKValue = 0, requestObject = new { redeemvalue = 2000000, walletvalue = 3000000 } }, ok: false);

            // The maximum is shown with two decimals: 1000000 becomes "1000000.00".
            Assert.Equal("Maximium Amount to Redeem from Wallet 1000000.00", (string)result["Message"]);
            Assert.Equal("success", (string)within["Message"]);
            Assert.Equal("Maximium Amount to Redeem from Wallet 1000000.00", (string)above["Message"]);
        }

        [Fact]
        public async Task ChangedOfferContactTargetsAddTheDropToTheReducedTargets()
        {
            // A contact with a chosen fresh id, whose organization row below uses the same id.
            var org = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Dealer', 1) returning contactid", ("c", NewId()));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            // A minimal offer to hold the contact.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, fromdate, tenantid) values ('Offer', now(), 1) returning offerid");
            // Stored targets: actual 100, salesperson 50, customer 40.
            var contact = await IdAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, actualtarget, salespersontarget, customertarget, tenantid) values (@o, @org, 100, 50, 40, 1) returning offercontactid", ("o", offer), ("org", org));

            // Only the actual target changes, from 100 to 80.
            var result = await _host.PostAsync(OfferForms + "SchemeOfferContactsActionProvider", new { defaultPKValue = contact, requestObject = new { offerid = offer, offercontactid = contact, actualtarget = 80, salespersontarget = 50, customertarget = 40 } });

            // The drop is added to the reduced target: 100 − 80 = 20.
            Assert.Equal(20m, (decimal)result["Result"]["Obj"]["reducedactualtarget"]);
            // One change of target, so the update count is 1.
            Assert.Equal(1, (int)result["Result"]["Obj"]["targetupdatecount"]);

            // Saved again with its targets unchanged, the contact keeps its count of updates; a new contact has none stored.
            await SqlAsync("update galmeliotransact_offercontacts set actualtarget = 80, targetupdatecount = 1, reducedactualtarget = 20 where offercontactid = @c", ("c", contact));
            // Actual target 80 is both stored and posted, so nothing changed.
            var again = await _host.PostAsync(OfferForms + "SchemeOfferContactsActionProvider", new { defaultPKValue = contact, requestObject = new { offerid = offer, offercontactid = contact, actualtarget = 80, salespersontarget = 50, customertarget = 40 } });
            // A new contact (id 0) has no stored targets to compare with.
            var fresh = await _host.PostAsync(OfferForms + "SchemeOfferContactsActionProvider", new { defaultPKValue = 0, requestObject = new { offerid = offer, offercontactid = 0, actualtarget = 80, salespersontarget = 50, customertarget = 40 } });
            // The unchanged save keeps the count at 1.
            Assert.Equal(1, (int)again["Result"]["Obj"]["targetupdatecount"]);
            // The reduced target stays 20, with no second drop added.
            Assert.Equal(20m, (decimal)again["Result"]["Obj"]["reducedactualtarget"]);
            // The reply text is compared as it stands.
            Assert.Equal("Sucess", (string)fresh["Message"]);
        }

        [Fact]
        public async Task RejectingADealerDisablesItsDefaultUser()
        {
            // One Guid ties the organization's versionguid to the event posted below.
            var guid = Guid.NewGuid().ToString();
            // A fresh user id, which becomes the organization's default contact.
            var user = NewId();
            var unibaseId = "u-" + guid;
            // The user starts active, with status 1.
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, statusid) values (@u, @n, @n, 1)", ("u", user), ("n", unibaseId));
            // A stage named Rejected, whose id becomes both the organization's stage and the
            // event's new id.
            var rejected = await StageAsync(2, "Rejected");
            // Tenant 1 is added unless it is already there.
            await SqlAsync("insert into unibase_tenants (tenantid) values (1) on conflict do nothing");
            var org = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Dealer', 1) returning contactid", ("c", NewId()));
            // The organization points at the user as its default contact, at the Rejected stage
            // and at the Guid.
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, defaultorgcontactid, stageid, versionguid, tenantid) values (@o, @u, @s, @g, 1)", ("o", org), ("u", user), ("s", rejected), ("g", guid));

            // A field-changed event that finds the organization by versionguid, with the new id
            // being the Rejected stage.
            await _host.PostAsync("/field/Galmelio_Sales_Transact_Transact_Action_WalletCreation?event=changed", new { versionguid = guid, oldId = 0, newId = rejected });

            // The default user's status is now 2.
            Assert.Equal(2, Convert.ToInt32(await SqlAsync("select statusid from unibasecmn_users where userid = @u", ("u", user))));
        }

        [Fact]
        public async Task OfferSaveIsRefusedOnceTaggedContactsWereEnrolled()
        {
            // A fresh offer with one enrolled, non-manual contact.
            var offer = NewId();
            await SqlAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, ismanualcontact, statusid, tenantid) values (@o, 7, false, 1, 1)", ("o", offer));

            // Saving that existing offer is refused.
            var refused = await _host.PostAsync(OfferForms + "OfferPreActionProvider", new { defaultPKValue = offer, requestObject = new { offerid = offer } }, ok: false);
            // A new offer (id 0) has no enrolled contacts and passes.
            var fresh = await _host.PostAsync(OfferForms + "OfferPreActionProvider", new { defaultPKValue = 0, requestObject = new { offerid = 0 } });

            // The refusal message is compared exactly.
            Assert.Equal("Tags Already exist", (string)refused["Message"]);
            Assert.Equal("success", (string)fresh["Message"]);
        }

        [Fact]
        public async Task PayoutRequestSavesThePayoutOnTheWallet()
        {
            // The wallet is the contact id; both ids are fresh.
            var wallet = NewId();
            // The request id is passed both as the default key and in DocParameters.
            var request = NewId();

            // Wallet value 900 and redeem value 300 for the request.
            await _host.PostAsync(OfferForms + "PayoutRequestPostActionProvider", new { defaultPKValue = request, requestObject = new
            {
                RequestObj = new { contactid = wallet, walletvalue = 900, redeemvalue = 300, payoutrequestdate = "2026-12-01" },
                DocParameters = new[] { new { DocType = "galmeliotransact_payoutrequest", PrimaryKeyColumn = "payoutrequestid", Parameters = new { payoutrequestid = request } } }
            } });

            // The wallet payout row for this wallet and request holds 300, the redeem value, not
            // the wallet's 900.
            Assert.Equal(300m, Convert.ToDecimal(await SqlAsync("select walletvalue from galmeliotransact_walletpayouts where walletid = @w and payoutrequestid = @r", ("w", wallet), ("r", request))));
        }

        [Fact]
        public async Task AddingAContactAlreadyOnTheOfferIsRefused()
        {
            // Tenant 1 is added unless it is already there.
            await SqlAsync("insert into unibase_tenants (tenantid) values (1) on conflict do nothing");
            // A contact and an organization with the same fresh id.
            var org = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Dealer', 1) returning contactid", ("c", NewId()));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, tenantid) values (@o, 1)", ("o", org));
            // A minimal offer to enrol the organization in.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, fromdate, tenantid) values ('Offer', now(), 1) returning offerid");
            // The organization is already on the offer.
            await SqlAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, tenantid) values (@o, @org, 1)", ("o", offer), ("org", org));

            // The included contacts go as JSON text; the doubled braces in the interpolated string
            // become literal braces.
            var refused = await _host.PostAsync(OfferForms + "OfferContactsPreActionProvider", new { defaultPKValue = 0, requestObject = new { includedcontacts = $"[{{\"organizationid\":{org},\"offerid\":{offer}}}]" } }, ok: false);
            // The same organization with a fresh offer id is accepted, since no ok: false is
            // passed.
            await _host.PostAsync(OfferForms + "OfferContactsPreActionProvider", new { defaultPKValue = 0, requestObject = new { includedcontacts = $"[{{\"organizationid\":{org},\"offerid\":{NewId()}}}]" } });

            // The refusal text for the duplicate is compared exactly.
            Assert.Equal("Offer Contact Already Added", (string)refused["Message"]);
        }
    }
}
