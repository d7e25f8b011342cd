/*
 * Exercises the template routes of the running host. Each test makes its own template provider and
 * template through TemplateAsync, then reads, applies or deletes them through routes and checks
 * the answer or the rows left behind. The provider gets a system name built from a Guid and a new
 * app id, so lookups by system name or by app match only the current test's rows. Each deletion is
 * checked by counting the rows that still have the deleted id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Communications
{
    /// <summary>016 templates through the host: reading templates with their provider, putting one on a record,
    /// deleting a template, a provider and a print copy (the later copies move up).</summary>
    [Collection("host")]
    public class TemplatesTests
    {
        /// <summary>
        /// The one fixture instance shared by the host collection.
        /// </summary>
        private readonly HostFixture _host;

        public TemplatesTests(HostFixture host) { _host = host; }

        private static async Task<(long Provider, long Template, string System, long App)> TemplateAsync()
        {
            // A unique system name, so the autocomplete by system name returns one option.
            var system = "sys" + Guid.NewGuid().ToString("N");
            // A fresh id stands as the provider's app and is stored as text in appproviderid. The
            // by-app lookup is given the same value.
            var app = NewId();
            var provider = await IdAsync("insert into galmeliocommunications_templateproviders (templateprovidername, systemname, groupname, appproviderid, tenantid) values ('Invoice templates', @s, 'Sales', @a, 1) returning templateproviderid", ("s", system), ("a", app.ToString()));
            // The template text holds a <br> between its two parts, and templateapplytype is 2.
            var template = await IdAsync("insert into galmeliocommunications_templates (templatename, templateproviderid, templatetext, templateapplytype, tenantid, statusid, versionguid, createddate) values ('Invoice mail', @p, '<p>Invoice<br>Total 100</p>', 2, 1, 1, @g, now()) returning templateid",
                ("p", provider), ("g", Guid.NewGuid().ToString()));
            return (provider, template, system, app);
        }

        [Fact]
        public async Task TemplatesReadWithTheirProviderOneByAppByNameAndAsPdf()
        {
            var (provider, template, system, app) = await TemplateAsync();

            // One template read by id also brings back its provider's name and system name.
            var one = (await _host.GetAsync($"/select/galmelio/communications/templates/gettemplate?templateid={template}"))["Result"];
            Assert.Equal("Invoice mail", (string)one["TemplateName"]);
            Assert.Equal("Invoice templates", (string)one["TemplateProviderName"]);
            Assert.Equal(system, (string)one["SystemName"]);
            var byApp = (await _host.GetAsync($"/select/galmelio/communications/templates/gettemplatesbyapp?installedappid={app}"))["Result"];
            Assert.Equal(template, (long)byApp.Single()["TemplateId"]);
            // An empty term still lists this template, because the system name alone narrows the
            // options to it.
            var options = (await _host.GetAsync($"/select/unibase/platform/templates/gettemplatesautocomplate?systemname={system}&term="))["Result"];
            Assert.Equal(template.ToString(), (string)options.Single()["Value"]);
            // The PDF comes back as Base64 text. id=1 is passed as the record id.
            var pdf = Convert.FromBase64String((string)(await _host.GetAsync($"/select/galmelio/communications/templates/generatepdf?templateid={template}&id=1"))["Result"]);
            // Latin-1 turns each byte into one character, so the binary PDF can be searched as
            // text. PDF writes literal strings in parentheses, hence the search for (Total 100).
            Assert.Contains("(Total 100)", System.Text.Encoding.Latin1.GetString(pdf));
        }

        [Fact]
        public async Task UpdateTemplatePutsTheTemplateOnTheAppsRecord()
        {
            var (_, template, _, _) = await TemplateAsync();
            // The installed app names the orders table and its orderid key, which tells the update
            // where to write.
            var app = await IdAsync("insert into unibase_installedapps (uniquename, tablename, primarykeycolumn, tenantid) values (@n, 'galmeliotransact_orders', 'orderid', 1) returning installedappid", ("n", "orders_" + Guid.NewGuid().ToString("N")));
            var order = await IdAsync("insert into galmeliotransact_orders (tenantid) values (1) returning orderid");

            // The route takes the template, app and record ids in the query string and has no
            // body.
            await _host.PostAsync($"/action/galmelio/communications/templates/updatetemplate?templateid={template}&installedappid={app}&id={order}");

            // The order row now carries the template id.
            Assert.Equal(template, await IdAsync("select templateid from galmeliotransact_orders where orderid = @o", ("o", order)));
        }

        [Fact]
        public async Task DeletesRemoveTheTemplateTheProviderAndACopyWhoseLaterCopiesMoveUp()
        {
            var (provider, template, _, _) = await TemplateAsync();
            // Two copies with item indexes 1 and 2 on the same template.
            var first = await IdAsync("insert into galmeliocommunications_copyitems (templateid, copyitemname, itemindex, tenantid) values (@t, 'Original', 1, 1) returning copyitemid", ("t", template));
            var second = await IdAsync("insert into galmeliocommunications_copyitems (templateid, copyitemname, itemindex, tenantid) values (@t, 'Duplicate', 2, 1) returning copyitemid", ("t", template));

            // Deleting the copy at index 1 must shift the copy at index 2 down to 1.
            await _host.PostAsync($"/action/galmelio/communications/templates/deletecopyitem?copyitemid={first}");
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_copyitems where copyitemid = @c", ("c", first)));
            // Convert.ToInt32 accepts whatever numeric type the column comes back as.
            Assert.Equal(1, Convert.ToInt32(await SqlAsync("select itemindex from galmeliocommunications_copyitems where copyitemid = @c", ("c", second))));

            // The deletes run in the order copy item, template, provider, and each is checked by
            // counting its id.
            var deleted = await _host.PostAsync($"/action/galmelio/communications/templates/deletetemplate?templateid={template}");
            Assert.Equal("Template deleted successfully", (string)deleted["Message"]);
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_templates where templateid = @t", ("t", template)));

            await _host.PostAsync($"/action/galmelio/communications/templates/deletetemplateprovider?templateproviderid={provider}");
            Assert.Equal(0L, await IdAsync("select count(*) from galmeliocommunications_templateproviders where templateproviderid = @p", ("p", provider)));
        }
    }
}
