/*
 * Exercises the host's offer endpoints: form action providers under one route prefix and
 * field-change providers under another, each posted a JSON body shaped like a form or field
 * request. Two static helpers seed the common data. Offer creates a fresh line of business, scheme
 * type, offer group and running offer; Customer creates a customer organization in a given stage.
 * Each test adds its own plans, tags, contacts, wallets or orders, then checks the reply's Message
 * together with the rows the providers wrote. Calls that expect a refusal pass ok: false to
 * PostAsync.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>Offers (007): plan items, stage changes, campaign rules, offer contacts and credit notes through the host.</summary>
    [Collection("host")]
    public class OffersTests
    {
        /// <summary>
        /// Form route prefix; the provider's class name is appended to it.
        /// </summary>
        private const string OfferForms = "/form/Galmelio.Transact.Offers.ActionProviders.";
        /// <summary>
        /// Field route prefix; the provider name follows, with "?event=changed" on some calls.
        /// </summary>
        private const string Fields = "/field/Galmelio_Sales_Transact_Transact_Action_";
        private readonly HostFixture _host;

        public OffersTests(HostFixture host) { _host = host; }

        /// <summary>An offer of a new group (line of business of that tag group, the incentive type) in a live stage, running for a year.</summary>
        internal static async Task<(long Offer, long Lob, string Guid)> Offer(long tagGroup = 0, int incentiveType = 0)
        {
            // Stored as the offer's versionguid; the field-change providers are sent this guid to
            // find the offer.
            var guid = Guid.NewGuid().ToString();
            // The line of business carries the tag group, which defaults to 0.
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname, taggroupid, tenantid) values ('Offers', @t, 1) returning lobid", ("t", tagGroup));
            // Each call adds a new scheme type row.
            var scheme = await IdAsync("insert into galmeliotransact_schemetype (schemename, tenantid) values ('Volume', 1) returning schemetypeid");
            // The incentive type is kept on the group; the credit-note test passes 1.
            var group = await IdAsync("insert into galmeliotransact_offergroups (offergroupname, lobid, schemetypeid, incentivetypeid, tenantid) values ('Campaign', @l, @s, @i, 1) returning offergroupid", ("l", lob), ("s", scheme), ("i", incentiveType));
            var live = await StageAsync(1, "Active");
            // Runs from 30 days ago to a year ahead, so now() falls within it; its credit note
            // series 3 is the one the credit-note query checks.
            var offer = await IdAsync("insert into galmeliotransact_offers (offername, offergroupid, stageid, fromdate, todate, creditnoteseriesid, versionguid, tenantid) " +
                "values ('Offer', @g, @st, now() - interval '30 days', now() + interval '1 year', 3, @v, 1) returning offerid", ("g", group), ("st", live), ("v", guid));
            return (offer, lob, guid);
        }

        /// <summary>A customer (organization) in a stage of that kind, of the customers app.</summary>
        internal static async Task<(long Org, string Guid)> Customer(long stage)
        {
            // Stored as the organization's versionguid and returned for the field-change
            // providers.
            var guid = Guid.NewGuid().ToString();
            // on conflict do nothing lets this run on every call without failing once tenant 1
            // exists.
            await SqlAsync("insert into unibase_tenants (tenantid) values (1) on conflict do nothing");
            // Each call adds another installed app row under the customers app name.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values ('Galmelio_Platform_CRM_Customers_App_Customers', 1) returning installedappid");
            // The contact id is set explicitly from NewId, and the organization below reuses it as
            // its own id.
            var org = await IdAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Dealer', 1) returning contactid", ("c", NewId()));
            await SqlAsync("insert into galmeliocrm_organizations (organizationid, stageid, installedappid, versionguid, tenantid) values (@o, @s, @a, @g, 1)", ("o", org), ("s", stage), ("a", app), ("g", guid));
            return (org, guid);
        }

        /// <summary>
        /// One item is put on plan P1. The plain provider refuses it for P1 but accepts it for P2,
        /// and refuses a list that repeats an item. The _Sprl provider refuses it for P2 and inside
        /// an offer-wide list.
        /// </summary>
        [Fact]
        public async Task AnItemAlreadyOnThePlanOrTheOfferIsRefused()
        {
            var (offer, _, _) = await Offer();
            var plan = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('P1', @o, 1, 1) returning planid", ("o", offer));
            var other = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('P2', @o, 1, 1) returning planid", ("o", offer));
            // Only an id; no item row is inserted.
            var item = NewId();
            await SqlAsync("insert into galmeliotransact_planitems (planid, itemid, tenantid) values (@p, @i, 1)", ("p", plan), ("i", item));

            var samePlan = await _host.PostAsync(OfferForms + "AddingPlanItemsPreActionProvider", new { defaultPKValue = 0, requestObject = new { planid = plan.ToString(), itemid = item.ToString() } }, ok: false);
            var otherPlan = await _host.PostAsync(OfferForms + "AddingPlanItemsPreActionProvider", new { defaultPKValue = 0, requestObject = new { planid = other.ToString(), itemid = item.ToString() } });
            // Ids 5 and 7 are on no plan, so this refusal comes from 5 appearing twice in the
            // list.
            var repeated = await _host.PostAsync(OfferForms + "AddingPlanItemsPreActionProvider", new { defaultPKValue = 0, requestObject = new { offerid = offer.ToString(), planitems = "[{\"itemid\":5},{\"itemid\":7},{\"itemid\":5}]" } }, ok: false);
            var sprlOtherPlan = await _host.PostAsync(OfferForms + "AddingPlanItemsPreActionProvider_Sprl", new { defaultPKValue = 0, requestObject = new { planid = other.ToString(), itemid = item.ToString() } }, ok: false);
            // A fresh id together with the item already on P1.
            var sprlOffer = await _host.PostAsync(OfferForms + "AddingPlanItemsPreActionProvider_Sprl", new { defaultPKValue = 0, requestObject = new { offerid = offer.ToString(), planitems = $"[{{\"itemid\":{NewId()}}},{{\"itemid\":{item}}}]" } }, ok: false);

            // The messages, including the double space, must match the host's text exactly.
            Assert.Equal("Item  Already Added to the Offer", (string)samePlan["Message"]);
            Assert.Equal("success", (string)otherPlan["Message"]);
            Assert.Equal("Same Item  Added to the List", (string)repeated["Message"]);
            Assert.Equal("Item  Already Added to the Offer", (string)sprlOtherPlan["Message"]);
            Assert.Equal("Item  Already Added to the Offer", (string)sprlOffer["Message"]);
        }

        [Fact]
        public async Task OfferStageChangeSetsTheOffersStatus()
        {
            // Moving the offer to an inactive stage sets its status to 2; moving it back through
            // the _Sprl provider is refused until its plan has a volume, and then sets status 1.
            var (offer, _, guid) = await Offer();
            // Tag lists are stored wrapped in pipes.
            await SqlAsync("update galmeliotransact_offers set includedtags = '|5|' where offerid = @o", ("o", offer));
            var plan = await IdAsync("insert into galmeliotransact_plans (planname, offerid, statusid, tenantid) values ('P1', @o, 1, 1) returning planid", ("o", offer));
            var inactive = await StageAsync(2, "InActive");
            var active = await StageAsync(1, "Active");

            await _host.PostAsync(Fields + "OfferStageChangeActionProvider?event=changed", new { versionguid = guid, oldId = active, newId = inactive });
            var offStatus = Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_offers where offerid = @o", ("o", offer)));
            // The plan has no volume yet, so the _Sprl provider refuses the change.
            var noIncentives = await _host.PostAsync(Fields + "OfferStageChangeActionProvider_Sprl", new { versionguid = guid, oldId = inactive, newId = active }, ok: false);
            // Adding a volume to the plan is what lets the next call succeed.
            await SqlAsync("insert into galmeliotransact_planvolumes (planid, volume, tenantid) values (@p, 100, 1)", ("p", plan));
            await _host.PostAsync(Fields + "OfferStageChangeActionProvider_Sprl", new { versionguid = guid, oldId = inactive, newId = active });

            Assert.Equal(2, offStatus);
            Assert.Equal("Offer doesn't Contain Incentives", (string)noIncentives["Message"]);
            Assert.Equal(1, Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_offers where offerid = @o", ("o", offer))));
        }

        [Fact]
        public async Task ACustomerReachingItsDecidedStageIsEnrolledInTheAutomaticOffersOfItsTags()
        {
            // Fresh ids, so no other test's tags can match.
            long tagGroup = NewId(), tag = NewId();
            var (offer, _, _) = await Offer(tagGroup);
            // Makes the offer automatic for customers carrying this tag.
            await SqlAsync("update galmeliotransact_offers set isauto = true, includedtags = @t where offerid = @o", ("t", "|" + tag + "|"), ("o", offer));
            var decided = await StageAsync(3, "Decided");
            var (org, guid) = await Customer(decided);
            // The customer is tagged twice, once through the tag group and once as a plain tag
            // item.
            await SqlAsync("insert into unibasecmn_groupwisetags (refid, taggroupid, tagid, tenantid) values (@r, @g, @t, 1)", ("r", org), ("g", tagGroup), ("t", tag));
            await SqlAsync("insert into unibasecmn_tagitems (refid, tagid, tenantid) values (@r, @t, 1)", ("r", org), ("t", tag));

            // The field change from stage 0 to the decided stage is what enrols the customer.
            var rule = await _host.PostAsync(Fields + "CampaignRulePostProvider?event=changed", new { versionguid = guid, oldId = 0, newId = decided });
            var enrolledByRule = Convert.ToInt32(await SqlAsync("select statusid from galmeliotransact_offercontacts where offerid = @o and organizationid = @c", ("o", offer), ("c", org)));
            // The organization id is sent both as defaultPKValue and, as a string, as VersionGuid.
            var tags = await _host.PostAsync(OfferForms + "CampaignContactTagsPostActionProvider", new { defaultPKValue = org, requestObject = new { VersionGuid = org.ToString() } });

            Assert.Equal("Offer Rule reconfigured successfully", (string)rule["Message"]);
            Assert.Equal(1, enrolledByRule);
            Assert.Equal("Contact Successfully Added to Offer", (string)tags["Message"]);
            // After both calls there is still exactly one active enrolment, so the second call
            // added no duplicate.
            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_offercontacts where offerid = @o and organizationid = @c and statusid = 1", ("o", offer), ("c", org)));
        }

        [Fact]
        public async Task AnOfferExcludingTwoTagGroupsEnrolsItsCustomerAndClosesTheOfferItDisplaces()
        {
            long tagGroup = NewId(), tag = NewId();
            var (offer, _, _) = await Offer(tagGroup);
            // A second offer, named in the first offer's isexcludeoffer list.
            var (displaced, _, _) = await Offer();
            // The excluded tags are two fresh ids joined by '&', and the customer has neither;
            // isexcludeoffer holds the displaced offer's id wrapped in pipes.
            await SqlAsync("update galmeliotransact_offers set isauto = true, includedtags = @t, excludedtags = @x, isexcludeoffer = @d where offerid = @o",
                ("t", "|" + tag + "|"), ("x", $"|{NewId()}|&|{NewId()}|"), ("d", "|" + displaced + "|"), ("o", offer));
            var decided = await StageAsync(3, "Decided");
            var (org, guid) = await Customer(decided);
            await SqlAsync("insert into unibasecmn_groupwisetags (refid, taggroupid, tagid, tenantid) values (@r, @g, @t, 1)", ("r", org), ("g", tagGroup), ("t", tag));
            await SqlAsync("insert into unibasecmn_tagitems (refid, tagid, tenantid) values (@r, @t, 1)", ("r", org), ("t", tag));
            // The customer starts with an active enrolment in the displaced offer, dated ten days
            // back.
            await SqlAsync("insert into galmeliotransact_offercontacts (offerid, organizationid, fromdate, statusid, createddate, tenantid) values (@d, @c, now() - interval '10 days', 1, now() - interval '10 days', 1)", ("d", displaced), ("c", org));

            var rule = await _host.PostAsync(Fields + "CampaignRulePostProvider?event=changed", new { versionguid = guid, oldId = 0, newId = decided });
            var tags = await _host.PostAsync(OfferForms + "CampaignContactTagsPostActionProvider", new { defaultPKValue = org, requestObject = new { VersionGuid = org.ToString() } });

            Assert.Equal("Offer Rule reconfigured successfully", (string)rule["Message"]);
            Assert.Equal("Contact Successfully Added to Offer", (string)tags["Message"]);
            // string_agg returns every matching row's status, so "1" means one active row and "2"
            // means the displaced enrolment alone, now at status 2.
            const string status = "select string_agg(statusid::text, ',') from galmeliotransact_offercontacts where offerid = @o and organizationid = @c";
            Assert.Equal("1", (string)await SqlAsync(status, ("o", offer), ("c", org)));
            Assert.Equal("2", (string)await SqlAsync(status, ("o", displaced), ("c", org)));
        }

        [Fact]
        public async Task OfferContactsWithTagsGetTheTagTheOfferAssigns()
        {
            var (offer, _, _) = await Offer();
            // The tag the offer assigns to the contacts it takes in.
            var assigned = NewId();
            await SqlAsync("update galmeliotransact_offers set autoassigntag = @t where offerid = @o", ("t", assigned), ("o", offer));
            // Only ids; no contact rows are inserted for either.
            long tagged = NewId(), untagged = NewId();
            // Gives the tagged contact some unrelated tag.
            await SqlAsync("insert into unibasecmn_tagitems (refid, tagid, tenantid) values (@r, @t, 1)", ("r", tagged), ("t", NewId()));

            // includedcontacts is a JSON string nested in RequestObj.
            var withTags = await _host.PostAsync(OfferForms + "OfferContactsPostActionProvider", new { defaultPKValue = 0, requestObject = new { RequestObj = new { includedcontacts = $"[{{\"organizationid\":{tagged},\"offerid\":{offer}}}]" } } });
            var passed = await _host.PostAsync(OfferForms + "OfferContactsPostActionProvider", new { defaultPKValue = 0, requestObject = new { RequestObj = new { includedcontacts = $"[{{\"organizationid\":{untagged},\"offerid\":{offer}}}]" } } });

            Assert.Equal("success", (string)withTags["Message"]);
            // The tagged contact now also carries the offer's tag.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tagitems where refid = @r and tagid = @t", ("r", tagged), ("t", assigned)));
            // The untagged contact is accepted too; its tags are not checked.
            Assert.Equal("success", (string)passed["Message"]);
        }

        [Fact]
        public async Task CreditNotesAreIssuedForTheOffersEligibleWallets()
        {
            // Incentive type 1 on the offer's group.
            var (offer, lob, guid) = await Offer(incentiveType: 1);
            // closed is used as the owner of the status-3 wallet and, below, as the order's sales
            // person.
            long contact = NewId(), closed = NewId();
            var type = await IdAsync("insert into galmeliotransact_wallettypes (wallettypeid, wallettypename) values (@t, 'Offer') returning wallettypeid", ("t", NewId()));
            // Two wallets linked to the offer's guid: 250 at status 1 for the contact, and 90 at
            // status 3 for closed.
            await SqlAsync("insert into galmeliotransact_wallets (contactid, wallettypeid, walletno, walletvalue, walletstatusid, refguid, tenantid) values (@c, @t, 'W-1', 250, 1, @g, 1), (@x, @t, 'W-2', 90, 3, @g, 1)",
                ("c", contact), ("x", closed), ("t", type), ("g", guid));
            // A free-goods order of the offer (its sales agent guid), with its line; the sales order form saves it with its lines (the form's action).
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid, statusid) values (@n, 'galmeliotransact_orders', 'orderid', 1, 1) returning installedappid", ("n", "foc_" + guid));
            var draft = await StageAsync(1, "Draft");
            await SqlAsync("update unibase_stages set installedappid = @a where stageid = @s", ("a", app), ("s", draft));
            await OrderJobsTests.SalesOrderFormAsync(app);
            // The guid keeps the SKU unique for each run.
            var item = await IdAsync("insert into galmeliotransact_items (itemname, sku, tenantid, statusid) values ('Free Widget', @k, 1, 1) returning itemid", ("k", "FW-" + guid));
            await SqlAsync("insert into galmeliotransact_ordertypes (ordertypeid, ordertypename) values (1, 'Sales') on conflict (ordertypeid) do nothing");
            // The offer's order series, numbering from 1 with prefix FOC- and padding 4.
            var series = await IdAsync("insert into unibase_series (seriesname, prefix, nextnumber, padding, installedappid, tenantid, statusid) values ('FOC', 'FOC-', 1, 4, @a, 1, 1) returning seriesid", ("a", app));
            await SqlAsync("update galmeliotransact_offers set orderseriesid = @s where offerid = @o", ("s", series), ("o", offer));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid, statusid) values (@c, 'Dealer', 1, 1), (@p, 'Sales Person', 1, 1)", ("c", contact), ("p", closed));
            var address = await IdAsync("insert into galmeliocrm_contactaddress (contactid, addressname, tenantid, statusid) values (@c, 'Dealer HQ', 1, 1) returning contactaddressid", ("c", contact));
            // The address id is also inserted as a branch id.
            await SqlAsync("insert into galmeliocrm_branches (branchid, companyid) values (@b, 1)", ("b", address));
            var term = await IdAsync("insert into galmeliotransact_paymentterms (paymenttermname, tenantid, statusid) values ('Net 30', 1, 1) returning paymenttermid");
            // salesagentversionguid carries the offer's guid, which links the order to the offer.
            var order = await IdAsync("insert into galmeliotransact_orders (orderno, ordertypeid, organizationid, salespersonid, stageid, seriesid, lobid, installedappid, shippingaddressid, billingaddressid, shipfromaddressid, billfromaddressid, paymenttermid, orderdate, salesagentversionguid, versionguid, tenantid, statusid) " +
                "values ('FOC-1', 1, @c, @p, @s, @se, @l, @a, @ad, @ad, @ad, @ad, @t, now(), @g, @v, 1, 1) returning orderid",
                ("c", contact), ("p", closed), ("s", draft), ("se", series), ("l", lob), ("a", app), ("ad", address), ("t", term), ("g", guid), ("v", Guid.NewGuid().ToString()));
            // One line of 3 x 40 = 120.
            await SqlAsync("insert into galmeliotransact_orderitems (orderid, itemid, quantity, unitprice, rowtotal, tenantid, statusid) values (@o, @i, 3, 40, 120, 1, 1)", ("o", order), ("i", item));
            // Counts credit notes (invoice type 7) in the offer's credit note series 3 for one
            // organization, amount and line of business.
            const string notes = "select count(*) from galmeliotransact_invoices i join galmeliotransact_journals j on j.journalid = i.invoiceid " +
                "where i.organizationid = @c and i.invoicetypeid = 7 and i.assessableamount = @a and i.lobid = @l and j.seriesid = 3";

            // The offer is named only through DocParameters; RequestObj is empty.
            await _host.PostAsync(OfferForms + "OfferCreditNoteActionProviders", new { defaultPKValue = 0, requestObject = new { RequestObj = new { },
                DocParameters = new[] { new { DocType = "galmeliotransact_offers", Parameters = new { offerid = offer } } } } });
            // The note asserted below has an assessable amount of 120, the walletvalue, not the
            // 100 sent as walletassesibleamount.
            await _host.PostAsync(OfferForms + "WalletsCreditNoteActionProviders", new { defaultPKValue = 0, requestObject = new { RequestObj = new { offerid = offer, contactid = contact, walletvalue = 120, walletassesibleamount = 100, description = "Settled" },
                DocParameters = new object[0] } });

            // The contact's 250 wallet produced one note of 250.
            Assert.Equal(1L, await IdAsync(notes, ("c", contact), ("a", 250m), ("l", lob)));
            // The order is saved again through the sales order form in the offer's order series; the form's action keeps its lines (an order
            // neither new nor flagged free-of-cost gets its totals refreshed, not its lines saved).
            Assert.Equal(series + "|1|false", (string)await SqlAsync("select o.seriesid || '|' || count(i.*) || '|' || bool_or(i.isfoc) from galmeliotransact_orders o " +
                "join galmeliotransact_orderitems i on i.orderid = o.orderid where o.orderid = @o and o.lastupdateddate is not null group by o.orderid", ("o", order)));
            Assert.Equal(1L, await IdAsync(notes, ("c", contact), ("a", 120m), ("l", lob)));
            // The status-3 wallet's owner got no invoice at all.
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliotransact_invoices where organizationid = @c", ("c", closed)));
        }

        [Fact]
        public async Task ConfirmingADealerOpensOneStoreCreditWallet()
        {
            // Wallet type 8 is ensured to exist.
            await SqlAsync("insert into galmeliotransact_wallettypes (wallettypeid, wallettypename) values (8, 'Store credit') on conflict do nothing");
            var confirmed = await StageAsync(3, "Confirmed");
            var (org, guid) = await Customer(confirmed);

            await _host.PostAsync(Fields + "WalletCreation?event=changed", new { versionguid = guid, oldId = 0, newId = confirmed });
            // The same change is posted twice, and a count of one shows the second call opened no
            // new wallet.
            await _host.PostAsync(Fields + "WalletCreation?event=changed", new { versionguid = guid, oldId = 0, newId = confirmed });

            Assert.Equal(1L, await IdAsync("select count(*) from galmeliotransact_wallets where contactid = @c and wallettypeid = 8", ("c", org)));
        }
    }
}
