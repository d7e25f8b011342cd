/*
 * Builds one bill-allocation XML fragment for a payment record as a string. The bill name comes
 * from the journal number when no referenced journal exists, otherwise from the referenced journal
 * or, for purchases, a reference number; bill type and amount follow.
 */
using Unibase.Platform.Integrations.Providers;
using Unibase.Platform.Objects;
using Unibase.Core;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class PaymentsTallyProvider : IIntegrationProvider
    {
        public string ToBillAllocXmlString(dynamic data)
        {
            string str = "<BILLALLOCATIONS.LIST>";
            if (string.IsNullOrEmpty((string)data.RefJournalNo))
            {
                str += "<NAME>" + data.JournalNo + "</NAME>";
            }
            else
            {
                // Only the purchases system name prefers a non-empty Refno; if Refno is empty it
                // falls back to RefJournalNo like every other system.
                if ((string)data.SystemName != "Galmelio_Extension_Transact_Transact_Purchases")
                {
                    str += "<NAME>" + data.RefJournalNo + "</NAME>";
                }
                else if (!string.IsNullOrEmpty((string)data.Refno))
                    str += "<NAME>" + data.Refno + "</NAME>";
                else
                    str += "<NAME>" + data.RefJournalNo + "</NAME>";
            }
            str += "<BILLTYPE>" + data.BillType + "</BILLTYPE>" + "<TDSDEDUCTEEISSPECIALRATE/>" + "<AMOUNT>" + data.Amount + "</AMOUNT>";

            str += "</BILLALLOCATIONS.LIST>";

            return str;
        }
    }
}
