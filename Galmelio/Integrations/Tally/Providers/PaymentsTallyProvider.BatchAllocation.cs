/*
 * Builds a Tally batch allocation XML fragment from a payment's amount and quantity, with the
 * branch name as godown and the other elements left empty.
 */
using System;
using System.Security;
using Newtonsoft.Json;
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider : IIntegrationProvider
    {
        /// <summary>
        /// data must expose Amount and Quantity members, or the dynamic binder throws at runtime.
        /// </summary>
        public string ToBatchAllocXmlString(dynamic data, string branchname)
        {
            var xml = $"<BATCHNAME/><TRACKINGNUMBER/><GODOWNNAME>{EscapeBatchAllocValue(branchname)}</GODOWNNAME><MFDON/>";

            xml += $"<EXPIRYPERIOD/>";

            // Quantity fills both ACTUALQTY and BILLEDQTY.
            xml += "<AMOUNT>" + EscapeBatchAllocValue((object)data.Amount) + "</AMOUNT>" + "<ACTUALQTY>" + EscapeBatchAllocValue((object)data.Quantity) + "</ACTUALQTY>" + "<BILLEDQTY>" + EscapeBatchAllocValue((object)data.Quantity) + "</BILLEDQTY>";

            xml += $"<ORDERNO/><ORDERDUEDATE/>";

            return xml;
        }

        private static string EscapeBatchAllocValue(object value)
        {
            // A null value becomes an empty string, and XML special characters such as & and <
            // become entities.
            return SecurityElement.Escape(Convert.ToString(value)) ?? string.Empty;
        }
    }
}
