/*
 * Posts order and currency form actions through the host's /form route and checks both the
 * returned envelope and the rows left in the database. The validation cases post incomplete
 * requests and read Status and Message. The currency cases first call CurrencyTagAsync so the tag
 * category, the tag form and a tenant-1 "Currency" parent tag exist. They then save currencies and
 * find the resulting tags by remoteid, which holds the currency's version guid. SaveCurrencyAsync
 * and SaveWorkOrderItemsAsync build the nested request bodies those actions take. CurrencyTagAsync
 * is internal static, so other test classes can set up the same tags.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using static Galmelio.Tests.HostFixture;

namespace Galmelio.Tests.Transact
{
    /// <summary>009_GalmelioTransactOrders form and field providers through the host.</summary>
    [Collection("host")]
    public class OrderProvidersTests
    {
        /// <summary>
        /// The host fixture shared by the "host" collection; every request in this class goes
        /// through it.
        /// </summary>
        private readonly HostFixture _host;

        public OrderProvidersTests(HostFixture host) { _host = host; }

        /// <summary>The organizations' tag category, the tag form and the "Currency" parent tag an earlier currency made, which the
        /// currency post action files a currency under; gives the category.</summary>
        internal static async Task<long> CurrencyTagAsync()
        {
            // The insert is guarded by not exists on the unique key, so every caller can run it
            // and the category row appears only once in the shared database.
            await SqlAsync("insert into unibasecmn_tagcategories (categoryname, uniquekey, tenantid) select 'Organizations', 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations', 1 " +
                "where not exists (select 1 from unibasecmn_tagcategories where uniquekey = 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations')");
            await AddFormAsync("Unibase_Platform_Cmn_Tags_App_CreateTagForm", "unibasecmn_tags", "tagid");
            // min() yields a single id even if more than one row carried the key. The tests
            // compare the new tag's tagcategoryid against this value.
            var category = await IdAsync("select min(tagcategoryid) from unibasecmn_tagcategories where uniquekey = 'Galmelio_Platform_Crm_Crm_TagCategory_Organizations'");
            // The parent tag is added only when tenant 1 has no "Currency" tag, so a tag left by
            // an earlier test stays the parent. Its parentid and parentrootid of 0 put it at the
            // root.
            await SqlAsync("insert into unibasecmn_tags (tagname, tagcategoryid, parentid, parentrootid, remoteid, statusid, tenantid) select 'Currency', @c, 0, 0, 'an earlier currency', 1, 1 " +
                "where not exists (select 1 from unibasecmn_tags where tagname = 'Currency' and tenantid = 1)", ("c", category));
            return category;
        }

        /// <summary>
        /// The currency id is sent as the form's key, and only the name goes in RequestObj. Neither
        /// the symbol nor the version guid is sent, so the checks on them can only reflect what the
        /// action does with the stored currency row.
        /// </summary>
        private Task<Newtonsoft.Json.Linq.JToken> SaveCurrencyAsync(long currencyId, string name) =>
            _host.PostAsync("/form/" + Galmelio.Transact.Actions.CurrencyPostActionProvider, new
            {
                defaultPKValue = currencyId,
                requestObject = new { RequestObj = new { currencyname = name } }
            });

        /// <summary>The older form of the order line import (ExecuteAsync(request, dynamic)): the order number, material
        /// code and quantity are required before any lookup.</summary>
        [Theory]
        [InlineData("", "SKU-1", "5", "OrderNo can't be empty")]
        [InlineData("SO-1", "", "5", "MaterialCode can't be empty")]
        [InlineData("SO-1", "SKU-1", "", "Qty can't be empty")]
        public async Task OrderItemsPre_requires_order_number_material_code_and_quantity(string orderNo, string sku, string quantity, string message)
        {
            // The three inputs are posted directly under requestObject, without the RequestObj
            // wrapper the other actions here receive.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderItemsPreActionProvider", new
            {
                requestObject = new { orderid_orderno = orderNo, itemid_sku = sku, quantity, portabilityrefid = "P-1" }
            });

            // Each InlineData row empties exactly one of the three fields. The expected message
            // therefore names the one check that must fail before any lookup runs.
            Assert.Equal("ERROR", (string)result["Status"]);
            Assert.Equal(message, (string)result["Message"]);
        }

        /// <summary>The older form of the order settings check (ActionExecute(ProviderObject, Request)): a line of business
        /// ledger setting needs one of its five ledgers.</summary>
        [Fact]
        public async Task OrderSettingsPre_refuses_a_lob_ledger_setting_with_no_ledger_chosen()
        {
            // lobid is 1 and every one of the five ledger ids is 0. That is a line-of-business
            // ledger setting with none of its ledgers chosen, which the action must refuse.
            var result = await _host.PostAsync("/form/Galmelio.Transact.Orders.ActionProviders.OrderSettingsPreActionProvider", new
            {
                requestObject = new { lobid = 1, branchids = "0", lobledgerid = 0, discountsales_id = 0, discountpurchase_id = 0, expensesales_id = 0, expensepurchase_id = 0, adjustment_id = 0 }
            });

            Assert.Equal("ERROR", (string)result["Status"]);
            Assert.Equal("Please Select any one option", (string)result["Message"]);
        }

        /// <summary>
        /// DocParameters names an order document with a fresh version guid. WorkOrderItems is a
        /// JSON string holding one line, and that line's RawMaterials and Operations are JSON
        /// strings themselves. The caller's arrays are therefore serialized at two levels before
        /// posting.
        /// </summary>
        private Task<Newtonsoft.Json.Linq.JToken> SaveWorkOrderItemsAsync(object rawMaterials, object operations) =>
            _host.PostAsync("/form/" + Galmelio.Transact.Actions.WorkOrderItems, new
            {
                requestObject = new
                {
                    DocParameters = new[] { new { DocType = "galmeliotransact_orders", Parameters = new { orderid = 1, installedappid = 1, versionguid = Guid.NewGuid().ToString() } } },
                    RequestObj = new
                    {
                        WorkOrderItems = Newtonsoft.Json.JsonConvert.SerializeObject(new[]
                        {
                            new { RawMaterials = Newtonsoft.Json.JsonConvert.SerializeObject(rawMaterials), Operations = Newtonsoft.Json.JsonConvert.SerializeObject(operations) }
                        })
                    }
                }
            });

        /// <summary>A work order's lines need a raw material (item type 2) and at least one operation.</summary>
        [Fact]
        public async Task WorkOrderItems_needs_a_raw_material_and_an_operation()
        {
            // The only material has ItemTypeId 0, not the raw material type 2. An operation is
            // present, so the raw-material rule is the one expected to fail.
            var noRaw = await SaveWorkOrderItemsAsync(new[] { new { ItemId = 5, ItemTypeId = 0, Quantity = 1 } }, new[] { new { OperationId = 1 } });
            Assert.Equal("RawMaterial is mandatory", (string)noRaw["Message"]);

            // The material is now of type 2 and the operations array is empty, so only the
            // operation rule can fail.
            var noOperation = await SaveWorkOrderItemsAsync(new[] { new { ItemId = 5, ItemTypeId = 2, Quantity = 1 } }, new object[0]);
            Assert.Equal("Operation is mandatory", (string)noOperation["Message"]);
        }

        /// <summary>Without the payment flag the order payment action makes no gateway order: the form goes on as posted.</summary>
        [Fact]
        public async Task OrderPaymentPost_without_the_payment_flag_hands_the_form_back()
        {
            // RequestObj carries an order id and notes but no payment flag, so the action is
            // expected to skip making a gateway order.
            var result = await _host.PostAsync("/form/" + Galmelio.Transact.Actions.OrderPaymentPost, new
            {
                defaultPKValue = 42,
                requestObject = new { RequestObj = new { orderid = 42, notes = "cash on delivery" } }
            });

            // The test expects the posted key 42 back as PkValue and the posted request under Obj,
            // with the notes unchanged.
            Assert.Equal("Success", (string)result["Message"]);
            Assert.Equal(42L, (long)result["Result"]["PkValue"]);
            Assert.Equal("cash on delivery", (string)result["Result"]["Obj"]["RequestObj"]["notes"]);
        }

        [Fact]
        public async Task CurrencyPost_files_the_currency_as_a_tag_under_the_Currency_tag_once()
        {
            var category = await CurrencyTagAsync();
            var guid = Guid.NewGuid().ToString();
            var name = "Dinar " + guid.Substring(0, 8);
            // The symbol "0" is stored so the check after the save can see it blanked. The fresh
            // version guid becomes the tag's remoteid, which is how the tag is found below.
            var currency = await IdAsync("insert into unibase_currency (currencyname, currencysymbol, versionguid, tenantid) values (@n, '0', @g, 1) returning currencyid", ("n", name), ("g", guid));

            // The parent id is read before the save, so the later comparison shows the currency
            // was filed under this existing tag.
            var parent = await IdAsync("select tagid from unibasecmn_tags where tagname = 'Currency' and tenantid = 1");

            var result = await SaveCurrencyAsync(currency, name);

            Assert.Equal("Success", (string)result["Message"]);
            // The tag is looked up by remoteid, the currency's version guid, and its name must
            // equal the currency name.
            Assert.Equal(name, (string)await SqlAsync("select tagname from unibasecmn_tags where remoteid = @g", ("g", guid)));
            Assert.Equal(parent, await IdAsync("select parentid from unibasecmn_tags where remoteid = @g", ("g", guid)));
            Assert.Equal(category, await IdAsync("select tagcategoryid from unibasecmn_tags where remoteid = @g", ("g", guid)));
            // A "0" symbol is blanked.
            Assert.Equal(DBNull.Value, await SqlAsync("select currencysymbol from unibase_currency where currencyid = @c", ("c", currency)));

            // Saving the currency again updates its tag, under the same parent: no second tag, no second parent.
            await SaveCurrencyAsync(currency, name);
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tags where remoteid = @g", ("g", guid)));
            // Tenant 1 still has exactly one "Currency" tag after two saves, so neither
            // CurrencyTagAsync's guarded insert nor the action added a second parent.
            Assert.Equal(1L, await IdAsync("select count(*) from unibasecmn_tags where tagname = 'Currency' and tenantid = 1"));
        }

        /// <summary>The first currency of a tenant makes the "Currency" tag and is filed under it, which stays the parent; a
        /// currency without a version guid gets a tag of its own and leaves the other tags as they are.</summary>
        [Fact]
        public async Task CurrencyPost_makes_the_Currency_tag_with_the_first_currency_and_a_currency_without_guid_renames_no_tag()
        {
            await CurrencyTagAsync();
            // The saves below run under this separate tenant, so the tag checks see only tags made
            // by these saves.
            var tenant = NewId();
            var guid = Guid.NewGuid().ToString();
            // The local helper posts the same body as SaveCurrencyAsync but passes the tenant, so
            // the action files its tags under that tenant.
            Task<Newtonsoft.Json.Linq.JToken> Save(long currency, string name) => _host.PostAsync("/form/" + Galmelio.Transact.Actions.CurrencyPostActionProvider,
                new { defaultPKValue = currency, requestObject = new { RequestObj = new { currencyname = name } } }, tenant: tenant);
            var dinar = await IdAsync("insert into unibase_currency (currencyname, versionguid, tenantid) values ('Dinar', @g, @t) returning currencyid", ("g", guid), ("t", tenant));

            Assert.Equal("Success", (string)(await Save(dinar, "Dinar"))["Message"]);
            // After the first save, string_agg over the tenant's root tags (parentid 0) must yield
            // only "Currency|0": the first currency creates the parent itself.
            Assert.Equal("Currency|0", Convert.ToString(await SqlAsync("select string_agg(tagname || '|' || parentid, ',') from unibasecmn_tags where tenantid = @t and parentid = 0", ("t", tenant))));
            var parent = await IdAsync("select tagid from unibasecmn_tags where tagname = 'Currency' and tenantid = @t", ("t", tenant));
            // The currency's own tag is found by guid and name, and its parentid must be the tag
            // just made.
            Assert.Equal(parent, await IdAsync("select parentid from unibasecmn_tags where remoteid = @g and tagname = 'Dinar'", ("g", guid)));

            // Euro is inserted with no versionguid column, so its save cannot match any tag by
            // remoteid.
            var euro = await IdAsync("insert into unibase_currency (currencyname, tenantid) values ('Euro', @t) returning currencyid", ("t", tenant));
            Assert.Equal("Success", (string)(await Save(euro, "Euro"))["Message"]);
            // Ordered by tagid, this lists every tag of the tenant: Currency at the root, with
            // Dinar and Euro both under it. The guid-less Euro got a tag of its own, and Dinar
            // kept its name.
            Assert.Equal($"Currency:0,Dinar:{parent},Euro:{parent}", (string)await SqlAsync("select string_agg(tagname || ':' || parentid, ',' order by tagid) from unibasecmn_tags where tenantid = @t", ("t", tenant)));
        }
    }
}
