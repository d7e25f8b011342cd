/*
 * Builds one Tally ACCOUNTINGALLOCATIONS.LIST XML fragment for a ledger entry and assigns its
 * whole amount to a single named cost centre. ToAccountAllocXmlString reads IsDeemedPositive,
 * LedgerName, Amount and IsInvoice from a dynamic object and passes every value through
 * EscapeXmlText before joining the strings.
 */
#nullable disable

using System.Dynamic;
using System.Security;
using Galmelio.Integrations.Tally.Helpers;
using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Objects;
using Galmelio.Transact;
using Galmelio.Transact.Integrations;

namespace Galmelio.Integrations.Tally.Providers
{
    partial class PaymentsTallyProvider : IIntegrationProvider
    {
        public string ToAccountAllocXmlString(dynamic data, string costCenterName)
        {
            // Members are bound at run time, so a missing member on data fails only when this line
            // runs.
            string s =
                   "<ACCOUNTINGALLOCATIONS.LIST><ISDEEMEDPOSITIVE>"
                              + EscapeXmlText(data.IsDeemedPositive)

                              + "</ISDEEMEDPOSITIVE><LEDGERNAME>"
                              + EscapeXmlText(data.LedgerName)

                              + "</LEDGERNAME><AMOUNT>"
                              + EscapeXmlText(data.Amount)

                              + "</AMOUNT><ISINVOICE> " + EscapeXmlText(data.IsInvoice) + " </ISINVOICE><ISCOSTCENTRE>Yes" +
                              "</ISCOSTCENTRE>"; ;

            // Reuses data.Amount, so the one cost centre receives the full ledger amount, and
            // CATEGORY is left empty.
            s += "<CATEGORYALLOCATIONS.LIST><CATEGORY/><COSTCENTREALLOCATIONS.LIST>" +
                "<NAME>" + EscapeXmlText(costCenterName) + "</NAME>"+
                "<AMOUNT>"

                + EscapeXmlText(data.Amount)

                + "</AMOUNT>" +

                "</COSTCENTREALLOCATIONS.LIST></CATEGORYALLOCATIONS.LIST>";

			// Must come after the nested category list so the outer element encloses it.
			s += "</ACCOUNTINGALLOCATIONS.LIST>";
			return s;
        }

        private static string EscapeXmlText(object value)
        {
            // Escape turns markup characters such as < and & into entities, and a null value
            // becomes an empty string.
            return SecurityElement.Escape(System.Convert.ToString(value)) ?? string.Empty;
        }
    }
}
