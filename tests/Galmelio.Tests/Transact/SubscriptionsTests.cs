/*
 * Drives the subscription routes end to end against the shared host and checks both the JSON
 * answers (Result, Message, Status, Code) and the rows the routes leave behind. Most tests seed
 * rows directly with HostFixture.SqlAsync, read through GetAsync under "/select/" and write
 * through PostAsync under "/action/". Seed helpers build reusable pieces: settings, an
 * organization with its stage and contact, a plan item with one add-on, and an organization of an
 * app with a Confirmed stage. Random numbers, GUID fragments, fresh ids and insert-if-absent
 * statements keep runs apart and let shared rows be seeded in any order. Mail and SMS tests change
 * the static configuration registry, undo it in finally blocks, and poll for what was delivered.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Transact
{
    /// <summary>008_GalmelioTransactSubscriptions through the host.</summary>
    [Collection("host")]
    public class SubscriptionsTests
    {
        /// <summary>
        /// The fixture comes from the xUnit "host" collection, so every test class in that
        /// collection shares one instance and their tests do not run in parallel with each other.
        /// </summary>
        private readonly HostFixture _host;

        public SubscriptionsTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Seeds a subscriber row directly, then shows that the info lookup needs both the phone
        /// number and the e-mail address to match.
        /// </summary>
        [Fact]
        public async Task SubscriptionInfoIsFoundByPhoneAndEmailTogether()
        {
            // NextInt64 excludes its upper bound, so the number is a ten-digit value from
            // 6000000000 to 9999999998. Its randomness keeps this run's rows apart from rows left
            // by earlier runs.
            var phone = Random.Shared.NextInt64(6_000_000_000, 9_999_999_999).ToString();
            var mail = $"sub{phone}@example.com";
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionsuser (username, email, contactnumber, organigationname, planid, tenureid, subscriptionusercount, tenantid) values ('Asha', @m, @p, 'Asha Traders', 7, 2, 5, 1)",
                ("m", mail), ("p", phone));
            // The matching phone and mail return the seeded row as an object, with its property
            // names cased as the model has them.
            var found = (JObject)(await _host.GetAsync($"/select/galmelio/transact/subscriptions/GetSubscriptionInfodata?phonenumber={phone}&emailaddress={mail}"))["Result"];
            Assert.Equal("Asha Traders", (string)found["Organigationname"]);
            Assert.Equal(5, (int)found["SubscriptionUserCount"]);
            // The mail is changed by a prefix while the phone stays the same. A null Result shows
            // that a match on the phone alone is not enough.
            var other = await _host.GetAsync($"/select/galmelio/transact/subscriptions/GetSubscriptionInfodata?phonenumber={phone}&emailaddress=other{mail}");
            Assert.Equal(JTokenType.Null, other["Result"].Type);
        }

        /// <summary>
        /// The shared route prefix. Reads append it after "/select/" and writes after "/action/".
        /// </summary>
        private const string Route = "galmelio/transact/subscriptions/";

        /// <summary>The subscription settings of type 1 and the registration app, which no job creates.</summary>
        private static async Task SeedSettingsAsync()
        {
            // The insert runs only when no type-1 setting exists, so repeated runs and other tests
            // reuse one row instead of adding duplicates.
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionsetting (branchid, name, settingtype, tenantid) select 1, 'Default', 1, 1 where not exists (select 1 from galmeliotransact_subscriptionsetting where settingtype = 1)");
            // The registration app is found by its unique name. The same not-exists guard makes
            // this seed safe to run more than once.
            await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) select @u, 'Subscription Registration', 'galmeliotransact_subscriptionsuser' where not exists (select 1 from unibase_installedapps where uniquename = @u)",
                ("u", "Galmelio_Extension_Transact_SubscriptionRegistration_App_SubscriptionRegistration"));
        }

        /// <summary>An organization (its contact, stage and tenant) named as given.</summary>
        private static async Task<long> SeedOrganizationAsync(string name)
        {
            // The organization and its contact are both written with this id, so the contact's
            // name serves as the organization's name.
            var id = HostFixture.NewId();
            // Tenant 1 is shared by all seeds. The on-conflict clause leaves an existing row in
            // place.
            await HostFixture.SqlAsync("insert into unibase_tenants (tenantid, tenantname) values (1, 'Tenant 1') on conflict do nothing");
            // Returns the id of a stage status built from the reference status 1 and the name
            // "Open"; the new "Active" stage hangs off it.
            var status = await HostFixture.StageStatusAsync(1, "Open");
            // The insert returns the new stageid, which is used as the organization's stage below.
            var stage = await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Active', @s, 1) returning stageid", ("s", status));
            await HostFixture.SqlAsync("insert into galmeliocrm_organizations (organizationid, stageid, tenantid) values (@i, @s, 1)", ("i", id), ("s", stage));
            await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@i, @n, 1)", ("i", id), ("n", name));
            return id;
        }

        /// <summary>
        /// Covers the sign-up flow: validation passes for an unused company name and refuses a
        /// taken one, then the user is saved and read back by organization name.
        /// </summary>
        [Fact]
        public async Task SignUpIsValidatedSavedAndReadBack()
        {
            // The settings read at the end of this test need the type-1 setting row, which nothing
            // else creates.
            await SeedSettingsAsync();
            var phone = Random.Shared.NextInt64(6_000_000_000, 9_999_999_999).ToString();
            // A GUID suffix makes the new company name unique, so validation cannot collide with
            // an organization from another run.
            var company = "Greenleaf " + Guid.NewGuid().ToString("N");
            var taken = "Sunrise " + Guid.NewGuid().ToString("N");
            // This organization's contact carries the "taken" name, which is what the second
            // validation call runs into.
            var orgId = await SeedOrganizationAsync(taken);
            // TotalAmount 11800 is the value read back later as a decimal; the other fields fill
            // out a complete sign-up payload.
            var user = new { UserName = "Nisha Pai", Email = $"nisha{phone}@greenleaf.example", ContactNumber = phone, Organigationname = company, PlanId = 11, TenureId = 2, TotalAmount = 11800, AddressLine1 = "5 Park Rd", City = "Mysuru", GSTNO = "29AAAAA0000A1Z5", TenurePeriod = 12, SubscriptionUserCount = 5 };
            var valid = await _host.PostAsync("/action/" + Route + "validationuserinfo", user);
            Assert.Equal("Successfully Verify User Contact and Email", (string)valid["Message"]);
            Assert.True((bool)valid["Result"]);
            // Only the name, mail, contact number and the taken organization name are sent. The
            // refusal comes back with Code "417" and the duplicate-company message.
            var refused = await _host.PostAsync("/action/" + Route + "validationuserinfo", new { user.UserName, user.Email, user.ContactNumber, Organigationname = taken });
            Assert.Equal("417", (string)refused["Code"]);
            Assert.Equal("Company Name Already Exist!", (string)refused["Message"]);
            // The lookup by name answers the seeded organization's id as a string, so it is
            // compared to orgId.ToString().
            Assert.Equal(orgId.ToString(), (string)(await _host.GetAsync("/select/" + Route + "getorganizationidbyname?orgnizationname=" + taken))["Result"]);

            // The same payload that passed validation is saved, and its company name becomes the
            // key for the read that follows.
            var saved = await _host.PostAsync("/action/" + Route + "savesubcriptionuserinfo", user);
            Assert.Equal("Subscription User Save Successfully", (string)saved["Message"]);
            var read = (JObject)(await _host.GetAsync("/select/" + Route + "getsubscripuionuserdata?orgname=" + company))["Result"];
            Assert.Equal("Nisha Pai", (string)read["UserName"]);
            Assert.Equal(11800m, (decimal)read["TotalAmount"]);
            // The settings read is filtered by settingtype=1, which matches the row
            // SeedSettingsAsync ensures.
            var settings = (JObject)(await _host.GetAsync("/select/" + Route + "getsubscribtionsettingsinfo?settingtype=1"))["Result"];
            Assert.Equal(1, (int)settings["SettingType"]);
        }

        /// <summary>
        /// Seeds two tenure rows for one item and queries them in the different ways the routes
        /// offer.
        /// </summary>
        [Fact]
        public async Task TenuresOfAPlanItemAndTheirPrice()
        {
            // A fresh id serves as the item id. No item row is created, because only the tenure
            // table is queried here.
            var item = HostFixture.NewId();
            // Tenure 1 is monthly at 1000 with up to 5 users; tenure 2 is a 12-period tenure at
            // 11800 with up to 10 users.
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptiontenure (itemid, tenure, price, tenureperiod, minimumuser, maximumuser, tenantid) values (@i, 1, 1000, 1, 1, 5, 1), (@i, 2, 11800, 12, 1, 10, 1)", ("i", item));
            var tenures = (JArray)(await _host.GetAsync($"/select/{Route}gettenuresbyitemid?itemid={item}"))["Result"];
            // The list is expected in the order 1 then 12, matching the two seeded TenurePeriod
            // values.
            Assert.Equal(new[] { 1, 12 }, tenures.Select(t => (int)t["TenurePeriod"]));
            var yearly = (await _host.GetAsync($"/select/{Route}gettenurefromitemidtenureid?itemid={item}&tenure=2"))["Result"];
            Assert.Equal(11800m, (decimal)yearly["Price"]);
            // Filtering on tenure 2 leaves exactly one of the two rows.
            Assert.Single((JArray)(await _host.GetAsync($"/select/{Route}gettenurelist?itemid={item}&tenure=2"))["Result"]);
            Assert.Equal(11800m, (decimal)(await _host.GetAsync($"/select/{Route}gettenureperiodandprice?itemid={item}&tenure=2&tenureperiod=12"))["Result"]["Price"]);
            // The expected 118000 is the tenure price of 11800 multiplied by the maxuser value of
            // 10.
            Assert.Equal(118000m, (decimal)(await _host.GetAsync($"/select/{Route}gettenureperiodandpriceanduser?itemid={item}&tenure=2&tenureperiod=12&maxuser=10"))["Result"]["Price"]);
            // A tenure period the item does not have is not found.
            Assert.Equal("Tenure info doesnot exists", (string)(await _host.GetAsync($"/select/{Route}gettenureperiodandpriceanduser?itemid={item}&tenure=2&tenureperiod=24&maxuser=10"))["Message"]);
        }

        /// <summary>
        /// Saves two cart rows in one call and reads them back by the register mail.
        /// </summary>
        [Fact]
        public async Task CartItemsAreSavedAndReadByMail()
        {
            // A GUID in the mail keeps this run's cart rows separate, so the count below sees only
            // them.
            var mail = $"cart{Guid.NewGuid():N}@greenleaf.example";
            // The route takes an array, and both rows share the mail and the token "t1".
            var saved = await _host.PostAsync("/action/" + Route + "savecartitemsdatadata", new[] { new { ItemId = 11, RegisterMail = mail, RegisterToken = "t1", IsMail = true }, new { ItemId = 21, RegisterMail = mail, RegisterToken = "t1", IsMail = true } });
            Assert.Equal("Cart Item Saved Successfully", (string)saved["Message"]);
            // count(*) comes back as a 64-bit value, hence the 2L.
            Assert.Equal(2L, await HostFixture.SqlAsync("select count(*) from galmeliotransact_subscriptioncartitems where registermail = @m", ("m", mail)));
            var first = (await _host.GetAsync("/select/" + Route + "getitemsbymail?mail=" + mail))["Result"];
            // The single-item read returns the row with ItemId 11, the first one in the saved
            // array.
            Assert.Equal(11, (int)first["ItemId"]);
        }

        /// <summary>
        /// Saves an order with nested payment details, reads it by organization, biz order id and
        /// order id, then saves the payment again with a new amount.
        /// </summary>
        [Fact]
        public async Task OrderAndItsPaymentAreSavedAndReadBack()
        {
            var org = HostFixture.NewId();
            var order = "ORD-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var biz = HostFixture.NewId();
            // PaymentDetails carries its own OrderId, which keys the later payment reads, and
            // BizOrderId, which keys the biz-order lookup.
            var saved = await _host.PostAsync("/action/" + Route + "savesubscripuionorderdata", new { OrganizationId = org, BranchId = 1, PlanItemId = 11, TenureId = 2, TenurePeriod = 12, SubscriptionsUserId = 1, PaymentDetails = new { OrderId = order, OrderToken = "tok1", BizOrderId = biz, TenureId = 2, TotalAmount = 11800 } });
            Assert.Equal("Subscription Order Successfully", (string)saved["Message"]);
            var byOrg = (await _host.GetAsync($"/select/{Route}getsubscripuionorderdata?organizationid={org}"))["Result"];
            Assert.Equal(11, (long)byOrg["PlanItemId"]);
            // Both lookups must resolve to the same SubscriptionOrderId, which ties the biz order
            // id to the order saved above.
            Assert.Equal((long)byOrg["SubscriptionOrderId"], (long)(await _host.GetAsync($"/select/{Route}getsubscripuionorderbybizorderid?bizorderid={biz}"))["Result"]["SubscriptionOrderId"]);
            // The tenure route answers the saved TenureId of 2 as a bare number in Result.
            Assert.Equal(2, (int)(await _host.GetAsync($"/select/{Route}gettenuredata?OrganizationId={org}"))["Result"]);
            var payment = (await _host.GetAsync($"/select/{Route}getsubscripuionpaymentdata?orderid={order}"))["Result"];
            Assert.Equal(11800m, (decimal)payment["TotalAmount"]);
            // The payment row read by order id carries the organization id given on the outer
            // order object.
            Assert.Equal(org, (long)payment["OrganizationId"]);

            // A second save for the same order id, with TotalAmount 12000 and a new token.
            var again = await _host.PostAsync("/action/" + Route + "savesubscripuionpaymentdata", new { OrganizationId = org, OrderId = order, PaymentDetails = new { OrderId = order, OrderToken = "tok2", BizOrderId = biz, TenureId = 2, TotalAmount = 12000 } });
            Assert.Equal("Subscription Payment Saved Successfully", (string)again["Message"]);
            // The read now gives 12000 instead of 11800, so the second save replaced the payment
            // amount for that order.
            Assert.Equal(12000m, (decimal)(await _host.GetAsync($"/select/{Route}getsubscripuionpaymentdata?orderid={order}"))["Result"]["TotalAmount"]);
        }

        /// <summary>
        /// Checks that gateway payment details come back in lower-case column names, and that a
        /// failed save is reported as an error.
        /// </summary>
        [Fact]
        public async Task GatewayPaymentDetailsAreSavedAndReadBackAndAFailedSaveIsAnError()
        {
            var order = "ORD-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var saved = await _host.PostAsync("/action/" + Route + "savesubscriptionPaymentgetwaydeatils", new { OrderId = order, OrderToken = "tok", CFPaymentId = "pay_1", TotalAmount = 11800, PaymentStatus = "captured", PaymentMethod = "upi", DueDate = "2026-12-31" });
            Assert.Equal("Subscription Payment Saved Successfully", (string)saved["Message"]);
            var read = (await _host.GetAsync($"/select/{Route}getsubscripuionpaymentinfo?orderid={order}"))["Result"];
            // The property names here are lower case, unlike the other reads, so the keys must
            // match that casing.
            Assert.Equal("pay_1", (string)read["cfpaymentid"]);
            Assert.Equal("captured", (string)read["paymentstatus"]);

            // An order id of 150 'X' characters makes the save fail, and the answer's Status is
            // "ERROR".
            var failed = await _host.PostAsync("/action/" + Route + "savesubscriptionPaymentgetwaydeatils", new { OrderId = new string('X', 150), CFPaymentId = "pay_2", TotalAmount = 1, DueDate = "2026-12-31" });
            Assert.Equal("ERROR", (string)failed["Status"]);
        }

        /// <summary>A plan item with one add-on item (its BOM line, add-on row and tenures) under a product, unit and line of business.</summary>
        private static async Task<(long Plan, long AddOn)> SeedPlanAsync()
        {
            // The add-on's id is the plan's id plus one, so one fresh id yields both items.
            var plan = HostFixture.NewId();
            var addOn = plan + 1;
            // A new line of business, unit and product are created on every call, each returning
            // its generated id for the rows that follow.
            var lob = await HostFixture.SqlAsync("insert into galmeliocmn_lobs (lobname, taggroupid) values ('Software', 0) returning lobid");
            var unit = await HostFixture.SqlAsync("insert into galmeliotransact_unitofmeasurement (unitname) values ('Nos') returning unitid");
            var product = await HostFixture.SqlAsync("insert into galmeliotransact_products (productname, unitid, lobid, tenantid) values ('Cloud ERP', @u, @l, 1) returning productid", ("u", unit), ("l", lob));
            // The plan is seeded with subscriptionitemtype 1 and sales price 1000; the add-on with
            // type 2 and price 200.
            await HostFixture.SqlAsync("insert into galmeliotransact_items (itemid, itemname, sku, productid, subscriptionitemtype, salesprice, tenantid) values (@p, 'ERP Plan', 'ERP-P', @r, 1, 1000, 1), (@a, 'Extra Storage', 'ERP-S', @r, 2, 200, 1)", ("p", plan), ("a", addOn), ("r", product));
            // The BOM line makes the add-on a child of the plan with quantity 2, which the BOM
            // read checks.
            await HostFixture.SqlAsync("insert into galmeliotransact_itembom (parentitemid, childitemid, quantity, tenantid) values (@p, @a, 2, 1)", ("p", plan), ("a", addOn));
            // The add-on row points from the plan (as both parent and item) to the add-on item,
            // with setup fee 50 and price 200.
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionaddonsitems (parentitemid, itemid, subscriptionaddonitem, subscriptionaddonsitemname, subscriptionaddonsquantity, setupfee, price, recurring, tenantid) values (@p, @p, @a, 'Extra Storage', 1, 50, 200, 1, 1)", ("p", plan), ("a", addOn));
            // Each item gets a tenure-2 row over 12 periods: 11800 for the plan and 250 for the
            // add-on. Readers that take the tenure price see these values, not the item sales
            // prices.
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptiontenure (itemid, tenure, price, tenureperiod, minimumuser, maximumuser, tenantid) values (@p, 2, 11800, 12, 1, 10, 1), (@a, 2, 250, 12, 1, 10, 1)", ("p", plan), ("a", addOn));
            return (plan, addOn);
        }

        /// <summary>
        /// Builds an offer chain (line of business, stage, scheme, group, offer, plan) around the
        /// seeded plan item and checks the plan, product, BOM and add-on reads.
        /// </summary>
        [Fact]
        public async Task PlanItemsTheirAddOnsBomAndOffers()
        {
            var (plan, addOn) = await SeedPlanAsync();
            var lob = await HostFixture.SqlAsync("insert into galmeliocmn_lobs (lobname, taggroupid) values ('Offers', 0) returning lobid");
            var status = await HostFixture.StageStatusAsync(1, "Open");
            var stage = await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, tenantid) values ('Running', @s, 1) returning stageid", ("s", status));
            var scheme = await HostFixture.SqlAsync("insert into galmeliotransact_schemetype (schemename) values ('Launch') returning schemetypeid");
            // invoiceapplytypeid is 0 and the scheme type is the one just inserted.
            var group = await HostFixture.SqlAsync("insert into galmeliotransact_offergroups (offergroupname, lobid, schemetypeid, invoiceapplytypeid, tenantid) values ('Launch', @l, @s, 0, 1) returning offergroupid", ("l", lob), ("s", scheme));
            var offer = await HostFixture.SqlAsync("insert into galmeliotransact_offers (offername, offergroupid, stageid, statusid, tenantid) values ('Launch', @g, @s, 1, 1) returning offerid", ("g", group), ("s", stage));
            var offerPlan = await HostFixture.SqlAsync("insert into galmeliotransact_plans (offerid, planname, statusid, tenantid) values (@o, 'Launch plan', 1, 1) returning planid", ("o", offer));
            // Linking the plan item to the offer plan is what lets the item read report
            // IsOfferAvailable as true.
            await HostFixture.SqlAsync("insert into galmeliotransact_planitems (planid, itemid, tenantid) values (@p, @i, 1)", ("p", offerPlan), ("i", plan));

            var item = (await _host.GetAsync($"/select/{Route}getplanitemdata?itemid={plan}&tenureid=2"))["Result"];
            Assert.Equal("ERP Plan", (string)item["ItemName"]);
            Assert.True((bool)item["IsOfferAvailable"]);
            // SalesPrice is 11800, the tenure-2 price, not the item's own 1000, because the read
            // is asked for tenureid=2.
            Assert.Equal(11800m, (decimal)item["SalesPrice"]);
            Assert.Equal("Cloud ERP", (string)((JArray)(await _host.GetAsync($"/select/{Route}getplanitemsbyid?itemid={plan}"))["Result"]).Single()["ProductName"]);
            // The item read and the line-of-business read must agree on the LobId.
            Assert.Equal((long)item["LobId"], (long)(await _host.GetAsync($"/select/{Route}getlobbyitem?itemid={plan}"))["Result"]["LobId"]);
            var bom = ((JArray)(await _host.GetAsync($"/select/{Route}getbomitemsinfo?parentitemid={plan}"))["Result"]).Single();
            Assert.Equal("Extra Storage", (string)bom["ChildItemName"]);
            // The quantity 2 comes from the BOM line, not from the add-on row's quantity of 1.
            Assert.Equal(2m, (decimal)bom["Quantity"]);
            var addOns = ((JArray)(await _host.GetAsync($"/select/{Route}getaddonsitemsdata?itemid={plan}&tenureid=2"))["Result"]).Single();
            Assert.Equal(addOn, (long)addOns["ItemId"]);
            // The add-on is priced at 250 from its tenure row, not at the 200 stored on the item
            // or the add-on row.
            Assert.Equal(250m, (decimal)addOns["SalesPrice"]);

            // Despite the offer plan linked above, this route returns an empty list for the plan
            // item.
            Assert.Empty((JArray)(await _host.GetAsync($"/select/{Route}getofferitems?itemid={plan}"))["Result"]);
        }

        /// <summary>
        /// Reads the plan item back by cart token and mail, and by the order id of a saved
        /// subscriber.
        /// </summary>
        [Fact]
        public async Task PlanOfACartAndOfASubscribersOrder()
        {
            var (plan, _) = await SeedPlanAsync();
            // The sign-up save below needs the type-1 setting and registration app that this
            // helper ensures.
            await SeedSettingsAsync();
            var mail = $"plan{Guid.NewGuid():N}@greenleaf.example";
            // One cart row for the plan under token "t9", which the list read filters on together
            // with the mail.
            await _host.PostAsync("/action/" + Route + "savecartitemsdatadata", new[] { new { ItemId = plan, RegisterMail = mail, RegisterToken = "t9", IsMail = true } });
            Assert.Equal("ERP Plan", (string)((JArray)(await _host.GetAsync($"/select/{Route}getplanitemslist?token=t9&mail={mail}"))["Result"]).Single()["ItemName"]);

            var order = "ORD-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The sign-up carries the plan as PlanId, tenure 2 and an OrderId, which the next read
            // looks up.
            await _host.PostAsync("/action/" + Route + "savesubcriptionuserinfo", new { UserName = "Ravi", Email = mail, ContactNumber = "9000000001", Organigationname = "Plan " + order, PlanId = plan, TenureId = 2, TenurePeriod = 12, OrderId = order });
            var ordered = (await _host.GetAsync($"/select/{Route}getsubscribtionuserplaninfobyorderid?orderid={order}"))["Result"];
            Assert.Equal(plan, (long)ordered["ItemId"]);
            // The plan info is priced at 11800 from the plan's tenure-2 row.
            Assert.Equal(11800m, (decimal)ordered["SalesPrice"]);
        }

        /// <summary>
        /// Finds plan items by a type column and a flag column on the item table, then finds the
        /// plan among an organization's plans.
        /// </summary>
        [Fact]
        public async Task PlanItemsOfATypeAndTheOrganizationsPlans()
        {
            var (plan, _) = await SeedPlanAsync();
            // A random type from 1000 to 999999 makes the type filter match only this run's item.
            var type = Random.Shared.Next(1_000, 1_000_000);
            // The list filters on the item columns by the names the code gives them at run time.
            var typeColumn = Galmelio.Transact.Inventory.Infos.Item.Property.KEY50.ToString().ToLowerInvariant();
            var flagColumn = Galmelio.Transact.Inventory.Infos.Item.Property.KEY20.ToString().ToLowerInvariant();
            // Sets the type and turns the flag on, the state the list needs to include the item.
            await HostFixture.SqlAsync($"update galmeliotransact_items set {typeColumn} = @t, {flagColumn} = 1 where itemid = @p", ("t", type), ("p", plan));
            var listed = ((JArray)(await _host.GetAsync($"/select/{Route}getplanitemsdata?subscriptionitemtype={type}"))["Result"]).Single();
            Assert.Equal(plan, (long)listed["ItemId"]);
            Assert.Equal("Cloud ERP", (string)listed["ProductName"]);
            // With the flag at 0 the same type query comes back empty, so the flag gates the list.
            await HostFixture.SqlAsync($"update galmeliotransact_items set {flagColumn} = 0 where itemid = @p", ("p", plan));
            Assert.Empty((JArray)(await _host.GetAsync($"/select/{Route}getplanitemsdata?subscriptionitemtype={type}"))["Result"]);

            // Type 1 and flag on again is the state in which the organization-plans read lists the
            // item.
            await HostFixture.SqlAsync($"update galmeliotransact_items set {typeColumn} = 1, {flagColumn} = 1 where itemid = @p", ("p", plan));
            var plans = (JArray)(await _host.GetAsync($"/select/{Route}getorganizationinfo?orgname=Greenleaf%20Agro"))["Result"];
            Assert.Contains(plans, p => (long)p["ItemId"] == plan);
        }

        /// <summary>
        /// Sets up a second add-on and a sales order that holds the plan and only the first add-on,
        /// then reads the ordered items and the add-ons left unbought.
        /// </summary>
        [Fact]
        public async Task ItemsOfAnOrganizationsPaidOrderAndTheAddOnsNotBought()
        {
            var (plan, addOn) = await SeedPlanAsync();
            // A third id after the add-on, from the same fresh id as the plan.
            var other = addOn + 1;
            // The second add-on copies the plan's productid through insert-select, so no new
            // product is needed.
            await HostFixture.SqlAsync("insert into galmeliotransact_items (itemid, itemname, sku, productid, subscriptionitemtype, tenantid) select @o, 'Backup', 'ERP-B', productid, 2, 1 from galmeliotransact_items where itemid = @p", ("o", other), ("p", plan));
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionaddonsitems (parentitemid, itemid, subscriptionaddonitem, subscriptionaddonsitemname, subscriptionaddonsquantity, price, tenantid) values (@p, @p, @o, 'Backup', 1, 100, 1)", ("p", plan), ("o", other));
            // The sales order of the subscription (the platform's form saves it): the plan and one add-on.
            var order = await HostFixture.SqlAsync("insert into galmeliotransact_orders (orderno, tenantid) values (@n, 1) returning orderid", ("n", "SO-" + plan));
            // The plan is billed at 11800 and the first add-on at 250, one each.
            await HostFixture.SqlAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, unitprice, tenantid) values (@o, @p, 1, 11800, 1), (@o, @a, 1, 250, 1)", ("o", order), ("p", plan), ("a", addOn));
            var org = HostFixture.NewId();
            // BizOrderId is the sales order's id, which links the subscription order to those
            // items. TotalAmount 12050 is 11800 plus 250.
            await _host.PostAsync("/action/" + Route + "savesubscripuionorderdata", new { OrganizationId = org, BranchId = 1, PlanItemId = plan, TenureId = 2, TenurePeriod = 12, SubscriptionsUserId = 1, PaymentDetails = new { OrderId = "ORD-" + org, BizOrderId = order, TenureId = 2, TotalAmount = 12050 } });

            var items = (JArray)(await _host.GetAsync($"/select/{Route}paymentorderitemdata?organizationid={org}"))["Result"];
            // The ids are sorted before comparing, so the order the route returns them in does not
            // matter.
            Assert.Equal(new[] { plan, addOn }, items.Select(i => (long)i["ItemId"]).OrderBy(i => i));
            Assert.Equal(2, (int)items.Single(i => (long)i["ItemId"] == addOn)["SubscriptionItemType"]);
            // Only the second add-on comes back, because the first one is on the paid order.
            var notBought = ((JArray)(await _host.GetAsync($"/select/{Route}withoutpurchaseaddonitem?organizationid={org}&itemid={plan}&tenureid=2"))["Result"]).Single();
            Assert.Equal(other, (long)notBought["ItemId"]);
            // An organization with no subscription order has none.
            var none = HostFixture.NewId();
            // A fresh id has no subscription order, and both routes answer with the same not-found
            // message.
            Assert.Equal("Order info doesnot exists", (string)(await _host.GetAsync($"/select/{Route}paymentorderitemdata?organizationid={none}"))["Message"]);
            Assert.Equal("Order info doesnot exists", (string)(await _host.GetAsync($"/select/{Route}withoutpurchaseaddonitem?organizationid={none}&itemid={plan}&tenureid=2"))["Message"]);
        }

        /// <summary>An organization of an app with a Confirmed stage, its contact's e-mail address, and the platform user of that address.</summary>
        private static async Task<(long Org, long App, long User, string Mail)> SeedSubscribedOrganizationAsync()
        {
            // The organization's contact is named with a GUID so its stage and mail are unique to
            // this call.
            var org = await SeedOrganizationAsync("Greenleaf " + Guid.NewGuid().ToString("N"));
            // The organization's id is part of the mail, which makes the address unique and ties
            // it to this organization.
            var mail = $"owner{org}@greenleaf.example";
            // A new installed app per organization, found later through the organization's
            // installedappid.
            var app = await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) values (@u, 'Organizations', 'galmeliocrm_organizations') returning installedappid", ("u", "SubscribedOrganizations_" + org));
            // The Confirmed stage belongs to that app and uses reference status 2, with no name
            // given to StageStatusAsync.
            await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, installedappid, tenantid) values ('Confirmed', @s, @a, 1)", ("s", await HostFixture.StageStatusAsync(2)), ("a", app));
            await HostFixture.SqlAsync("update galmeliocrm_organizations set installedappid = @a where organizationid = @o", ("a", app), ("o", org));
            // The contact id equals the organization id, so this mail belongs to the
            // organization's contact.
            await HostFixture.SqlAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@o, @m, 1)", ("o", org), ("m", mail));
            // The platform user shares the contact's mail, which is how routes working from the
            // organization can reach this user. Its unibaseid is a fresh GUID.
            var user = await HostFixture.SqlAsync("insert into unibasecmn_users (username, emailaddress, unibaseid, tenantid) values ('Owner', @m, @u, 0) returning userid", ("m", mail), ("u", Guid.NewGuid().ToString()));
            return (org, Convert.ToInt64(app), Convert.ToInt64(user), mail);
        }

        /// <summary>
        /// Links the platform user to the organization's tenant by its unibaseid, then assigns it
        /// the subscription role.
        /// </summary>
        [Fact]
        public async Task SubscribedUserJoinsTheTenantAndTakesTheSubscriptionRole()
        {
            var (org, _, user, _) = await SeedSubscribedOrganizationAsync();
            // The unibaseid is read back because usertenants is keyed by it, not by userid.
            var unibaseId = (string)await HostFixture.SqlAsync("select unibaseid from unibasecmn_users where userid = @u", ("u", user));
            Assert.Equal("User UnibaseID Updated Successfully", (string)(await _host.PostAsync($"/action/{Route}savesubscribeduser?organizationid={org}"))["Message"]);
            // The link is to tenant 1, the tenant of the seeded organization.
            Assert.Equal(1L, await HostFixture.IdAsync("select tenantid from unibasecmn_usertenants where unibaseid = @u", ("u", unibaseId)));

            // Ensures exactly one role with this name exists, since the assign route looks it up
            // by name.
            await HostFixture.SqlAsync("insert into unibasecmn_roles (rolename, tenantid) select 'Subscription User', 1 where not exists (select 1 from unibasecmn_roles where rolename = 'Subscription User')");
            Assert.Equal("User Assign Role Successfully", (string)(await _host.PostAsync($"/action/{Route}assignroletosubcribeduser?organizationid={org}"))["Message"]);
            Assert.Equal("Subscription User", await HostFixture.SqlAsync("select r.rolename from unibasecmn_userroles ur join unibasecmn_roles r on r.roleid = ur.roleid where ur.userid = @u", ("u", user)));
        }

        /// <summary>
        /// Saves an order, updates its payment from the gateway fields, and checks that the
        /// organization moves to its app's Confirmed stage.
        /// </summary>
        [Fact]
        public async Task PaymentDetailsAreUpdatedAndTheOrganizationConfirmed()
        {
            var (org, app, _, _) = await SeedSubscribedOrganizationAsync();
            var order = "ORD-" + org;
            // BizOrderId is the negated organization id, a value that no real order id takes.
            await _host.PostAsync("/action/" + Route + "savesubscripuionorderdata", new { OrganizationId = org, BranchId = 1, PlanItemId = 11, TenureId = 2, SubscriptionsUserId = 1, PaymentDetails = new { OrderId = order, BizOrderId = -org, TenureId = 2, TotalAmount = 11800 } });
            var updated = await _host.PostAsync($"/action/{Route}updatepaymentdeatils", new { OrderId = order, CFPaymentId = "cf_" + org, PaymentStatus = "SUCCESS", PaymentMethod = "upi", BankReference = "BR" + org, IsCaptured = true });
            // The expected message begins with a space and is compared exactly.
            Assert.Equal(" Updated Successfully", (string)updated["Message"]);
            Assert.Equal("cf_" + org, await HostFixture.SqlAsync("select cfpaymentid from galmeliotransact_subscriptionpaymentdetails where orderid = @o", ("o", order)));
            Assert.Equal("SUCCESS", await HostFixture.SqlAsync("select paymentstatus from galmeliotransact_subscriptionpaymentdetails where orderid = @o", ("o", order)));
            // The join requires the organization's stage to belong to the organization's app, so
            // only the Confirmed stage seeded for it can match.
            Assert.Equal("Confirmed", await HostFixture.SqlAsync("select s.stagename from galmeliocrm_organizations o join unibase_stages s on s.stageid = o.stageid where o.organizationid = @o and s.installedappid = @a", ("o", org), ("a", app)));
            // An order id with a leading "-" matches no saved order and gets the not-exist
            // message.
            Assert.Equal("OrderId does not exist", (string)(await _host.PostAsync($"/action/{Route}updatepaymentdeatils", new { OrderId = "-" + order }, ok: false))["Message"]);
        }

        /// <summary>
        /// Moves a sales order from Open to the stage with reference status 2, and marks a payment
        /// stage on an invoice id.
        /// </summary>
        [Fact]
        public async Task OrderMovesToItsStatusesFirstStageAndAPaymentStageIsMarked()
        {
            // Ten hex characters make the app's unique name and the order number unique to this
            // run.
            var n = Guid.NewGuid().ToString("N").Substring(0, 10);
            var app = await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) values (@u, 'Sales Order', 'galmeliotransact_orders') returning installedappid", ("u", "SubscriptionOrders_" + n));
            var lob = await HostFixture.SqlAsync("insert into galmeliocmn_lobs (lobname, tenantid) values ('Lubes', 1) returning lobid");
            var status = await HostFixture.StageStatusAsync(1, "Open");
            var open = await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, installedappid, stageindex, tenantid) values ('Open', @s, @a, 0, 1) returning stageid", ("s", status), ("a", app));
            // Both stages belong to the same app with index 0. This one uses reference status 2,
            // which the orderstatusid of 2 below picks.
            var confirmed = await HostFixture.SqlAsync("insert into unibase_stages (stagename, stagestatusid, installedappid, stageindex, tenantid) values ('Confirmed', @s, @a, 0, 1) returning stageid", ("s", await HostFixture.StageStatusAsync(2)), ("a", app));
            var series = await HostFixture.SqlAsync("insert into unibase_series (seriesname, tenantid) values ('SO', 1) returning seriesid");
            var type = await HostFixture.SqlAsync("insert into galmeliotransact_ordertypes (ordertypename) values ('Sales') returning ordertypeid");
            // One contact stands for the organization and the salesperson, and its one address
            // fills all four address columns.
            var org = await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, tenantid) values ('Kiran Motors', 1) returning contactid");
            var address = await HostFixture.SqlAsync("insert into galmeliocrm_contactaddress (contactid, addressname, tenantid) values (@c, 'Main road', 1) returning contactaddressid", ("c", org));
            // The order starts at the Open stage and belongs to the app, so a stage change can
            // only pick among this app's two stages.
            var order = await HostFixture.SqlAsync("insert into galmeliotransact_orders (orderno, ordertypeid, seriesid, lobid, salespersonid, stageid, organizationid, shippingaddressid, shipfromaddressid, billingaddressid, billfromaddressid, installedappid, totalamount, taxamount, discountamount, scrapdiscountamount, tenantid) "
                + "values (@no, @t, @se, @l, @o, @s, @o, @a, @a, @a, @a, @app, 100, 18, 0, 0, 1) returning orderid",
                ("no", "SO-" + n), ("t", type), ("se", series), ("l", lob), ("o", org), ("s", open), ("a", address), ("app", app));

            // orderstatusid=2 moves the order to the stage whose status came from reference status
            // 2, the Confirmed stage.
            var moved = await _host.PostAsync($"/action/{Route}updateorderstage?orderid={order}&orderstatusid=2");
            Assert.Equal("Stage Updated Successfully", (string)moved["Message"]);
            Assert.Equal(confirmed, await HostFixture.SqlAsync("select stageid from galmeliotransact_orders where orderid = @o", ("o", order)));
            // A negated order id matches no order.
            Assert.Equal("Order does not exist", (string)(await _host.PostAsync($"/action/{Route}updateorderstage?orderid=-{order}&orderstatusid=2"))["Message"]);

            // The invoice id is negated, and the success message is read from inside Result, not
            // from the top-level Message.
            var marked = await _host.PostAsync($"/action/{Route}updatepaymentstage?invoiceid=-{order}&paymentstatus=true");
            Assert.Equal("Stage Changed Successfully", (string)marked["Result"]["Message"]);
        }

        /// <summary>
        /// Finds one seeded subscriber by contact number, order id and company, checks the
        /// empty-number case, then reads a lead by its id.
        /// </summary>
        [Fact]
        public async Task SubscriberIsFoundByContactNumberOrderCompanyAndLead()
        {
            var phone = Random.Shared.NextInt64(6_000_000_000, 9_999_999_999).ToString();
            var order = "ORD-" + phone;
            var company = "Blue Hill " + phone;
            // paymentstatus is seeded as true and totalamount as 23600, which the order-id read
            // returns.
            await HostFixture.SqlAsync("insert into galmeliotransact_subscriptionsuser (username, email, contactnumber, organigationname, orderid, totalamount, paymentstatus, tenantid) values ('Lata Menon', @m, @p, @c, @o, 23600, true, 1)",
                ("m", $"lata{phone}@bluehill.example"), ("p", phone), ("c", company), ("o", order));
            Assert.Equal("Lata Menon", (string)(await _host.GetAsync($"/select/{Route}getsubscribtionuserinfobycontactno?contactnumber={phone}"))["Result"]["UserName"]);
            Assert.Equal(23600m, (decimal)(await _host.GetAsync($"/select/{Route}getuserinfobyorderid?orderid={order}"))["Result"]["TotalAmount"]);
            Assert.Equal(order, (string)(await _host.GetAsync($"/select/{Route}getsubscripuionuserdata?orgname={company}"))["Result"]["OrderId"]);
            // An empty contact number is refused with Code "404" and a message instead of a
            // lookup.
            var empty = await _host.GetAsync($"/select/{Route}getsubscribtionuserinfobycontactno?contactnumber=");
            Assert.Equal("404", (string)empty["Code"]);
            Assert.Equal("Phonenumber Empty", (string)empty["Message"]);

            // The lead shares the subscriber's company and mail, and the try-user read returns the
            // company as OrganizationName.
            var lead = await HostFixture.SqlAsync("insert into galmeliocrm_leads (organizationname, contactpersonname, email, statusid, tenantid) values (@c, 'Lata', @m, 1, 1) returning leadid", ("c", company), ("m", $"lata{phone}@bluehill.example"));
            Assert.Equal(company, (string)(await _host.GetAsync($"/select/{Route}gettryuserinfo?leadid={lead}"))["Result"]["OrganizationName"]);
        }

        /// <summary>The mail that reached the local mailbox (GALMELIO_MAIL) for the recipient; null when none came within ten seconds.</summary>
        private static async Task<string> MailToAsync(string recipient)
        {
            // The folder is the Maildir "new" directory under the GALMELIO_MAIL root, or under a
            // default root when the variable is unset.
            var folder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("GALMELIO_MAIL") ?? "/tmp/galmelio-mail", "galmelio", "Maildir", "new");
            // 50 rounds with a 200 ms pause each wait about ten seconds before giving up with
            // null.
            for (var i = 0; i < 50; i++)
            {
                // The folder may not exist until the first mail is delivered, so its absence only
                // means waiting another round.
                if (System.IO.Directory.Exists(folder))
                    foreach (var file in System.IO.Directory.GetFiles(folder))
                    {
                        // Removing quoted-printable soft line breaks ("=" at a line end) joins
                        // wrapped lines, so the header and body checks see whole strings.
                        var text = System.IO.File.ReadAllText(file).Replace("=\r\n", "").Replace("=\n", "");
                        // The first file whose text holds the recipient's To header is taken, so
                        // each test uses a unique recipient to get its own mail.
                        if (text.Contains("To: " + recipient)) return text;
                    }
                await Task.Delay(200);
            }
            return null;
        }

        /// <summary>
        /// Points the default mail settings at a local SMTP server, then checks the OTP mail, the
        /// password mail, and mails built from the try-now template.
        /// </summary>
        [Fact]
        public async Task RegistrationMailsCarryTheOtpThePasswordAndTheTemplate()
        {
            // The registry is static and shared, so the values set here must be reset in the
            // finally block.
            var configuration = Unibase.Configurations.ConfigurationRegistry.Configuration;
            // The setting value is supplied Base64-encoded, as a UTF-8 string.
            configuration["DefaultEmailSettings:setting"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("galmelio@localhost:galmelio"));
            configuration["DefaultEmailSettings:smtpclient"] = "127.0.0.1";
            configuration["DefaultEmailSettings:port"] = "10025";
            configuration["DefaultEmailSettings:defaultcredentials"] = "false";
            configuration["DefaultEmailSettings:enablessl"] = "false";
            try
            {
                var n = Guid.NewGuid().ToString("N").Substring(0, 12);
                var otpMail = $"otp{n}@greenleaf.example";
                Assert.Equal("Mail sent", (string)(await _host.PostAsync($"/action/{Route}sendemailtoregisteruser?toemail={otpMail}&ismail=true"))["Message"]);
                // The OTP in the mail is the fixed 123456 that the verification below also uses.
                Assert.Contains("Your OTP for registration is 123456", await MailToAsync(otpMail));
                // The highest otpid is taken as the row created by the send above.
                var otp = await HostFixture.SqlAsync("select max(otpid) from unibasecmn_userotps");
                var verified = await _host.PostAsync($"/action/{Route}validateotpuser?otpid={otp}&userotp=123456");
                Assert.Equal("Otp Verified", (string)verified["Message"]);
                // A different code for the same otp row is rejected as invalid.
                Assert.Equal("Please enter valid otp", (string)(await _host.PostAsync($"/action/{Route}validateotpuser?otpid={otp}&userotp=654321"))["Message"]);
                // A negated otp id matches no row and gets the not-exists message.
                Assert.Equal("Otp Info doesn't exists", (string)(await _host.PostAsync($"/action/{Route}validateotpuser?otpid=-{otp}&userotp=123456"))["Message"]);

                var passwordMail = $"pwd{n}@greenleaf.example";
                // The password is "Xy" plus the run's suffix, so the check below finds this run's
                // mail.
                Assert.Equal("Mail sent", (string)(await _host.PostAsync($"/action/{Route}sendemailandpasswordtoregisteruser?toemail={passwordMail}&password=Xy{n}&loginurl=https://app.example/login&username=Nisha"))["Message"]);
                Assert.Contains("Password: Xy" + n, await MailToAsync(passwordMail));

                var formatMail = $"fmt{n}@greenleaf.example";
                // The lead holds this address, giving the template mail a user to fill in.
                await HostFixture.SqlAsync("insert into galmeliocrm_leads (organizationname, contactpersonname, email, contactnumbers, statusid, tenantid) values ('Greenleaf Agro', 'Nisha', @m, '9988776655', 1, 1)", ("m", formatMail));
                // Two statements: insert the settings app if absent, then select its id, so the id
                // is returned whether or not the insert ran.
                var app = await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, apptitle) select @u, 'Subscription settings' where not exists (select 1 from unibase_installedapps where uniquename = @u); select installedappid from unibase_installedapps where uniquename = @u",
                    ("u", "Galmelio_Extension_Transact_Subscriptionsettings_App_Subscriptionsettings"));
                // The template text is stored URL-escaped and is tied to the settings app. It is
                // inserted only when that app has no template yet.
                await HostFixture.SqlAsync("insert into unibase_templates (templatename, templatetext, templateproviderid, templateprovidername, installedappid, tenantid) select 'Try now', @t, 1, 'Subscription TryNow Email', @a, 1 where not exists (select 1 from unibase_templates where installedappid = @a)",
                    ("t", Uri.EscapeDataString("Welcome {{userName}}, sign in as {{userId}}")), ("a", app));
                Assert.Equal("Mail sent", (string)(await _host.PostAsync($"/action/{Route}sendemailandpasswordtoregisterformat?toemail={formatMail}&password=x&loginurl=https://app.example/login&username=Nisha"))["Message"]);
                // The {{userName}} and {{userId}} placeholders are filled with the username and
                // the mail address.
                Assert.Contains("Welcome Nisha, sign in as " + formatMail, await MailToAsync(formatMail));

                // The login mail of the same template: the user's name, the address as the login id (the url's "-" read as "//").
                var loginMail = $"login{n}@greenleaf.example";
                // The username "Meera%20Rao" is decoded to a name with a space, which shows in the
                // expected text.
                var sent = await _host.PostAsync($"/action/{Route}getmailbodyhtml?usermail={loginMail}&password=Qw{n}&url=https:-app.example-login&username=Meera%20Rao");
                Assert.Equal("Mail sent", (string)sent["Message"]);
                Assert.Contains("Welcome Meera Rao, sign in as " + loginMail, await MailToAsync(loginMail));
            }
            finally
            {
                // Setting each key to null removes these values for later tests in the collection.
                foreach (var key in new[] { "setting", "smtpclient", "port", "defaultcredentials", "enablessl" }) configuration["DefaultEmailSettings:" + key] = null;
            }
        }

        /// <summary>
        /// Points the default SMS setting at the test host's own /sms endpoint, then checks the OTP
        /// text that arrives for a local number and for a number with a country code.
        /// </summary>
        [Fact]
        public async Task RegistrationOtpGoesBySmsThroughTheDefaultSmsSetting()
        {
            var configuration = Unibase.Configurations.ConfigurationRegistry.Configuration;
            // The setting name stored in configuration and used as the key of the settings row.
            var key = "SMS Web 24x7";
            configuration["AppSettings:DefaultSmsSetting"] = key;
            try
            {
                // The setting value is a gateway URL template with {{mobileno}} and {{message}}
                // placeholders, aimed at the host's base address. Tenant 0 holds it, and it is
                // inserted only when absent.
                await HostFixture.SqlAsync("insert into unibase_settings (settingname, settingvalue, tenantid) select @k, @v, 0 where not exists (select 1 from unibase_settings where settingname = @k and tenantid = 0)",
                    ("k", key), ("v", _host.Services.BaseAddress.ToString().TrimEnd('/') + "/sms?to={{mobileno}}&text={{message}}"));
                var phone = Random.Shared.NextInt64(6_000_000_000, 9_999_999_999).ToString();
                // With ismail=false the toemail value is treated as a phone number.
                var sent = await _host.PostAsync($"/action/{Route}sendemailtoregisteruser?toemail={phone}&ismail=false");
                Assert.Equal("Ok", (string)sent["Status"]);
                // Result carries the new otpid as a string, which must be the highest otpid in the
                // table.
                Assert.Equal(await HostFixture.IdAsync("select max(otpid) from unibasecmn_userotps"), Convert.ToInt64((string)sent["Result"]));
                object report = null;
                // Polls up to 50 times, 100 ms apart, for the delivery report. The delay sits in
                // the iterator, so it runs after each try, including the last.
                for (var i = 0; i < 50 && report == null; i++, await Task.Delay(100))
                    report = await HostFixture.SqlAsync("select deliveryreport from galmeliocommuncations_sms where tophonenumber = @p and description = 'Registration OTP'", ("p", phone));
                // The delivery report is "MsgID:" followed by an id, and the id is used to fetch
                // the message the test endpoint received. If no report arrived, Substring on null
                // fails the test.
                var message = JObject.Parse(await _host.Services.GetStringAsync("/sms/" + ((string)report).Substring("MsgID:".Length)));
                Assert.Equal(phone, (string)message["to"]);
                Assert.Contains("Your OTP for registration is 123456", (string)message["text"]);
                // A number written with its country code reaches the gateway as written.
                var international = "+91" + phone;
                // The number is escaped so the "+" survives the query string instead of being read
                // as a space.
                await _host.PostAsync($"/action/{Route}sendemailtoregisteruser?toemail={Uri.EscapeDataString(international)}&ismail=false");
                report = null;
                // The same polling, now keyed by the number with its country code, as it was
                // stored.
                for (var i = 0; i < 50 && report == null; i++, await Task.Delay(100))
                    report = await HostFixture.SqlAsync("select deliveryreport from galmeliocommuncations_sms where tophonenumber = @p and description = 'Registration OTP'", ("p", international));
                Assert.Equal(international, (string)JObject.Parse(await _host.Services.GetStringAsync("/sms/" + ((string)report).Substring("MsgID:".Length)))["to"]);
            }
            finally
            {
                // Clearing the setting keeps later tests from sending SMS through this gateway.
                configuration["AppSettings:DefaultSmsSetting"] = null;
            }
        }

        [Fact]
        public async Task GeneratedPasswordAndToken()
        {
            // The generated password comes back in Message and is ten characters long.
            var password = (string)(await _host.PostAsync($"/action/{Route}getgeneratedpassword"))["Message"];
            Assert.Equal(10, password.Length);
            // The whole answer is turned to text, so "123456" may appear anywhere in it.
            Assert.Contains("123456", (await _host.GetAsync($"/select/{Route}generatedtoken")).ToString());
        }

        /// <summary>
        /// Starts the repayment process for a saved order and waits for the background work to log
        /// a "Sales Order" data-API entry against the subscriber.
        /// </summary>
        [Fact]
        public async Task RepaymentProcessRunsInTheBackgroundFromTheOrdersPayment()
        {
            var org = HostFixture.NewId();
            // A fresh id used as the subscriber id, which the log entry carries as its refid.
            var subscriber = HostFixture.NewId();
            var order = "ORD-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            await _host.PostAsync("/action/" + Route + "savesubscripuionorderdata", new { OrganizationId = org, BranchId = 1, PlanItemId = 11, TenureId = 2, SubscriptionsUserId = subscriber, PaymentDetails = new { OrderId = order, BizOrderId = -org, TenureId = 2, TotalAmount = 11800 } });
            var answer = await _host.PostAsync($"/action/{Route}subscribeuserrepayementprocess?orderid={order}");
            // The route answers at once with this notice, before the background work is done.
            Assert.Equal("You will get notification after Process Is done", (string)answer["Message"]);
            object logged = null;
            // Polls up to 50 times, 100 ms apart. logged stays null if nothing is written, and the
            // assert then fails.
            for (var i = 0; i < 50 && logged == null; i++, await Task.Delay(100))
                logged = await HostFixture.SqlAsync("select apiname from unibase_dataapilogitems where refid = @s and apiname = 'Sales Order'", ("s", subscriber));
            Assert.Equal("Sales Order", logged);
        }

        /// <summary>
        /// Upgrades a seeded unpaid subscriber's plan, adds a new subscriber when the id is 0, and
        /// then marks the first one paid.
        /// </summary>
        [Fact]
        public async Task SubscribersPlanOrderIsUpgradedAndMarkedPaid()
        {
            // [..12] takes the first twelve hex characters of the GUID, as Substring(0, 12) does
            // in the other tests.
            var order = "ORD-" + Guid.NewGuid().ToString("N")[..12];
            // The subscriber starts on plan 11, tenure 2 over 12 periods, at 11800, unpaid, and
            // its id comes back from the returning clause.
            var subscriber = await HostFixture.IdAsync("insert into galmeliotransact_subscriptionsuser (username, email, planid, tenureid, tenureperiod, totalamount, paymentstatus, tenantid) values ('Meera', @m, 11, 2, 12, 11800, false, 1) returning subscriptionsuserid",
                ("m", order + "@coastal.example"));
            var upgraded = await _host.PostAsync($"/action/{Route}upgradesubcriptionuserinfo", new { SubscriptionsUserId = subscriber, OrderObject = "{\"plan\":\"Pro\"}", OrderToken = "otk-77", OrderId = order, TenureId = 3, TenurePeriod = 24, PlanId = 12, TotalAmount = 26000, SubscriptionUserCount = 12 });
            Assert.Equal("Subscription User Successfully", (string)upgraded["Message"]);
            // concat_ws joins the fields with "|". The amount prints as 26000.00 from the column's
            // two decimals. The name is absent from the upgrade payload and stays as seeded.
            Assert.Equal("12|3|24|26000.00|12|otk-77|{\"plan\":\"Pro\"}|" + order + "|Meera", await HostFixture.SqlAsync("select concat_ws('|', planid, tenureid, tenureperiod, totalamount, subscriptionusercount, ordertoken, orderobject, orderid, username) from galmeliotransact_subscriptionsuser where subscriptionsuserid = @s", ("s", subscriber)));
            // A subscriber not yet known is a new row of the order alone.
            await _host.PostAsync($"/action/{Route}upgradesubcriptionuserinfo", new { SubscriptionsUserId = 0, OrderId = order + "-N", PlanId = 12, TotalAmount = 1200 });
            // The new row is found by its own order id and a null username, and holds only the
            // amount that was sent.
            Assert.Equal(1200m, Convert.ToDecimal(await HostFixture.SqlAsync("select totalamount from galmeliotransact_subscriptionsuser where orderid = @o and username is null", ("o", order + "-N"))));

            // Marking it paid answers a success.
            var paid = await _host.PostAsync($"/action/{Route}UpdateSubscriptionData", new { SubscriptionsUserId = subscriber });
            Assert.Equal("Ok", (string)paid["Status"]);
            Assert.Equal("Subscription user data update is true", (string)paid["Message"]);
            // paymentstatus is now true, changed from the seeded false.
            Assert.Equal(true, await HostFixture.SqlAsync("select paymentstatus from galmeliotransact_subscriptionsuser where subscriptionsuserid = @s", ("s", subscriber)));
        }

        /// <summary>
        /// Seeds a country, state and district, with two cities in that district, and searches
        /// cities by term.
        /// </summary>
        [Fact]
        public async Task CitiesOfTheSignUpAreOfferedByName()
        {
            // Eight hex characters, added to both city names, so the search matches only this
            // run's cities.
            var n = Guid.NewGuid().ToString("N")[..8];
            // A city is offered with its district, state and country.
            var country = await HostFixture.IdAsync("insert into galmeliocrm_countries (countryname, tenantid, statusid) values ('India', 1, 1) returning countryid");
            var state = await HostFixture.IdAsync("insert into galmeliocrm_states (statename, countryid, tenantid, statusid) values ('Karnataka', @c, 1, 1) returning stateid", ("c", country));
            var district = await HostFixture.IdAsync("insert into galmeliocrm_districts (districtname, stateid, tenantid, statusid) values ('Udupi', @s, 1, 1) returning districtid", ("s", state));
            // One insert statement reused for both cities, with the name and district as
            // parameters.
            const string city = "insert into galmeliocrm_cities (cityname, districtid, tenantid, statusid) values (@c, @d, 1, 1) returning cityid";
            var udupi = await HostFixture.IdAsync(city, ("c", "Udupi " + n), ("d", district));
            await HostFixture.IdAsync(city, ("c", "Mulki " + n), ("d", district));
            // The term is lower case yet finds the city whose name starts with a capital, and the
            // other city under the same district is not returned.
            var found = Assert.Single((JArray)(await _host.GetAsync($"/select/{Route}getcities?term=udupi%20{n}&authtoken=x"))["Result"]);
            Assert.Equal(udupi.ToString(), (string)found["Id"]);
            Assert.Equal("Udupi " + n, (string)found["Label"]);
            // A term with no match still returns one entry, labelled "No item found".
            Assert.Equal("No item found", (string)Assert.Single((JArray)(await _host.GetAsync($"/select/{Route}getcities?term=zz{n}&authtoken=x"))["Result"])["Label"]);
        }

        /// <summary>
        /// Moves an invoice from its Draft stage to its Confirmed stage, finding it by version
        /// guid.
        /// </summary>
        [Fact]
        public async Task InvoiceMovesToItsConfirmedStage()
        {
            var app = await HostFixture.SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tablename) values (@u, 'Sales Invoice', 'galmeliotransact_invoices') returning installedappid", ("u", "SubscriptionInvoices_" + Guid.NewGuid().ToString("N")));
            // Adds a stage to the invoice app, with index 1, under a status built from the given
            // reference status and name, and returns the new stageid.
            async Task<object> Stage(string name, int refStatus)
            {
                var status = await HostFixture.StageStatusAsync(refStatus, name);
                return await HostFixture.SqlAsync("insert into unibase_stages (installedappid, stagename, stageindex, stagestatusid, statusid) values (@a, @n, 1, @s, 1) returning stageid", ("a", app), ("n", name), ("r", refStatus), ("s", status));
            }
            var draft = await Stage("Draft", 1);
            // The Confirmed stage uses reference status 5, and the invoice is expected to land on
            // it.
            var confirmed = await Stage("Confirmed", 5);
            var lob = await HostFixture.SqlAsync("insert into galmeliocmn_lobs (lobname, shortcode) values ('Subscriptions', 'SB') returning lobid");
            var org = await HostFixture.SqlAsync("insert into galmeliocrm_contacts (contactname, contacttypeid) values ('Greenleaf Agro', 2) returning contactid");
            var address = await HostFixture.SqlAsync("insert into galmeliocrm_contactaddress (contactid, addressname) values (@o, 'HQ') returning contactaddressid", ("o", org));
            var type = await HostFixture.SqlAsync("insert into galmeliotransact_journaltypes (journaltypename) values ('Sales') returning journaltypeid");
            // The journal row comes first, because the invoice row below reuses its journalid as
            // the invoiceid.
            var invoice = await HostFixture.SqlAsync("insert into galmeliotransact_journals (journaldate, refdate, journalno, totalamount, journaltypeid, contactid, tenantid) values (now(), now(), 'INV-SUB', 11800, @t, @o, 1) returning journalid", ("t", type), ("o", org));
            var guid = Guid.NewGuid().ToString();
            // The invoice starts at the Draft stage and carries the GUID the route looks it up by.
            // One contact and one address fill its party and address columns.
            await HostFixture.SqlAsync("insert into galmeliotransact_invoices (invoiceid, installedappid, stageid, invoicetypeid, lobid, organizationid, salespersonid, billfromaddressid, billtoaddressid, shipfromaddressid, shiptoaddressid, versionguid, tenantid, createddate) " +
                                       "values (@i, @a, @s, 1, @l, @o, @o, @ad, @ad, @ad, @ad, @g, 1, now())", ("i", invoice), ("a", app), ("s", draft), ("l", lob), ("o", org), ("ad", address), ("g", guid));

            // The invoice is found by versionguid alone, with orderid set to 0.
            var answer = await _host.PostAsync($"/action/{Route}updateinvoicestage?versionguid={guid}&orderid=0");
            Assert.Equal("Invoice confirmed successfully.", (string)answer["Result"]);
            // The stored stage is now the Confirmed stage's id.
            Assert.Equal(confirmed, await HostFixture.SqlAsync("select stageid from galmeliotransact_invoices where invoiceid = @i", ("i", invoice)));
        }
    }
}
