/*
 * Builds an XML fragment for one inventory entry from a dynamic row: an optional escaped
 * description list, then the stock item, amount, quantity, discount and rate, plus nested batch
 * allocations when present.
 */
using System;
using System.Dynamic;
using System.Security;
using System.Web;
using Galmelio.Transact;
using Unibase.Platform.Integrations.Providers;

using Newtonsoft.Json;
using Galmelio.Integrations.Tally;

namespace Galmelio.Integrations.Tally.Providers
{
    partial class DcTallyProvider : IIntegrationProvider
    {

        public string ToDcInventoryEntriesXmlString(dynamic data, string costCenterName, string branchName)
        {
            string result = "";
            string descriptionHtmlString = HttpUtility.UrlDecode(data.Description);
            // The markup "<p><br></p>" counts as no description, as does null, so the description
            // list is left out in both cases.
            descriptionHtmlString = descriptionHtmlString != null && descriptionHtmlString != "<p><br></p>" ? descriptionHtmlString : "";
            if (!string.IsNullOrEmpty(descriptionHtmlString))
            {
                result = "<BASICUSERDESCRIPTION.LIST TYPE='String'>" + "<BASICUSERDESCRIPTION>" + SecurityElement.Escape(descriptionHtmlString) + "</BASICUSERDESCRIPTION>" + "</BASICUSERDESCRIPTION.LIST>";
            }
            // Quantity fills both ACTUALQTY and BILLEDQTY with two decimals, so 3 becomes 3.00.
            // Amount keeps its default string form. The batch list appears only when
            // BatchAllocations is non-null.
            return result += " <STOCKITEMNAME>" + SecurityElement.Escape((string)data.StockItemName) + "</STOCKITEMNAME>" + "<ISDEEMEDPOSITIVE>" + "No" + "</ISDEEMEDPOSITIVE>" + "<AMOUNT>" + data.Amount + "</AMOUNT>" + "<ACTUALQTY>" + data.Quantity.ToString("0.00") + "</ACTUALQTY>" + "<BILLEDQTY>" + data.Quantity.ToString("0.00") + "</BILLEDQTY>" + "<DISCOUNT>" + data.RowDiscount.ToString("0.00") + "</DISCOUNT>" + "<RATE>" + data.Rate.ToString("0.00") + "</RATE>" + (data.BatchAllocations != null ? "<BATCHALLOCATIONS.LIST>" + ToBatchAllocXmlString(data.BatchAllocations, branchName) + "</BATCHALLOCATIONS.LIST>" : "");
        }
    }
};
