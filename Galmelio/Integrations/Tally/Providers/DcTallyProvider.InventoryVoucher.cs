/*
 * Builds an inventory voucher as a VOUCHER XML element string from a dynamic data object. Scalar
 * fields become escaped attributes and child elements, and each inward and outward inventory entry
 * is rendered by ToDcInventoryEntriesXmlString inside its own list element.
 */
using Galmelio.Transact.Integrations.Enums;
using Unibase.Platform.Integrations.Providers;
using System.Collections.Generic;
using System.Web;
using System;
using Galmelio.Transact.Integrations.Managers;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using System.Text.Json;
using Unibase.Core;
using Galmelio.Transact.Integrations;
using Galmelio.Transact;
using System.Linq.Expressions;
using System.Security;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class DcTallyProvider : IIntegrationProvider
    {
        public string ToInventoryVoucherXmlString(Galmelio.Transact.Integrations.Enums.Action action, dynamic data)
        {
            var dataJson = JsonSerializer.Serialize(data);
            // The JSON round trip yields a key lookup, so absent entry collections can be detected
            // before the dynamic members are read.
            var dataObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson(dataJson, typeof(IDictionary<string, object>)) as IDictionary<string, object>;
            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();

            // REMOTEID and GUID both carry VersionId, and OBJVIEW is a fixed literal.
            string voucherXml = "<VOUCHER REMOTEID=\"" + EscapeVoucherValue(data.VersionId) + "\" VCHTYPE=\"" + EscapeVoucherValue(data.VoucherTypeName) + "\" ACTION=\"" + EscapeVoucherValue(action.ToString()) + "\" OBJVIEW=\"" + "Consumption Voucher View" + "\">";
            // VoucherDate must accept a format string; "yyyyMMdd" gives eight digits with no
            // separators.
            voucherXml += "<DATE>" + EscapeVoucherValue(data.VoucherDate.ToString("yyyyMMdd")) + "</DATE>"
                    + "<GUID>" + EscapeVoucherValue(data.VersionId) + "</GUID>"
                    + "<VOUCHERTYPENAME>" + EscapeVoucherValue(data.VoucherTypeName) + "</VOUCHERTYPENAME>"
                    + "<VOUCHERNUMBER>" + EscapeVoucherValue(data.VoucherNumber) + "</VOUCHERNUMBER>"
                    + "<COSTCENTRENAME>" + EscapeVoucherValue(data.CostCenter) + "</COSTCENTRENAME>"
                    + "<ISOPTIONAL>No</ISOPTIONAL>"
                    + "<ISSHIPPINGWITHINSTATE>No</ISSHIPPINGWITHINSTATE>";
            if (dataObj.ContainsKey("InventoryEntriesIn"))
            {
                // An absent key and a null collection both emit no list elements.
                if (data.InventoryEntriesIn != null)
                foreach (var inventoryEntryIn in data.InventoryEntriesIn)
                {
                    // Inward and outward entries share one renderer, so only the wrapping tag
                    // marks direction.
                    voucherXml += "<INVENTORYENTRIESIN.LIST>" + this.ToDcInventoryEntriesXmlString(inventoryEntryIn, data.CostCenter, data.BranchName) + "</INVENTORYENTRIESIN.LIST>";
                };
            };
            if (dataObj.ContainsKey("InventoryEntriesOut"))
            {
                if (data.InventoryEntriesOut != null)
                foreach (var inventoryEntryOut in data.InventoryEntriesOut)
                {
                    voucherXml += "<INVENTORYENTRIESOUT.LIST>" + this.ToDcInventoryEntriesXmlString(inventoryEntryOut, data.CostCenter, data.BranchName) + "</INVENTORYENTRIESOUT.LIST>";
                }
            };
            voucherXml += "</VOUCHER>";

            return voucherXml;
        }

        private static string EscapeVoucherValue(object value)
        {
            // A null value becomes an empty string. Escaping replaces markup characters with
            // entities, so A&"B" becomes A&amp;&quot;B&quot;.
            return SecurityElement.Escape(Convert.ToString(value)) ?? string.Empty;
        }
    }
}
