/*
 * Runs integration checks against a running host: each fact seeds database rows, and sometimes
 * files under FileHelper.Root, through the static helpers of HostFixture, then calls a form,
 * select or action endpoint and asserts on the JSON answer or on the rows and files the call left.
 * All facts share one HostFixture, which xUnit gives through the "host" collection. Many inserts
 * therefore use ids from NewId, Guid-based names, or "where not exists" guards so repeated runs on
 * one database don't collide. The two longest facts register forms and their action classes first,
 * and their saves through /forms/{name}/save depend on that order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Suite
{
    /// <summary>What the parts' jobs rest on in the platform, each through a job that needed it.</summary>
    [Collection("host")]
    public class PlatformTests
    {
        /// <summary>
        /// Fixture shared by the classes of the "host" collection; every call to the host and every
        /// SQL helper in these facts goes through it or its statics.
        /// </summary>
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit injects the collection's single fixture instance here, so the host is not rebuilt
        /// for each fact.
        /// </summary>
        public PlatformTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Seeds a contact default for lob 2 and payment-term rule 3, then posts AddContact with
        /// the same contact, rule and lob; the provider must find the seeded row and refuse with
        /// the exact message, so any of the three values differing would let the add go through
        /// instead.
        /// </summary>
        [Fact]
        public async Task AFilterNamesAColumnOfTheInfosTablesItsQueryDoesNotSelect()
        {
            // 012 AddContact over a payment-term rule reads the contact's default with isdeleted = false,
            // which the ContactDefault query does not select.
            var contact = NewId();
            // isdeleted is left out, so the row takes the column's default; the provider's
            // isdeleted = false filter must still match it for the duplicate to be found.
            await SqlAsync("insert into galmeliotransact_contactdefault (contactid, lobid, paymenttermruleid, tenantid) values (@c, 2, 3, 1)", ("c", contact));
            // ok: false is passed because the expected answer is a refusal whose Message is read
            // below.
            var result = await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_CustomAction_AddContact",
                new { defaultPKValue = 0, requestObject = new { ContactId = contact, PaymentTermRuleId = 3, LobId = 2 } }, ok: false);
            // The message is compared character for character, casing included.
            Assert.Equal("Customer Already Exist In This Rule", (string)result["Message"]);
        }
    
        /// <summary>
        /// Posts TaskFollowers with one task document and a pipe-separated followers value, then
        /// expects one follower row per listed contact, keyed by the document's versionguid and the
        /// task id.
        /// </summary>
        [Fact]
        public async Task ADocumentsValuesAreReadByIndexThroughDynamic()
        {
            // 006 TaskFollowers reads the task's document values by index through dynamic (p["followers"]).
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) select 'Galmelio_Extension_Communication_Tasks_App_Tasks', 'Tasks', 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Communication_Tasks_App_Tasks' and tenantid = 1)");
            // A fresh versionguid per run lets the final query count only the follower rows this
            // call wrote.
            var guid = Guid.NewGuid().ToString();
            var task = NewId();
            // followers "4|9" names contacts 4 and 9; taskid is posted as text while the final
            // query binds the same id as a number.
            var document = new { DocType = "unibasecommunications_tasks", PrimaryKeyColumn = "taskid", Pk_DatatypeUniqueKey = "System.Int64",
                Parameters = new { __Id = 0, taskid = task.ToString(), followers = "4|9", versionguid = guid } };
            var result = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskFollowersActionProvider",
                new { defaultPKValue = 0, requestObject = new { RequestObj = new { followers = "4|9" }, DocParameters = new[] { document } } });
            // The provider answers Success only after writing the followers; the row check
            // follows.
            Assert.Equal("Success", (string)result["Message"]);
            // string_agg ordered by contactid folds the rows into one string, so rows for 9 then 4
            // still read "4,9"; a missing or duplicated follower changes the string.
            Assert.Equal("4,9", await SqlAsync("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g and followid = @t", ("g", guid), ("t", task)));
        }
    
        /// <summary>004 UpdateContactPost over a ticket of the given tenant, with a short phone number.</summary>
        private Task<JToken> UpdateTicketContactAsync(long tenant) =>
            _host.PostAsync("/form/Galmelio.Support.Providers.ActionProviders.UpdateContactPostActionProvider", new
            {
                defaultPKValue = 0,
                docParametersList = new object[]
                {
                    new { DocType = "galmeliocrm_contacts", Parameters = new { contactid = NewId() } },
                    new { DocType = "galmeliocrm_contactemails", Parameters = new { contactemailid = NewId(), emailaddress = "a@example.com" } },
                    new { DocType = "galmeliocrm_contactnumbers", Parameters = new { contactnumberid = NewId(), phonenumber = "12345" } },
                    new { DocType = "galmeliosupport_tickets", Parameters = new { ticketid = NewId(), reftenantid = tenant, installedappid = 1 } }
                },
                requestObject = new { RequestObj = new { contactname = "Asha", contact_type = 2, con_installedappid = 1, unibaseid = "", supportmap = "[{\"Latitude\":\"1\",\"Longitude\":\"2\"}]", navigationtag = "[{\"TagId\":0,\"TicketGroupId\":0}]" } }
            }, ok: false);

        /// <summary>
        /// Turns SkipMobileNumberValidation on for one fresh tenant only, then posts the same
        /// five-digit phone number under two tenants: a different fresh tenant gets the length
        /// refusal, the seeded one must not.
        /// </summary>
        [Fact]
        public async Task TheTenantsSettingIsReadByItsName()
        {
            // A fresh id is used as the tenant, so no other fact's settings for that tenant can
            // interfere.
            var skipping = NewId();
            // The setting value is the text '1', stored under the setting's exact name.
            await SqlAsync("insert into unibase_settings (settingname, settingvalue, tenantid) values ('SkipMobileNumberValidation', '1', @t)", ("t", skipping));
            // The expected message keeps its trailing space, as the comparison is exact.
            Assert.Equal("Phone Number should contain 10 digits ", (string)(await UpdateTicketContactAsync(NewId()))["Message"]);
            // Only the length refusal is ruled out here; any other answer passes, as the rest of
            // the ticket save is not under check.
            Assert.NotEqual("Phone Number should contain 10 digits ", (string)(await UpdateTicketContactAsync(skipping))["Message"]);
        }
    
        /// <summary>
        /// Signs in as a fresh user in a fresh tenant whose id is also a contact with a default
        /// branch, and expects getdiscountseriessetting to answer an empty Result rather than fail.
        /// </summary>
        [Fact]
        public async Task TheSignedInUserCarriesTheBranchOfItsContact()
        {
            // 024 getdiscountseriessetting reads the identity's branchid; the user's contact gives it even
            // where the CRM sign-in hook stops before it (no phone book app in the tenant).
            var user = NewId();
            // A fresh tenant has no installed apps seeded by this fact, which is the case the
            // existing comment describes.
            var tenant = NewId();
            // contactid is the user's own id, which ties the user to this contact; defaultbranchid
            // gets another fresh id.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, tenantid) values (@u, 'Meera', @b, @t)", ("u", user), ("b", NewId()), ("t", tenant));
            // user and tenant set who is signed in and in which tenant the select runs.
            var result = await _host.GetAsync("/select/galmelio/transact/payments/getdiscountseriessetting", user, tenant);
            // No discount series is seeded, so an empty Result is the expected answer.
            Assert.Empty(result["Result"]);
        }

        /// <summary>
        /// Gives a role permission level 7 on a fresh app's Edit Price permission and assigns the
        /// role to one user; that user must read Branch, while a fresh user with no role reads
        /// None.
        /// </summary>
        [Fact]
        public async Task TheSignedInUserCarriesTheLevelsItsRolesGiveOnTheAppsPermissions()
        {
            // 009 getpermissions: a non-admin's level on the app's "Edit Price" is the one its role gives.
            var user = NewId();
            // A Guid in the unique name gives a new app on every run, so the permission lookup
            // sees only this fact's Edit Price row.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "orders_" + Guid.NewGuid()));
            // permissionname and settingname are both set to Edit Price.
            var permission = await IdAsync("insert into unibase_apppermissions (installedappid, permissionname, settingname, tenantid) values (@a, 'Edit Price', 'Edit Price', 1) returning permissionid", ("a", app));
            // The role is created fresh on each run and its id flows into the two inserts below.
            var role = await IdAsync("insert into unibasepermissions_roles (rolename, tenantid) values ('Pricing', 1) returning roleid");
            // Links the user to the role; without this row the user falls to the no-role case
            // checked at the end.
            await SqlAsync("insert into unibasepermissions_userroles (userid, roleid, tenantid) values (@u, @r, 1)", ("u", user), ("r", role));
            // Level 7 is the value whose name the first assert expects back.
            await SqlAsync("insert into unibasepermissions_rolepermissions (roleid, permissionid, permissionlevelid, tenantid) values (@r, @p, 7, 1)", ("r", role), ("p", permission));
            // The app id goes in the query string and the call is made as the seeded user.
            var result = await _host.PostAsync("/select/galmelio/transact/orders/getpermissions?installedappid=" + app, user: user);
            // The permission Edit Price comes back under the key EditPrice, without its space.
            Assert.Equal("Branch", (string)result["Result"]["EditPrice"]);
            // A fresh user id has no role rows, so the same app's permission falls to None.
            var other = await _host.PostAsync("/select/galmelio/transact/orders/getpermissions?installedappid=" + app, user: NewId());
            Assert.Equal("None", (string)other["Result"]["EditPrice"]);
        }

        /// <summary>
        /// Seeds a mail server on port 25 and posts MailsPre for it with a user name and password;
        /// the expected refusal about default mail settings is reached only after the current URL
        /// has been read.
        /// </summary>
        [Fact]
        public async Task TheHostGivesItsOwnAddressAsTheCurrentUrl()
        {
            // 016 MailsPre picks the mail server's port by the scheme of currenturl, then refuses without default mail settings.
            var server = await IdAsync("insert into galmeliocommunications_mailservers (outservername, outportno, tenantid) values ('127.0.0.1', 25, 1) returning mailserverid");
            // ok: false, as the answer checked is a refusal.
            var result = await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.MailsPreActionProvider",
                new { defaultPKValue = 0, requestObject = new { mailserverid = server, username = "a@example.com", password = "x" } }, ok: false);
            // The exact message is compared; a failure earlier in the provider gives a different
            // answer.
            Assert.Equal("DefaultEmailSettings Not Found", (string)result["Message"]);
        }

        /// <summary>
        /// Seeds one Draft stage at index 1 in a fresh app and calls the conversion in that app;
        /// there is no assert, so the fact passes as long as GetAsync completes without throwing.
        /// </summary>
        [Fact]
        public async Task TheCallIsMadeInTheAppItNames()
        {
            // 009 convert_estimate_or_opportunity_to_order takes the first stage of the app the call is made in.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tenantid) values (@n, 1) returning installedappid", ("n", "orders_" + Guid.NewGuid()));
            // The stage's status comes from StageStatusAsync(1); the stage belongs to the fresh
            // app alone.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, stageindex, tenantid) values (@a, 'Draft', @ss, 1, 1)", ("ss", await StageStatusAsync(1)), ("a", app));
            // app: app makes the call in the fresh app, whose only stage is the Draft seeded
            // above.
            await _host.GetAsync("/select/galmelio/transact/orders/convert_estimate_or_opportunity_to_order?pkid=1&ordertype=2", app: app);
        }
    
        /// <summary>
        /// Calls aesencrypt with plainText and Key in the query string and compares the answer with
        /// a fixed Base64 cipher text; binding plainText and Key to the wrong parameters would give
        /// another string.
        /// </summary>
        [Fact]
        public async Task ASelectFormsParametersAreNamedInTheirOrderAfterTheRequest()
        {
            // 024 aesencrypt (select form) has no request parameter: ParamName1 names its first parameter.
            var cipher = await _host.GetAsync("/select/galmelio/transact/payments/aesencrypt?plainText=hello&Key=0123456789abcdef");
            // The whole answer is the cipher string, so it is cast directly, not read from a
            // Result member.
            Assert.Equal("Z0x+8454yr2c7JwSWCOmOQ==", (string)cipher);
        }

        /// <summary>
        /// Seeds two journals on one cash ledger, each with one 100 debit entry, and asks for pages
        /// 1 and 2 at one row per page: page 1 must give J-1 and page 2 J-2, which holds only when
        /// page 1 is the first page.
        /// </summary>
        [Fact]
        public async Task PagesAreNumberedFromOne()
        {
            // 010 getledgerjournalentrylist passes the page asked for to SetPaging.
            var type = await IdAsync("insert into galmeliotransact_ledgertypes (ledgertypename, tenantid) values ('Assets', 1) returning ledgertypeid");
            var group = await IdAsync("insert into galmeliotransact_ledgergroups (groupname, ledgertypeid, tenantid) values ('Cash-in-Hand', @t, 1) returning ledgergroupid", ("t", type));
            var cash = await IdAsync("insert into galmeliotransact_ledgers (ledgername, ledgergroupid, tenantid) values ('Cash', @g, 1) returning ledgerid", ("g", group));
            // The list is read as this user, who gets a contact row with default branch 0.
            var user = NewId();
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultbranchid, tenantid) values (@u, 'Anil', 0, 1)", ("u", user));
            foreach (var (no, date) in new[] { ("J-1", "2024-05-01"), ("J-2", "2024-06-01") })
            {
                // @c fills both firstledgerid and secondledgerid; @d::date casts the posted text
                // to a date inside SQL.
                var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, firstledgerid, secondledgerid, journalstatusid, tenantid) values (@d::date, @n, 100, @c, @c, 2, 1) returning journalid",
                    ("d", date), ("n", no), ("c", cash));
                // One debit entry of 100 per journal on the cash ledger, so each journal yields
                // one row in the ledger's list.
                await SqlAsync("insert into galmeliotransact_journalentries (journalid, ledgerid, debit, credit, entryindex, tenantid) values (@j, @l, 100, 0, 1, 1)", ("j", journal), ("l", cash));
            }
            // Page reads the second cell of the only row returned; Single fails the fact if rows=1
            // gives back anything other than exactly one row.
            async Task<string> Page(int page) => (string)(await _host.PostAsync($"/select/galmelio/transact/ledgers/getledgerjournalentrylist?ledgerid={cash}&fromdate=2024-04-01&todate=2025-03-31&portalgroupwise=false&page={page}&rows=1&term=", user: user))["Result"]["_rows"].Single()["Cells"][1];
            Assert.Equal("J-1", await Page(1));
            Assert.Equal("J-2", await Page(2));
        }
    
        [Fact]
        public async Task AStandInWriteOfARequestMadeInCodeRunsInTheFormsTransaction()
        {
            // 017 ContactDefaults writes the user's e-mail in the form's transaction, then changes its login
            // e-mail through the user manager on a request of its own.
            var contact = NewId();
            // unibaseid ties the user row to the one the final query reads.
            var unibaseId = Guid.NewGuid().ToString();
            var email = await IdAsync("insert into galmeliocrm_contactemails (contactid, emailaddress, tenantid) values (@c, 'new@example.com', 1) returning contactemailid", ("c", contact));
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultemailid, defaultloginemail, tenantid) values (@c, 'Kavya', @e, @e, 1)", ("c", contact), ("e", email));
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, emailaddress, tenantid) values (@c, @n, @u, 'old@example.com', 1)", ("c", contact), ("n", "kavya" + contact), ("u", unibaseId));
            // The start time bounds the whole post below.
            var started = DateTime.UtcNow;
            await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.ContactDefaultsPostActionProvider", new
            {
                defaultPKValue = contact,
                requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = "galmeliocrm_contactemails", PrimaryKeyColumn = "contactemailid", Parameters = new { contactemailid = email } } } }
            });
            // A post that blocked until some timeout could still end with the right address; this
            // bound fails it anyway.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(10));
            // The address must have reached unibasecmn_users, not only the contact's own rows.
            Assert.Equal("new@example.com", await SqlAsync("select emailaddress from unibasecmn_users where unibaseid = @u", ("u", unibaseId)));
        }
    
        /// <summary>
        /// Posts two tag groups and expects a single group back whose TagNames hold both: "Key
        /// Account-KA|" followed by "Gold-G|".
        /// </summary>
        [Fact]
        public async Task AFormsTagGroupsCarryTheirTagNames()
        {
            // 017 CustomerTagsPre gathers the TagNames of every posted tag group into the first.
            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.CustomerTagsPreActionProvider", new
            {
                defaultPKValue = 0,
                requestObject = new { globalcin = "", cin = "", contactid = "5", TagControl = "[{\"TagGroupId\":1,\"TagNames\":\"Key Account-KA|\"},{\"TagGroupId\":2,\"TagNames\":\"Gold-G|\"}]" }
            });
            // TagControl comes back as a JSON string, so it is parsed before the groups are
            // counted.
            var groups = JArray.Parse((string)result["Result"]["Obj"]["TagControl"]);
            // Single fails if more than one group is returned; the names keep their posted order.
            Assert.Equal("Key Account-KA|Gold-G|", (string)groups.Single()["TagNames"]);
        }

        /// <summary>
        /// Seeds a payment whose journal has no ref date set, so the row read carries an empty
        /// date; the call must still return that single payment.
        /// </summary>
        [Fact]
        public async Task ARowsEmptyDateIsReadAsNoDate()
        {
            // 024 getlastfivepaymentsbycontactid reads its rows into payments with a non-nullable RefDate.
            var contact = NewId();
            // The contact exists so the payment's contact and org contact point at a real row.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Acme', 1)", ("c", contact));
            // A payment mode is needed for the payment row to have one.
            var mode = await IdAsync("insert into galmeliotransact_paymentmodes (paymentmodename, tenantid) values ('Cash', 1) returning paymentmodeid");
            // refno '0' is set; no refdate column is given.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, refno, tenantid) values ('2024-05-01', 'RCPT-1', 500, '0', 1) returning journalid");
            // The payment takes the journal's id as its own id.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, orgcontactid, paymentmodeid, tenantid) values (@j, @c, @c, @m, 1)", ("j", journal), ("c", contact), ("m", mode));
            var result = await _host.GetAsync("/select/galmelio/transact/payments/getlastfivepaymentsbycontactid?contactid=" + contact);
            // Single fails if the empty date dropped the row or duplicated it.
            Assert.Equal("RCPT-1", (string)result["Result"].Single()["PaymentNo"]);
        }
    
        /// <summary>
        /// Posts a tax line marked branch-wise with branches 3 and 4 and checks that the group's
        /// branch-wise ledgers are exactly 3 with 31 and 4 with 41.
        /// </summary>
        [Fact]
        public async Task AnInListOfRowsTakesTheirMemberOfTheColumnsName()
        {
            // 012 TaxControl keeps a tax line's branch-wise ledgers other than the listed branches out (NOT IN BranchList).
            var group = await IdAsync("insert into galmeliotransact_taxgroups (taxgroupname, tenantid) values ('GST 18', 1) returning taxgroupid");
            // The tax line is hand-written JSON; BranchList pairs each branch with its ledger.
            var line = "[{\"TaxId\":0,\"TaxCodeId\":1,\"LedgerId\":11,\"Rate\":9,\"AmountPercent\":9,\"TaxRateTypeId\":1,\"TaxStatusId\":1,\"_FromDate\":\"2024-04-01\",\"_ToDate\":\"2025-03-31\"," +
                "\"IsBranchWiseLedger\":true,\"BranchList\":[{\"BranchId\":3,\"LedgerId\":31},{\"BranchId\":4,\"LedgerId\":41}]}]";
            // A fresh versionguid is posted with the group's document.
            var document = new { DocType = "galmeliotransact_taxgroups", PrimaryKeyColumn = "taxgroupid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { taxgroupid = group, installedappid = 5, versionguid = Guid.NewGuid().ToString() } };
            await _host.PostAsync("/form/Galmelio.Transact.Taxes.ActionProviders.TaxControlActionProvider",
                new { defaultPKValue = group, requestObject = new { DocParameters = new[] { document }, RequestObj = new { TaxControl = line } } });
            // string_agg ordered by branch id gives "3:31,4:41"; a missing, extra or mismatched
            // ledger changes the string.
            Assert.Equal("3:31,4:41", await SqlAsync("select string_agg(b.branchid || ':' || b.ledgerid, ',' order by b.branchid) from galmelio_branchwiseledgers b join galmeliotransact_taxes t on t.taxid = b.taxid where t.taxgroupid = @g", ("g", group)));
        }
    
        /// <summary>
        /// Writes a three-byte photo under the root's _files folder, points a guest's photourl at
        /// it with "~/", posts EventPre, and checks that a byte-identical copy appears under
        /// guestimage/0, named by the guest's id.
        /// </summary>
        [Fact]
        public async Task TheWebRootsFilesAreKeptInTheFilesFolder()
        {
            // 016 EventPre copies a guest's photo ("~/...") into the event's folder of the web root ("/wwwroot/_files/...").
            var evt = NewId();
            // FileHelper.Root is the folder a "~/" photourl must resolve against for the provider
            // to find this file.
            var photo = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "guests", evt + ".jpg");
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(photo));
            await System.IO.File.WriteAllBytesAsync(photo, new byte[] { 1, 2, 3 });
            // photourl is the "~/" form of the file just written.
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, photourl, statusid, tenantid) values ('Meera', @p, 1, 1) returning guestid", ("p", "~/_files/1/guests/" + evt + ".jpg"));
            // The folder 0 matches the eventid 0 posted below.
            var copy = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "guestimage", "0", guest + ".jpg");
            // A copy left by an earlier run is deleted, so the final read proves this call wrote
            // it.
            if (System.IO.File.Exists(copy)) System.IO.File.Delete(copy);
            await _host.PostAsync("/form/Galmelio.Communication.Objects.Providers.ActionProviders.EventPreActionProvider",
                new { requestObject = new { eventid = 0, scansetting = 1, guests = guest.ToString() } });
            // Comparing the bytes shows the copy holds the original's content.
            Assert.Equal(new byte[] { 1, 2, 3 }, await System.IO.File.ReadAllBytesAsync(copy));
        }
    
        /// <summary>
        /// Writes a CSV holding only its header row and posts its path; with no data rows the
        /// import is expected to answer No Records Found.
        /// </summary>
        [Fact]
        public async Task AStoredFileIsCarriedByItsPath()
        {
            // 022 importpricelistdata is handed the file (its path) in the request's body and reads it as CSV.
            var path = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "1", "imports", NewId() + ".csv");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            await System.IO.File.WriteAllTextAsync(path, "pricelistname,itemname,itemsku,mrp,listprice,purchaseprice\n");
            // FilePath is the absolute path on disk, and FileName is its last segment.
            var result = await _host.PostAsync("/action/galmelio/transact/pricelist/importpricelistdata?isalltenants=false",
                new { FileName = System.IO.Path.GetFileName(path), FilePath = path }, ok: false);
            Assert.Equal("No Records Found", (string)result["Message"]);
        }
    
        /// <summary>
        /// Posts an empty InvoiceList; the action must read it and still answer its success
        /// message, with no invoice to update.
        /// </summary>
        [Fact]
        public async Task APostedListIsReadAsItsJson()
        {
            // 014 UpdateCOG reads its posted InvoiceList as a System.Text.Json element (an empty list: nothing to update).
            var result = await _host.PostAsync("/action/galmelio/transact/invoice/UpdateCOG", new { InvoiceList = new string[0] });
            Assert.Equal("COG Updated Successfully", (string)result["Message"]);
        }

        /// <summary>
        /// Posts an invoiceitem holding only InvoiceId and InvoiceNo with an empty document list;
        /// the conversion must succeed for the answer to be Ok.
        /// </summary>
        [Fact]
        public async Task APostedObjectConvertsIntoTheProgramsType()
        {
            // 014 CostOfGoodsPost turns the posted invoiceitem into its Invoice request (Convert.ChangeType).
            var result = await _host.PostAsync("/form/Galmelio.Transact.Invoices.ActionProviders.CostOfGoodsPostActionProvider",
                new { defaultPKValue = 0, requestObject = new { DocParameters = new object[0], RequestObj = new { invoiceitem = new { InvoiceId = 0, InvoiceNo = "X" } } } });
            // Only Status is checked; the converted invoice's content is not.
            Assert.Equal("Ok", (string)result["Status"]);
        }
    
        /// <summary>
        /// KnowledgePre answers nothing, so the posted title must come back unchanged in
        /// Result.Obj.
        /// </summary>
        [Fact]
        public async Task AFormProviderThatAnswersNothingLetsTheSaveGoOn()
        {
            // 004 KnowledgePre answers null: the form's values go on as posted.
            var result = await _host.PostAsync("/form/Galmelio.Support.Providers.ActionProviders.KnowledgePreActionProvider",
                new { defaultPKValue = 0, requestObject = new { title = "How to reset" } });
            Assert.Equal("Ok", (string)result["Status"]);
            Assert.Equal("How to reset", (string)result["Result"]["Obj"]["title"]);
        }
    
        /// <summary>
        /// Registers five forms, each on its table and key with its action class, then saves
        /// through each in turn: a journal with two entries, a bank reconciliation with a statement
        /// file, a stopped return visit, an EPF record with a PF number already held, and an event
        /// under a meeting's app. Every save depends on the registrations in the first loop.
        /// </summary>
        [Fact]
        public async Task AFormsActionsAreHandedItsDatesAsDatesItsFilesIdItsIndustryTheClassNamedAndTheParentsApp()
        {
            // Each tuple gives a form's unique name, the table and key column it saves, and the
            // action class.
            foreach (var (form, table, pk, action) in new[] { ("I67_Journal", "galmeliotransact_journals", "journalid", "Galmelio.Transact.Providers.ActionProviders.Vouchers.JournalEntriesActionProvider"),
                ("I67_BankRec", "galmeliotransact_reconciliation", "bankreconcileid", "Galmelio.Transact.Providers.ActionProviders.Ledgers.BankReconciliationPreActionProviders"),
                ("I67_Visitor", "galmeliocrm_visitors", "visitorid", "Galmelio.CRM.Visitors.ActionProviders.UpdateVisitorBeenHerePreAction"),
                ("I67_Epf", "galmeliohrms_statutorycomponents", "statutorycomponentid", "Galmelio.HRMS.Providers.ActionProviders.StatutoryComponentEPFActionProvider"),
                ("I67_Event", "galmeliocommunications_events", "eventid", "Galmelio.Communication.Objects.Providers.ActionProviders.EventGuestsPostActionProvider") })
            {
                await AddFormAsync(form, table, pk);
                // The class name fills both of AddFormActionAsync's last two arguments.
                await AddFormActionAsync(form, action, action);
            }
            // 010 JournalEntries takes the journal's date posted as "2024-06-05" as the DateTime it is.
            var (cash, sales) = (await Transact.AccountingTests.NewLedgerAsync("Cash 67"), await Transact.AccountingTests.NewLedgerAsync("Sales 67"));
            // A Guid system name makes each run's journal type distinct.
            var type = await IdAsync("insert into galmeliotransact_journaltypes (journaltypename, systemname, tenantid) values ('Journals', @s, 1) returning journaltypeid", ("s", Guid.NewGuid().ToString()));
            // The Vouchers template is added for tenant 1 only when none exists under that
            // provider name.
            await SqlAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) select 'Voucher', @p, 'voucher', 1 where not exists (select 1 from unibase_templates where providername = @p and tenantid = 1)",
                ("p", "Galmelio_Extension_Transact_Transact_TemplateProvider_Vouchers"));
            // VoucherEntries is posted as a JSON string: 40 debited to cash and 40 credited to
            // sales, matching totalamount 40.
            var journal = await _host.PostAsync("/forms/I67_Journal/save", new { journalid = 0, journalno = "JV-67", journaldate = "2024-06-05", notes = "cash sale", installedappid = 0, journaltypeid = type, journalstatusid = 2, totalamount = 40, isNew = true,
                VoucherEntries = Newtonsoft.Json.JsonConvert.SerializeObject(new object[] { new { LedgerId = cash, Debit = 40m }, new { LedgerId = sales, Credit = 40m } }) });
            // Result holds the new journal's id; two entry rows for it show both voucher lines
            // were written.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_journalentries where journalid = @j", ("j", (long)journal["Result"])));
            // 010 bank reconciliation's statement, posted as the file list: the row holds its file's id.
            await AppAsync("Galmelio_Extension_Transact_BankReconcile_App_BankReconcile");
            var portability = NewId();
            // Five import columns map the statement's headers to reconciliation fields under a
            // fresh portability id.
            await SqlAsync("insert into unibase_importcolumns (portabilityid, columnname, docpropertyname, tenantid) values (@p, 'Date', 'transactiondate', 1), (@p, 'Narration', 'narration', 1), (@p, 'RefNo', 'refno', 1), (@p, 'Debit', 'debit', 1), (@p, 'Credit', 'credit', 1)", ("p", portability));
            var file = "statements/" + portability + ".csv";
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "statements"));
            // The statement has two rows: a 1500 credit and a 25 debit, each with a ref number
            // made unique by the portability id.
            await System.IO.File.WriteAllTextAsync(System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, file), "Date,Narration,RefNo,Debit,Credit\n02/08/2024,NEFT,UTR" + portability + ",,1500\n05/08/2024,Charges,CHG" + portability + ",25,\n");
            // filepathid posts two file entries, the first with no path; the saved row must point
            // at the document file holding the second one's "~/" path.
            var statement = await _host.PostAsync("/forms/I67_BankRec/save", new { bankreconcileid = 0, ledgerid = cash, fromdate = "2024-08-01", todate = "2024-08-31", ref1 = "dd@MM@yyyy", portabilityid = portability,
                filepathid = "[{\"FileId\":0},{\"FileId\":0,\"FilePath\":\"~/" + file + "\"}]" });
            // The join through filepathid proves the row holds a file id whose stored path is the
            // posted one.
            Assert.Equal("~/" + file, await SqlAsync("select f.documentfilepath from galmeliotransact_reconciliation r join unibase_documentfiles f on f.documentfileid = r.filepathid where r.bankreconcileid = @r", ("r", (long)statement["Result"])));
            // 019 UpdateVisitorBeenHere reads the form's industry: a return visit in another stage is stopped: the form goes no further, nothing written.
            await SqlAsync("update unibase_forms set industry = 'Visitors' where uniquename = 'I67_Visitor'");
            // The visitor already sits in stage 5, so the save below is a return visit from
            // another stage.
            var visitor = await IdAsync("insert into galmeliocrm_visitors (fullname, visittype, stageid, createddate, statusid, tenantid) values ('Guest', 1, 5, now(), 1, 1) returning visitorid");
            await _host.PostAsync("/forms/I67_Visitor/save", new { VisitorId = visitor, Hostedby = 7, VisitTemplateId = 1 });
            // coalesce is null only when both checkindate and lastupdateddate are null; as
            // DateTime? turns a database null into null for the assert.
            Assert.Null(await SqlAsync("select coalesce(checkindate, lastupdateddate) from galmeliocrm_visitors where visitorid = @v", ("v", visitor)) as DateTime?);
            // 023's EPF form runs the class it names (not its lower-case copy): a PF number held by another employee is refused.
            var number = "TN/MAS/" + Random.Shared.Next(1_000_000, 9_999_999) + "/000/" + Random.Shared.Next(10_000_000, 99_999_999);
            // The seeded component holds the number under one fresh employee; the save below tries
            // it for another.
            await SqlAsync("insert into galmeliohrms_statutorycomponents (employeeid, pfaccountnumber, uannumber, pfenabled, tenantid) values (@e, @n, 1002003001, true, 1)", ("e", NewId()), ("n", number));
            var epf = await _host.PostAsync("/forms/I67_Epf/save", new { statutorycomponentid = 0, employeeid = NewId(), pfaccountnumber = number, uannumber = 1002003010, pfenabled = true }, ok: false);
            // ok: false on the save lets this refusal message be read.
            Assert.Equal("PFAccountNumber Already Exists", (string)epf["Message"]);
            // 016 EventGuestsPost reads the event's meeting's app and stage: a new event posted without them gets the form's app and its first stage on both rows.
            var app = await AppAsync("Galmelio_Platform_Communication_Events_App_Events", "galmeliocommunications_meetings");
            // The app's one stage, Created, is the first stage the event's rows must get.
            await SqlAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, tenantid) values (@a, 'Created', @s, 1)", ("a", app), ("s", await StageStatusAsync(1)));
            // Sets the form's own app and its parent table and key, which the action reads in
            // place of the event's meeting.
            await SqlAsync("update unibase_forms set forminstalledappid = @a, parenttablename = 'galmeliocommunications_meetings', parentpkcolumn = 'meetingid' where uniquename = 'I67_Event'", ("a", app));
            var guest = await IdAsync("insert into galmeliocommunications_guests (guestname, tenantid) values ('A', 1) returning guestid");
            // eventid 0 makes this a new event; guests names the single guest seeded above.
            var evt = await _host.PostAsync("/forms/I67_Event/save", new { eventid = 0, eventname = "Launch", eventdescription = "Spring launch", meetingsubject = "Launch", startdate = "2099-01-01T10:00:00", enddate = "2099-01-01T12:00:00", scansetting = 2, guests = guest.ToString(), TagControl = "[]" });
            // The event's guest row must carry the form's app.
            Assert.Equal(app, await IdAsync("select installedappid from galmeliocommunications_eventguests where eventid = @e", ("e", (long)evt["Result"])));
        }
    
        /// <summary>
        /// Registers five forms and their action classes, then drives guest, GSTIN, tax group,
        /// master code and serial scrap saves, checking in each case the columns the action read
        /// from its document or wrote.
        /// </summary>
        [Fact]
        public async Task TheValuesAFormsActionsReadFromTheirDocumentAndWriteAreColumnsOfTheirTables()
        {
            foreach (var (form, table, pk, action) in new[] { ("I72_Guests", "galmeliocommunications_guests", "guestid", "Galmelio.Communication.Objects.Providers.ActionProviders.GuestsPostActionProvider"),
                ("I72_Gstin", "galmeliocrm_gstindetails", "gstindetailid", "Galmelio.CRM.Contacts.ActionProviders.GstUpdateActioProvider"),
                ("I72_TaxGroup", "galmeliotransact_taxgroups", "taxgroupid", "Galmelio.Transact.Objects.Providers.ActionProviders.TaxControlActionProvider"),
                ("I72_MasterCode", "galmeliotransact_stocks", "stockid", "Galmelio.Transact.Inventory.ActionProviders.GenerateMasterCode"),
                ("I72_Scrap", "galmeliotransact_stocks", "stockid", "Galmelio.Transact.Inventory.ActionProviders.SerialNumberScrappedActionProvider") })
            {
                // Same registration as the previous fact, for the I72 forms.
                await AddFormAsync(form, table, pk);
                await AddFormActionAsync(form, action, action);
            }
            // 016 GuestsPost: a guest of a new user gets a branch and the Guests role, gives the user its details and its guestcode as cin (its code empty), then its QR code.
            var (company, branch, contact) = (NewId(), NewId(), NewId());
            // Adds the Guests role once, then chains country, state, district and city inserts so
            // the branch's address id has a city; it also seeds the company and user contacts, the
            // company, its branch and the user.
            await SqlAsync("insert into unibasecmn_roles (rolename, tenantid) select 'Guests', 1 where not exists (select 1 from unibasecmn_roles where rolename = 'Guests'); " +
                "with co as (insert into galmeliocrm_countries (tenantid) values (1) returning countryid), st as (insert into galmeliocrm_states (countryid) select countryid from co returning stateid), " +
                "di as (insert into galmeliocrm_districts (stateid) select stateid from st returning districtid), ci as (insert into galmeliocrm_cities (districtid) select districtid from di returning cityid) " +
                "insert into galmeliocrm_contactaddress (contactaddressid, cityid, tenantid) select @b, cityid, 1 from ci; insert into galmeliocrm_contacts (contactid, contactname, tenantid) values (@c, 'Acme', 1), (@u, 'Kiran', 1); " +
                "insert into galmeliocrm_companies (companyid, tenantid) values (@c, 1); insert into galmeliocrm_branches (branchid, companyid, tenantid) values (@b, @c, 1); insert into unibasecmn_users (userid, username) values (@u, 'Kiran')",
                ("b", branch), ("c", company), ("u", contact));
            // GuestsPre is added as a second action on the guests form, next to GuestsPost.
            await SqlAsync("insert into unibase_formactions (formactionname, controllerclass, formid) select 'Guests Pre', @c, formid from unibase_forms where uniquename = 'I72_Guests'",
                ("c", "Galmelio.Communication.Objects.Providers.ActionProviders.GuestsPreActionProvider"));
            // Guest builds the posted body: the guest's id, its photo value and the user id, with
            // code empty and guestcode "G-" followed by the contact's id.
            object Guest(long id, string photo, string user) => new { guestid = id, guestname = "Kiran", photourl = photo, code = "", guestcode = "G-" + contact, contactid = contact.ToString(),
                emailaddress = "kiran@example.com", phonenumber = "9000000041", userid = user, TagControl = "[]" };
            // A new guest had no tags: another record's tag under the key it takes stays (tag items are keyed by refid alone).
            var taken = NewId();
            // setval moves the guests' serial to taken; with is_called left at true, PostgreSQL's
            // next guest id is taken + 1.
            await SqlAsync("select setval(pg_get_serial_sequence('galmeliocommunications_guests', 'guestid'), @k)", ("k", taken));
            // A tag item for another record is placed under refid taken + 1, the id the new guest
            // is about to get.
            var other = await IdAsync("with t as (insert into unibasecmn_tags (tagname, tenantid) values ('Gold', 1) returning tagid) insert into unibasecmn_tagitems (tagid, refid, tenantid) select tagid, @k, 1 from t returning tagitemid", ("k", taken + 1));
            // guestid 0 with user "0" saves a new guest without a photo; Result is its id.
            var guest = (long)(await _host.PostAsync("/forms/I72_Guests/save", Guest(0, "", "0")))["Result"];
            // The other record's tag item still exists after the new guest saved its empty tags.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tagitems where tagitemid = @o", ("o", other)));
            // concat_ws joins the user's e-mail, phone and cin with spaces, so the expected string
            // shows all three copied from the guest.
            Assert.Equal("kiran@example.com 9000000041 G-" + contact, await SqlAsync("select concat_ws(' ', emailaddress, phonenumber, cin) from unibasecmn_users where userid = @u", ("u", contact)));
            // initcap turns each boolean's text into True or False, so "True True" means the guest
            // has a branch and the Guests role.
            Assert.Equal("True True", await SqlAsync("select initcap(exists (select 1 from galmeliocrm_userbranches where userid = @g)::text) || ' ' || initcap(exists (select 1 from unibasecmn_userroles u " +
                "join unibasecmn_roles r on r.roleid = u.roleid where u.userid = @g and r.rolename = 'Guests')::text)", ("g", guest)));
            // The QR code path must end with the guest's id in the file name.
            Assert.EndsWith("Guests_" + guest + "_qrcode.png", (string)await SqlAsync("select qrcodepath from galmeliocommunications_guests where guestid = @g", ("g", guest)));
            // GuestsPre/GuestsPost: a photo posted as the form's file control is kept as its file's path, then renamed after the guest and copied to People; posted again without its data it stays.
            var (name, kept) = (Guid.NewGuid().ToString("N"), new[] { System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "Guest", guest + ".jpg"),
                System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "People", guest + ".jpg") });
            // Files left by earlier runs are deleted, so the final read proves these saves wrote
            // them.
            foreach (var file in kept.Where(System.IO.File.Exists)) System.IO.File.Delete(file);
            // The first save posts a file control whose FileData is the Base64 of the fresh name,
            // under a folder named after it.
            await _host.PostAsync("/forms/I72_Guests/save", Guest(guest, Newtonsoft.Json.JsonConvert.SerializeObject(new { FileName = "kiran.jpg", FilePath = "~/_files/1/" + name + "/kiran.jpg",
                FileData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name)) }), contact.ToString()));
            // The second save posts only the kept path, with no FileData.
            await _host.PostAsync("/forms/I72_Guests/save", Guest(guest, Newtonsoft.Json.JsonConvert.SerializeObject(new { FileName = guest + ".jpg", FilePath = "~/_files/1/Guest/" + guest + ".jpg" }), contact.ToString()));
            // The photo keeps the path under Guest named by the guest's id.
            Assert.Equal("~/_files/1/Guest/" + guest + ".jpg", await SqlAsync("select photourl from galmeliocommunications_guests where guestid = @g", ("g", guest)));
            // Both the Guest file and the People copy still hold the first save's content, the
            // fresh name's text.
            Assert.All(kept, file => Assert.Equal(name, System.IO.File.ReadAllText(file)));
            // 017 GstUpdate: a GSTIN saved with "to date undefined" loses its valid-to date (the code's DateTime.MinValue).
            var gstin = await IdAsync("insert into galmeliocrm_gstindetails (gstinno, tenantid) values ('29ABCDE1234F1Z5', 1) returning gstindetailid");
            // A to date is posted along with istodateundefined true.
            await _host.PostAsync("/forms/I72_Gstin/save", new { gstindetailid = gstin, gstinno = "29ABCDE1234F1Z5", gstvalidfromdate = "2026-01-01", gstvalidtodate = "2026-12-31", istodateundefined = true });
            // Year 1 is the year of DateTime.MinValue, so the posted to date was not kept.
            Assert.Equal(1, ((DateTime)await SqlAsync("select gstvalidtodate from galmeliocrm_gstindetails where gstindetailid = @g", ("g", gstin))).Year);
            // 012 TaxControl: the group's tax is written under its group's app, new and saved again (posted without its app) at another rate.
            var taxApp = await AppAsync("Galmelio_Extension_Transact_TaxGroups_App_TaxGroups", "galmeliotransact_taxgroups");
            await SqlAsync("update unibase_forms set forminstalledappid = @a where uniquename = 'I72_TaxGroup'", ("a", taxApp));
            // Taxes builds one tax line as JSON, with the given tax id and rate and branch 0.
            string Taxes(long tax, int rate) => Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { TaxId = tax, TaxCodeId = 3, LedgerId = 27, Rate = rate, AmountPercent = rate, TaxRateTypeId = 1, TaxStatusId = 1,
                _FromDate = "2026-04-01", _ToDate = "2027-03-31", BranchList = new[] { new { BranchId = 0 } } } });
            // A new group with a 14 rate line; Result is the new group's id.
            var group = (long)(await _host.PostAsync("/forms/I72_TaxGroup/save", new { taxgroupid = 0, taxgroupname = "GST 28", rate = 28, taxtypeid = 1, TaxControl = Taxes(0, 14) }))["Result"];
            // The tax written for the group must carry the form's app, or this lookup finds no
            // row.
            var taxId = await IdAsync("select taxid from galmeliotransact_taxes where taxgroupid = @g and installedappid = @a", ("g", group), ("a", taxApp));
            // The second save posts the existing tax id at rate 12.
            await _host.PostAsync("/forms/I72_TaxGroup/save", new { taxgroupid = group, taxgroupname = "GST 28", rate = 28, taxtypeid = 1, TaxControl = Taxes(taxId, 12) });
            // A single row reads "12.0000:" plus the app id; a second row would add a comma, and a
            // lost app would change the number.
            Assert.Equal("12.0000:" + taxApp, await SqlAsync("select string_agg(rate || ':' || installedappid, ',') from galmeliotransact_taxes where taxgroupid = @g", ("g", group)));
            // 021 GenerateMasterCode puts the scanned stocks under a new master stock; SerialNumberScrapped scraps a serial's coupon with its date and user.
            var item = await IdAsync("insert into galmeliotransact_items (itemname, sku, itemvalidationsteps, tenantid) values ('Steel Pipe', 'SP', 0, 1) returning itemid");
            var (box, serial) = ("BOX-" + NewId(), "MSN" + NewId());
            // Each call of this insert adds a stock of the item with the given serial and status
            // 1.
            const string stock = "insert into galmeliotransact_stocks (itemid, stocktypeid, serialno, stockstatusid, tenantid) values (@i, 1, @n, 1, 1) returning stockid";
            // Two stocks: the serial and the serial with "B" appended.
            var stocks = new[] { await IdAsync(stock, ("i", item), ("n", serial)), await IdAsync(stock, ("i", item), ("n", serial + "B")) };
            // The first scanned stock carries the box name as its parent name and the second none;
            // both count two.
            await _host.PostAsync("/forms/I72_MasterCode/save", new { stockid = 0, MasterScanSerialNumber = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { new { stockid = stocks[0], otherscount = 2, currentparentname = box },
                new { stockid = stocks[1], otherscount = 2, currentparentname = "" } }) });
            // Both stocks must point at a master stock whose serial is the box name, and carry
            // that name themselves.
            Assert.Equal(2L, await IdAsync("select count(*) from galmeliotransact_stocks s join galmeliotransact_stocks m on m.stockid = s.currentparentid where m.serialno = @b and s.currentparentname = @b", ("b", box)));
            await AppAsync("Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers", "galmeliotransact_stocks");
            await AppAsync("Galmelio_Paybacks_Coupons_Coupons_App_Coupons", "galmeliopaybacks_coupons");
            // A coupon whose ref1 is the serial is the one the scrap must mark.
            await SqlAsync("insert into galmeliopaybacks_coupons (ref1, tenantid) values (@n, 1)", ("n", serial));
            // stockid 0 with the serial posted as stockid_serialno names the stock by its serial.
            await _host.PostAsync("/forms/I72_Scrap/save", new { stockid = 0, stockid_serialno = serial, stockdate = "2026-12-13" });
            // The expected string joins the scrap date and scrappedby with a space.
            Assert.Equal("2026-12-13 7", await SqlAsync("select to_char(scrapdate, 'YYYY-MM-DD') || ' ' || scrappedby from galmeliopaybacks_coupons where ref1 = @n", ("n", serial)));
            // Without a stock date the scrap is refused and the serial stays as it was.
            var undated = await IdAsync(stock, ("i", item), ("n", serial + "C"));
            // ok: false, as the answer checked is the refusal.
            Assert.Equal("Invalid Stock Date", (string)(await _host.PostAsync("/forms/I72_Scrap/save", new { stockid = 0, stockid_serialno = serial + "C" }, ok: false))["Message"]);
            // stockstatusid stays 1, its seeded value.
            Assert.Equal(1L, await IdAsync("select stockstatusid from galmeliotransact_stocks where stockid = @s", ("s", undated)));
        }

        /// <summary>
        /// Seeds an advance payment in a stage from StageAsync(4, "Confirmed") and expects
        /// getadvancepaymentsbyorgid to return it; the journal allocation and payment tie it to the
        /// contact.
        /// </summary>
        [Fact]
        public async Task AStagesKindIsTheOneItsQueryReads()
        {
            // 024 getadvancepaymentsbyorgid leaves out cancelled payments by the refstatusid it selects (its stage status's).
            var contact = NewId();
            var stage = await StageAsync(4, "Confirmed");
            // The journal's number ADV-1 is what the answer's PaymentNo must show.
            var journal = await IdAsync("insert into galmeliotransact_journals (journaldate, journalno, totalamount, refno, tenantid) values ('2024-05-01', 'ADV-1', 700, '0', 1) returning journalid");
            // An allocation of type 3 with nothing adjusted.
            await SqlAsync("insert into galmeliotransact_journalallocs (alloctypeid, journalid, adjustedamount, tenantid) values (3, @j, 0, 1)", ("j", journal));
            // The payment takes the journal's id as its own and sits in the seeded stage.
            await SqlAsync("insert into galmeliotransact_payments (paymentid, contactid, stageid, tenantid) values (@j, @c, @s, 1)", ("j", journal), ("c", contact), ("s", stage));
            var result = await _host.GetAsync("/select/galmelio/transact/payments/getadvancepaymentsbyorgid?contactid=" + contact);
            // Single fails if the payment is left out or returned twice.
            Assert.Equal("ADV-1", (string)result["Result"].Single()["PaymentNo"]);
        }
    
        /// <summary>
        /// Posts ContactPoint for an org contact inside a form's save and expects exactly one
        /// follower row for the contact afterwards.
        /// </summary>
        [Fact]
        public async Task AFollowerAddedInAFormIsKept()
        {
            // 017 ContactPoint makes the contact point a follower of its organization inside the form's save.
            var (org, contact) = (NewId(), NewId());
            // Installs the phone book app for tenant 1 only when absent.
            await SqlAsync("insert into unibase_installedapps (uniquename, apptitle, tenantid) select 'Galmelio_Platform_CRM_PhoneBook_App_PhoneBook', 'Phone book', 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Platform_CRM_PhoneBook_App_PhoneBook' and tenantid = 1)");
            // A fresh form with app 0 supplies the idValue of the save.
            var form = await IdAsync("insert into unibase_forms (uniquename, forminstalledappid, tenantid) values (@n, 0, 1) returning formid", ("n", "contactpoint_" + Guid.NewGuid()));
            // The stored org contact carries the organization the follower must be made for.
            await SqlAsync("insert into galmeliocrm_orgcontacts (orgcontactid, orgid, tenantid) values (@c, @o, 1)", ("c", contact), ("o", org));
            // The posted document carries orgid 0, while the stored row holds the real
            // organization.
            var document = new { DocType = "galmeliocrm_orgcontacts", PrimaryKeyColumn = "orgcontactid", Pk_DatatypeUniqueKey = "System.Int64", Parameters = new { orgcontactid = contact, orgid = 0 } };
            var result = await _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders.ContactPointActionProvider",
                new { idValue = form, defaultPKValue = contact, requestObject = new { DocParameters = new[] { document } } });
            // Success alone is not enough; the row count follows.
            Assert.Equal("Success", (string)result["Message"]);
            // Exactly one row, so the follower was written once and kept.
            Assert.Equal(1L, await IdAsync("select count(*) from unibase_followers where contactid = @c", ("c", contact)));
        }
    }
}
