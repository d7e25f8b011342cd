/*
 * Builds the XML fragment for one voucher line. It picks an item name, may recompute the quantity
 * from a unit-conversion formula, and then appends price, quantity, amount and discount elements
 * into one string with no enclosing element.
 */
using System;
using System.Linq;
using Unibase.Platform.Integrations.Providers;
using static System.Net.WebRequestMethods;
using System.Net.Http;
using System.Xml.Serialization;
using Galmelio.Transact.Integrations;
using Unibase.Core;
using Unibase.Platform.Objects;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class VoucherBusyProvider : IIntegrationProvider
    {
        public string ToBusyXmlString(dynamic data,bool isStock,string unitConversion)
        {

            string strBuilder = "";

            // The SKU takes precedence, and the stock item name is used only when the SKU is null
            // or empty. Names are XML-escaped, but numeric values are appended as they are.
            if (!string.IsNullOrEmpty(data.Sku))
            {
                strBuilder += "<ItemName>" + System.Security.SecurityElement.Escape((string)data.Sku) + "</ItemName>";
            }
            else
            {
                strBuilder += "<ItemName>" + System.Security.SecurityElement.Escape((string)data.StockItemName) + "</ItemName>";
            }
            strBuilder += "<ListPrice>" + data.Rate + "</ListPrice>";
            if (!string.IsNullOrEmpty(unitConversion))
            {
                // The formula is a template. For example, "{{qty}}*{{PackSize}}" with quantity 3
                // and pack size 12 becomes "3*12", which DataTable.Compute evaluates to 36.
                var s = unitConversion.Replace("{{qty}}", data.Quantity.ToString());
                if (s.Contains("{{PackSize}}"))
                {
                    s = s.Replace("{{PackSize}}", data.PackSize.ToString());
                }
                if (s.Contains("{{PackCount}}"))
                {
                    s = s.Replace("{{PackCount}}", data.PackCount.ToString());
                }
                if (!string.IsNullOrEmpty(s))
                {
                    // This assigns the converted value back to Quantity on the data object, so
                    // later steps and the caller see it.
                    data.Quantity = System.Convert.ToDecimal(new System.Data.DataTable().Compute(s, null));

                }

            }

            strBuilder += "<Qty>" + data.Quantity + "</Qty>";
            if ((data.Discount > 0 || data.DiscountPercent > 0) && data.Quantity != 0)
            {
                decimal xDiscount = ((data.DiscountPercent * data.Rate / 100) + data.DiscountAmount) * data.Quantity;
            }
            strBuilder += "<Price>" + data.Rate + "</Price><PriceAltUnit>" + data.Rate + "</PriceAltUnit><NettAmount>" + data.RowAmount + "</NettAmount><Discount>" + data.DiscountAmount + "</Discount><DiscountPercent>" + data.DiscountPercent + "</DiscountPercent>";
            // Amt is emitted only when tax is not item-wise, and it carries the same row amount as
            // NettAmount.
            if (!data.IsItemWiseTax)
            {
                strBuilder += "<Amt>" + data.RowAmount + "</Amt>";
            }
            return strBuilder;
        }
    }
}
