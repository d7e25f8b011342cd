/*
 * Drives the CRM contact form action providers over HTTP through the shared host, posting a
 * request body to each provider by class name and reading back the Message, Status or Result
 * object it returns. Each test seeds its own rows with SqlAsync and IdAsync, using ids from NewId
 * or generated names, so tests sharing the host do not collide on keys. Some tests also check the
 * database or the face service after the post to confirm what the provider changed. The cases
 * cover employee validation, tags, leverage lines, bank accounts, branch moves, login details and
 * photo upload.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.CRM
{
    /// <summary>017 form actions of employees and users through the host (by provider class name).</summary>
    [Collection("host")]
    public class EmployeeFormTests
    {
        /// <summary>
        /// Host shared by the "host" collection and injected by xUnit; tests in one collection are
        /// not run in parallel with each other.
        /// </summary>
        private readonly HostFixture _host;

        public EmployeeFormTests(HostFixture host) { _host = host; }

        /// <summary>
        /// Builds the route from a fixed namespace prefix plus the provider class name, so
        /// "EmployeePreActionProvider" posts to
        /// /form/Galmelio.CRM.Contacts.ActionProviders.EmployeePreActionProvider. Every call passes
        /// ok: false, including those expected to succeed, so rejected forms come back as JSON and
        /// the tests can read their Message.
        /// </summary>
        private Task<JToken> FormAsync(string provider, object body) =>
            _host.PostAsync("/form/Galmelio.CRM.Contacts.ActionProviders." + provider, body, ok: false);

        /// <summary>
        /// Both providers are run through the same cases, so both must give the same message for
        /// each rule.
        /// </summary>
        [Theory]
        [InlineData("EmployeeValidtePreActionProvider")]
        [InlineData("EmployeePreActionProvider")]
        public async Task AnEmployeeNeedsAMobileDatesInOrderAndAnotherManager(string provider)
        {
            // This id is used as both employeeid and managerid in the own-manager case, and later
            // as the key of the saved employee and contact rows.
            var employee = NewId();
            // Builds one form body. The last name is a fresh GUID so each post is a new person,
            // and joindate is fixed, so a dob after it triggers the date rule. The manager id 7
            // differs from every employeeid posted except in the own-manager case.
            object Form(string phone, long managerid, long employeeid, string dob) => new { requestObject = new { phonenumber = phone, emailaddress = "", managerid, employeeid, contactid = 0,
                firstname = "Nila", lastname = Guid.NewGuid().ToString("N"), dob, joindate = "2020-01-01" } };

            // Each of the first three posts breaks exactly one rule and the fourth breaks none:
            // empty phone, manager equal to the employee, then a dob after the join date.
            var noMobile = await FormAsync(provider, Form("", 7, 0, "1990-01-01"));
            var ownManager = await FormAsync(provider, Form("9800000000", employee, employee, "1990-01-01"));
            var bornLater = await FormAsync(provider, Form("9800000000", 7, 0, "2021-01-01"));
            var good = await FormAsync(provider, Form("9800000000", 7, 0, "1990-01-01"));

            // Messages are compared verbatim, wording and punctuation included, so any change to
            // the provider's text breaks these assertions.
            Assert.Equal("Mobile Number should mandatory.", (string)noMobile["Message"]);
            Assert.Equal("can't assign same user as manager.", (string)ownManager["Message"]);
            Assert.Equal("Date of Birth cannot be greater than Date of Join", (string)bornLater["Message"]);
            Assert.Equal("Ok", (string)good["Status"]);

            // a saved employee, posted without manager and designation (each optional) and with no address, goes on
            var stage = await IdAsync("insert into unibase_stages (installedappid, stagename, stagestatusid, statusid, tenantid) values (0, 'Active', @s, 1, 1) returning stageid", ("s", await StageStatusAsync(1)));
            // The contact row shares the employee's id, because the form below posts contactid and
            // employeeid as the same value.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, statusid, tenantid) values (@e, 'Saved', 1, 1)", ("e", employee));
            await SqlAsync("insert into galmeliocrm_employees (employeeid, firstname, stageid, statusid, tenantid) values (@e, 'Saved', @s, 1, 1)", ("e", employee), ("s", stage));
            // No managerid or designation is posted, and Address is an empty JSON array string,
            // yet the form must still be accepted.
            var saved = await FormAsync(provider, new { requestObject = new { phonenumber = "9800000000", emailaddress = "", employeeid = employee, contactid = employee,
                firstname = "Saved", dob = "1990-01-01", joindate = "2020-01-01", Address = "[]" } });
            Assert.Equal("Ok", (string)saved["Status"]);
        }

        [Fact]
        public async Task AnEmployeeNeedsATagAndOneLeveragePerLine()
        {
            var (employee, lob) = (NewId(), NewId());
            // Seeds one leverage line for this employee and lob, so posting the same lob again is
            // a duplicate while lob + 1 is not.
            await SqlAsync("insert into galmeliotransact_employeeleverages (employeeid, lobid, leveragepercent, statusid, tenantid) values (@e, @l, 10, 1, 1)", ("e", employee), ("l", lob));

            // TagControl is a JSON string: "[]" has no tag groups, while the next post has one
            // group whose TagItems hold a TagId.
            var untagged = await FormAsync("EmployeeTagValidationPreActionProvider", new { requestObject = new { TagControl = "[]" } });
            var tagged = await FormAsync("EmployeeTagValidationPreActionProvider", new { requestObject = new { TagControl = "[{\"TagItems\":[{\"TagId\":1}]}]" } });
            var again = await FormAsync("EmployeeLeverageActionProvider", new { requestObject = new { employeeid = employee, employeeleverageid = 0, lobid = lob } });
            // A class name differing only in case is a separate provider, and its duplicate
            // message starts with a lowercase "leverage".
            var againOlder = await FormAsync("EmployeeleverageActionprovider", new { requestObject = new { employeeid = employee, employeeleverageid = 0, lobid = lob } });
            // The lob one higher has no seeded line, so the employee may take leverage there.
            var other = await FormAsync("EmployeeLeverageActionProvider", new { requestObject = new { employeeid = employee, employeeleverageid = 0, lobid = lob + 1 } });

            Assert.Equal("Atleast one tag is mandatory", (string)untagged["Message"]);
            Assert.Equal("success", (string)tagged["Message"]);
            Assert.Equal("Leverage is already assigned for this lob.", (string)again["Message"]);
            Assert.Equal("leverage is already assigned for this lob.", (string)againOlder["Message"]);
            Assert.Equal("Success", (string)other["Message"]);
        }

        [Fact]
        public async Task AnEmployeesBankAccountIsKeptOnce()
        {
            var employee = NewId();
            // Seeds one bank row for the employee; its id is what the provider must hand back.
            var account = await IdAsync("insert into galmeliocrm_employeebankdetails (employeeid, accountno, ifsccode, statusid, tenantid) values (@e, '111', 'HDFC0001', 1, 1) returning employeebankdetailid", ("e", employee));

            // A different account number for an employee who already has a row gets that row's id
            // in the result, so the form updates the existing row instead of adding a second one.
            var known = await FormAsync("EmployeeBankDetailsActionProvider", new { requestObject = new { bank_employeeid = employee, accountno = "222" } });
            // A fresh employee has no row, so the id stays null and the form adds a new one.
            var first = await FormAsync("EmployeeBankDetailsActionProvider", new { requestObject = new { bank_employeeid = NewId(), accountno = "333" } });

            Assert.Equal(account, (long)known["Result"]["Obj"]["employeebankdetailid"]);
            Assert.Null(first["Result"]["Obj"]["employeebankdetailid"]);
        }

        [Fact]
        public async Task AUserMovesFromABranchTheyHave()
        {
            // The from id serves as branchid, contactaddressid and userbranch branchid, so the
            // branch's alias 'HO' resolves through the address row.
            var (user, from, to) = (NewId(), NewId(), NewId());
            await SqlAsync("insert into galmeliocrm_branches (branchid, statusid, tenantid) values (@f, 1, 1)", ("f", from));
            await SqlAsync("insert into galmeliocrm_contactaddress (contactaddressid, contactid, addressname, aliasname, statusid, tenantid) values (@f, 1, 'Head Office', 'HO', 1, 1)", ("f", from));
            var userBranch = await IdAsync("insert into galmeliocrm_userbranches (userid, branchid, statusid, tenantid) values (@u, @f, 1, 1) returning userbranchid", ("u", user), ("f", from));

            // The posted default branch name "HO" matches the alias, so the user's existing
            // userbranch row is reused and its default moves to the new branch.
            var moved = await FormAsync("UpdateBranchPreActionProvider", new { requestObject = new { userid = user, defaultbranchid = from, branchid = to, defaultbranchid_branchname = "HO" } });
            // "Elsewhere" matches no alias, and the message puts two spaces between the name and
            // "is".
            var invalid = await FormAsync("UpdateBranchPreActionProvider", new { requestObject = new { userid = user, defaultbranchid = to, branchid = from, defaultbranchid_branchname = "Elsewhere" } });

            Assert.Equal(userBranch, (long)moved["Result"]["Obj"]["userbranchid"]);
            Assert.Equal(to, (long)moved["Result"]["Obj"]["defaultbranchid"]);
            Assert.Equal("Elsewhere  is Invalid.", (string)invalid["Message"]);
        }

        [Fact]
        public async Task ALoginFollowsTheContactsDefaultNumberOrEmail()
        {
            var contact = NewId();
            var (number, email) = (NewId(), NewId());
            // The contact's defaultnumberid and defaultemailid point at the ids posted below; the
            // user row shares the contact's id.
            await SqlAsync("insert into galmeliocrm_contacts (contactid, contactname, defaultnumberid, defaultemailid, statusid, tenantid) values (@c, 'Bravo', @n, @e, 1, 1)", ("c", contact), ("n", number), ("e", email));
            await SqlAsync("insert into unibasecmn_users (userid, username, unibaseid, emailaddress, phonenumber, statusid, tenantid) values (@c, 'Bravo', @u, 'old@x.in', '9800000000', 1, 1)", ("c", contact), ("u", "U" + contact));
            // Wraps one document entry in DocParameters; __IsNewEntity false marks each post as an
            // edit of an existing number or email.
            object Form(string docType, object parameters) => new { requestObject = new { RequestObj = new { }, DocParameters = new[] { new { DocType = docType, Parameters = parameters } } } };

            var byNumber = await FormAsync("UpdateLoginDetailsActionProvider", Form("galmeliocrm_contactnumbers", new { phonenumber = "9855555555", __IsNewEntity = false, contactid = contact, contactnumberid = number }));
            var byEmail = await FormAsync("UpdateLoginDetailsActionProvider", Form("galmeliocrm_contactemails", new { emailaddress = "new@shop.in", __IsNewEntity = false, contactid = contact, contactemailid = email }));
            var notDefault = await FormAsync("UpdateLoginDetailsActionProvider", Form("galmeliocrm_contactemails", new { emailaddress = "other@shop.in", __IsNewEntity = false, contactid = contact, contactemailid = email + 1 }));

            Assert.Equal("Success", (string)byNumber["Message"]);
            Assert.Equal("Success", (string)byEmail["Message"]);
            Assert.Equal("Success", (string)notDefault["Message"]);
            // Concatenates both columns so one assertion checks the phone and email copied from
            // the two default edits.
            Assert.Equal("9855555555|new@shop.in", await SqlAsync("select phonenumber || '|' || emailaddress from unibasecmn_users where userid = @c", ("c", contact)));
        }

        [Fact]
        public async Task AnEmployeesPhotoIsRegisteredWithTheFaceService()
        {
            // The photo as the form stores it, under the web root ("~/...").
            var name = Guid.NewGuid().ToString("N");
            // The file is written under FileHelper.Root at the same relative path the form's "~/"
            // URL names, so the provider can find it.
            var photo = System.IO.Path.Combine(Unibase.Core.Helpers.FileHelper.Root, "_files", "1", "employees", name + ".jpg");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(photo));
            // The file's bytes are the UTF-8 name, which the detect request below sends again.
            await System.IO.File.WriteAllBytesAsync(photo, System.Text.Encoding.UTF8.GetBytes(name));
            var saved = await FormAsync("UploadUserImagePostActionProvider", new { defaultPKValue = 0, requestObject = new { RequestObj = new { } },
                DocParametersList = new[] { new { DocType = "galmeliocrm_employees", Parameters = new { employeeid = 0, photourl = "~/_files/1/employees/" + name + ".jpg" } } } });
            Assert.Equal("success", (string)saved["Message"]);
            // Sends the same bytes as base64 to the face service; "matched" true is taken as proof
            // that the upload passed this photo to the service.
            var detect = await _host.Services.PostAsync("/facerecognization_detect", new System.Net.Http.StringContent(
                new JObject { ["FileData"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name)) }.ToString(), System.Text.Encoding.UTF8, "application/json"));
            Assert.True((bool)JObject.Parse(await detect.Content.ReadAsStringAsync())["matched"]);
        }
    }
}
