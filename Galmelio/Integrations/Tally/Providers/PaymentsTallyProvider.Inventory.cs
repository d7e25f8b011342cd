/*
 * Turns one dynamic inventory row into Tally-style XML for the payments provider. Scalar fields
 * are escaped here, while nested account and batch allocations are passed to other builders of the
 * same partial class, along with the cost-centre or branch name.
 */
using System.Dynamic;
using System.Net.Http;
using Unibase.Platform.Objects;
using Unibase.Core;
using Unibase.Platform.Integrations.Providers;
using Unibase.Helpers;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider : IIntegrationProvider
    {
        /// <summary>
        /// Builds one inventory line as sibling XML elements with no wrapping element, so the
        /// caller must place the result inside its own enclosing element. Values are escaped
        /// for XML before they are concatenated.
        /// </summary>
        public string ToInventoryXmlString(dynamic data, string costCenterName, string branchName)
        {
            string xml = "";
            xml += "<STOCKITEMNAME>" + EscapeInventoryXmlValue(data.StockItemName) +" </STOCKITEMNAME>";
            xml += "<ISDEEMEDPOSITIVE>" + EscapeInventoryXmlValue(data.IsDeemedPositive) + "</ISDEEMEDPOSITIVE>";
            xml += "<AMOUNT>" + EscapeInventoryXmlValue(data.RowAmount) + "</AMOUNT>";
            xml += "<ACTUALQTY>" + EscapeInventoryXmlValue(data.Quantity) + "</ACTUALQTY>";
            // Quantity fills both the actual and billed quantity elements, so the two always
            // match.
            xml += "<BILLEDQTY>" + EscapeInventoryXmlValue(data.Quantity) + "</BILLEDQTY>";
            xml += "<DISCOUNT>" + EscapeInventoryXmlValue(data.Discount) + "</DISCOUNT>";
            xml += "<RATE>" + EscapeInventoryXmlValue(data.Rate) + "</RATE>";
            // A null allocation collection adds nothing, and the row still carries its scalar
            // fields.
            if (data.AccountAllocations != null)
            {
                foreach (var accountAllocation in data.AccountAllocations)
                {
                    // Each account allocation's markup is appended as returned, with no list
                    // element added here, whereas each batch allocation below gets its own list
                    // element.
                    xml += ToAccountAllocXmlString(accountAllocation, costCenterName);
                }

            }
            if (data.BatchAllocations != null)
            {
                foreach (var batchA in data.BatchAllocations)
                {
                    xml += "<BATCHALLOCATIONS.LIST>" + ToBatchAllocXmlString(batchA, branchName) + "</BATCHALLOCATIONS.LIST>";
                }

            }

            return xml;
        }

        private static string EscapeInventoryXmlValue(object value)
        {
            // Convert.ToString maps a null object to an empty string, so a null field yields an
            // empty element rather than failing.
            return System.Security.SecurityElement.Escape(System.Convert.ToString(value));
        }
    }
}
