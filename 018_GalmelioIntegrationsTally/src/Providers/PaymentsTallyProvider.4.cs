#nullable disable

using System.Dynamic;
using System.Security;
using Galmelio.Apps.Analytics;
using Galmelio.Apps.CatalogueV3;
using Galmelio.Apps.Collaboration;
using Galmelio.Helpers.BchubHelper;
using Galmelio.Integrations.Tally.Helpers;
using Unibase.Core.Query;
using Unibase.Data.StartUpSetup;
using Unibase.Helpers.CurrencyHelper;
using Unibase.Helpers.ReferencesHelpers;
using Unibase.Helpers.ReportingHelper;
using Unibase.Helpers.XmlHelper;
using Unibase.Platform.Collaboration;
using Unibase.Platform.Common;
using Unibase.Platform.Core;
using Unibase.Platform.Core.Serialization;
using Unibase.Platform.Data;
using Unibase.Platform.Identity;
using Unibase.Platform.Integrations;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.IO;
using Unibase.Platform.Models;
using Unibase.Platform.Objects;
using Unibase.Platform.Objects.TypeSystem;
using Unibase.Platform.UI.Commands;
using Unibase.Platform.UI.Components;
using Unibase.Platform.UI.Interactions;
using Unibase.Platform.UI.Layout;
using Unibase.Platform.UI.Layout.Model;
using Unibase.Platform.UI.Layout.Model.Forms;
using Unibase.Platform.UI.Layout.Model.Forms.Builders;
using Unibase.Platform.UI.Layout.Renderers;
using Unibase.Platform.UI.Layout.Renderers.Blocks;
using Unibase.Platform.UI.Layout.Renderers.Blocks.Forms;
using Unibase.Platform.Utils;
using Unibase.Platform.Workflow;
using Unibase.Platform.Workflows;
using Galmelio.Transact;
using Galmelio.Transact.Helpers;
using Galmelio.Transact.Integrations;
using Galmelio.Transact.Integrations.Settings.PurchaseInvoice;

namespace Galmelio.Integrations.Tally.Providers
{
    partial class PaymentsTallyProvider : IIntegrationProvider
    {
        /// <summary>
        /// The same data.Amount value is written both as the ledger amount and as the single
        /// cost-centre amount, so the whole allocation always goes to one cost centre.
        /// </summary>
        public string ToAccountAllocXmlString(dynamic data, string costCenterName)
        {
            // Each dynamic member is passed as object, so any type is accepted and formatted by
            // Convert.ToString under the current culture before escaping.
            string s =
                   "<ACCOUNTINGALLOCATIONS.LIST><ISDEEMEDPOSITIVE>"
                              + EscapeXmlText(data.IsDeemedPositive)

                              + "</ISDEEMEDPOSITIVE><LEDGERNAME>"
                              + EscapeXmlText(data.LedgerName)

                              + "</LEDGERNAME><AMOUNT>"
                              + EscapeXmlText(data.Amount)

                              + "</AMOUNT><ISINVOICE> " + EscapeXmlText(data.IsInvoice) + " </ISINVOICE><ISCOSTCENTRE>Yes" +
                              "</ISCOSTCENTRE>"; ;

            // The category element is emitted empty; only the cost-centre name and amount vary.
            s += "<CATEGORYALLOCATIONS.LIST><CATEGORY/><COSTCENTREALLOCATIONS.LIST>" +
                "<NAME>" + EscapeXmlText(costCenterName) + "</NAME>"+
                "<AMOUNT>"

                + EscapeXmlText(data.Amount)

                + "</AMOUNT>" +

                "</COSTCENTREALLOCATIONS.LIST></CATEGORYALLOCATIONS.LIST>";

			// The closing tag must come last, after the category list, to keep the fragment well
			// formed.
			s += "</ACCOUNTINGALLOCATIONS.LIST>";
			return s;
        }

        /// <summary>
        /// Convert.ToString turns a null value into an empty string, so missing dynamic members
        /// yield empty elements rather than failing here; the trailing ?? keeps the result
        /// non-null.
        /// </summary>
        private static string EscapeXmlText(object value)
        {
            return SecurityElement.Escape(System.Convert.ToString(value)) ?? string.Empty;
        }
    }
}
