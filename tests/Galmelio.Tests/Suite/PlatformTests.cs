using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Galmelio.Tests.Suite
{
    /// <summary>What the parts' jobs rest on in the platform (issue 7), each through a job that needed it.</summary>
    [Collection("host")]
    public class PlatformTests
    {
        private readonly HostFixture _host;

        public PlatformTests(HostFixture host) { _host = host; }

        private static Task<object> Sql(string sql, params (string, object)[] p) => HostFixture.SqlAsync(sql, p);

        private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000);

        [Fact]
        public async Task AFilterNamesAColumnOfTheInfosTablesItsQueryDoesNotSelect()
        {
            // 012 AddContact over a payment-term rule reads the contact's default with isdeleted = false,
            // which the ContactDefault query does not select.
            var contact = NewId();
            await Sql("insert into galmeliotransact_contactdefault (contactid, lobid, paymenttermruleid, tenantid) values (@c, 2, 3, 1)", ("c", contact));
            var result = await _host.PostAsync("/form/Galmelio_Sales_Transact_Transact_CustomAction_AddContact",
                new { defaultPKValue = 0, requestObject = new { ContactId = contact, PaymentTermRuleId = 3, LobId = 2 } }, ok: false);
            Assert.Equal("Customer Already Exist In This Rule", (string)result["Message"]);
        }
    
        [Fact]
        public async Task ADocumentsValuesAreReadByIndexThroughDynamic()
        {
            // 006 TaskFollowers reads the task's document values by index through dynamic (p["followers"]).
            await Sql("insert into unibase_installedapps (uniquename, apptitle, tenantid) select 'Galmelio_Extension_Communication_Tasks_App_Tasks', 'Tasks', 1 " +
                "where not exists (select 1 from unibase_installedapps where uniquename = 'Galmelio_Extension_Communication_Tasks_App_Tasks' and tenantid = 1)");
            var guid = Guid.NewGuid().ToString();
            var task = NewId();
            var document = new { DocType = "unibasecommunications_tasks", PrimaryKeyColumn = "taskid", Pk_DatatypeUniqueKey = "System.Int64",
                Parameters = new { __Id = 0, taskid = task.ToString(), followers = "4|9", versionguid = guid } };
            var result = await _host.PostAsync("/form/Galmelio.PM.Providers.ActionProviders.TaskFollowersActionProvider",
                new { defaultPKValue = 0, requestObject = new { RequestObj = new { followers = "4|9" }, DocParameters = new[] { document } } });
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal("4,9", await Sql("select string_agg(contactid::text, ',' order by contactid) from unibase_followers where refguid = @g and followid = @t", ("g", guid), ("t", task)));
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

        [Fact]
        public async Task TheTenantsSettingIsReadByItsName()
        {
            var skipping = NewId();
            await Sql("insert into unibase_settings (settingname, settingvalue, tenantid) values ('SkipMobileNumberValidation', '1', @t)", ("t", skipping));
            Assert.Equal("Phone Number should contain 10 digits ", (string)(await UpdateTicketContactAsync(NewId()))["Message"]);
            Assert.NotEqual("Phone Number should contain 10 digits ", (string)(await UpdateTicketContactAsync(skipping))["Message"]);
        }
    }
}
