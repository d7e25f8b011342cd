/*
 * Checks that ItemTemplateProvider renders a stored template against an item. It seeds a lob, HSN,
 * unit, product and item, plus a template whose text holds {{itemname}} and {{sku}} placeholders.
 * It then fetches the rendered HTML through the host and asserts that both placeholders were
 * replaced with the item's values.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>026 template providers whose documents no other test prints: items.</summary>
    [Collection("host")]
    public class TemplateProvidersTests
    {
        private readonly HostFixture _host;

        public TemplateProvidersTests(HostFixture host) { _host = host; }

        [Fact]
        public async Task ItemTemplateProviderFillsTheTemplateFromTheItem()
        {
            // The tag makes the lob, unit and SKU unique per run, so the asserted SKU can only
            // come from this item.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var lob = await IdAsync("insert into galmeliocmn_lobs (lobname) values (@n) returning lobid", ("n", "Lob " + tag));
            var hsn = await IdAsync("insert into galmeliotransact_hsns (hsncode) values ('7306') returning hsnid");
            var unit = await IdAsync("insert into galmeliotransact_unitofmeasurement (unitname) values (@n) returning unitid", ("n", "Nos " + tag));
            var product = await IdAsync("insert into galmeliotransact_products (productname, lobid, hsnid, unitid) values ('Pipes', @l, @h, @u) returning productid", ("l", lob), ("h", hsn), ("u", unit));
            var item = await IdAsync("insert into galmeliotransact_items (itemname, sku, salesprice, productid, packcount, packsize, statusid, tenantid) values ('Steel Pipe', @s, 120, @p, 1, 10, 1, 1) returning itemid", ("s", "SP-" + tag), ("p", product));
            var template = await IdAsync("insert into unibase_templates (templatename, providername, templatetext, tenantid) values ('Item', 'Item', '<h1>{{itemname}}</h1><p>{{sku}}</p>', 1) returning templateid");
            // The query string names the template and the item by id, with IsExcise set to false.
            var html = (string)await _host.PostAsync($"/provider/ItemTemplateProvider/GetHtmlAsync?TemplateId={template}&IsExcise=false&Id={item}");
            // For tag ab12cd34 the expected fragment is "<h1>Steel Pipe</h1><p>SP-ab12cd34</p>".
            // Contains allows extra markup around it.
            Assert.Contains($"<h1>Steel Pipe</h1><p>SP-{tag}</p>", html);
        }
    }
}
