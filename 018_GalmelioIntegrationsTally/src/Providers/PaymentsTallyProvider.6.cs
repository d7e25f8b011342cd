using Galmelio.CRM.Integrations.Tally.Providers;
using Galmelio.Transact.Integrations.Objects;
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Integrations.Service;
using Unibase.Core.ExceptionHandling;
using Unibase.Platform.Objects.Integration;
using Unibase.Platform.Core.Integration;
using Unibase.Platform.Core.DataManager;
using Unibase.Platform.Core.Filters;
using Unibase.Platform.Core.Expressions;
using Unibase.Platform.Objects.Params;
using Unibase.Platform.Objects;
using Unibase.Platform.Objects.Filters;
using Unibase.Core;
using Unibase.Platform.Core.Numbering;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider : IIntegrationProvider
    {
        public string ToBillAllocXmlString(dynamic data)
        {
            string str = "<BILLALLOCATIONS.LIST>";
            // A bill with no referenced journal is named after its own journal number; a null
            // reference counts as empty here.
            if (string.IsNullOrEmpty((string)data.RefJournalNo))
            {
                str += "<NAME>" + data.JournalNo + "</NAME>";
            }
            else
            {
                // Purchases that reference another journal take their bill name from the purchase
                // reference number when one is set, falling back to the referenced journal number
                // otherwise.
                if ((string)data.SystemName != "Galmelio_Extension_Transact_Transact_Purchases")
                {
                    str += "<NAME>" + data.RefJournalNo + "</NAME>";
                }
                else if (!string.IsNullOrEmpty((string)data.Refno))
                    str += "<NAME>" + data.Refno + "</NAME>";
                else
                    str += "<NAME>" + data.RefJournalNo + "</NAME>";
            }
            // Values are appended without XML escaping, so a reference containing markup
            // characters changes the document.
            str += "<BILLTYPE>" + data.BillType + "</BILLTYPE>" + "<TDSDEDUCTEEISSPECIALRATE/>" + "<AMOUNT>" + data.Amount + "</AMOUNT>";

            str += "</BILLALLOCATIONS.LIST>";

            return str;
        }
    }
}
