/*
 * Builds one Tally ledger-entry XML fragment from a dynamic ledger object by string concatenation.
 * It emits the ledger name, a sign flag, the amount and the party flag, plus an optional
 * cost-centre allocation. Party ledgers ("Yes") get bill allocations and non-party ledgers ("No")
 * get bank allocations, each rendered by its own helper.
 */
using System.Collections.Generic;
using System.Security;
using System.Text.Json;
using System.Xml.Serialization;
using Unibase.Core.Helpers;
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Tally.Providers
{
    partial class PaymentsTallyProvider : IIntegrationProvider
    {
        
        public string ToLedgerXmlString(dynamic data, string costCenterName, int PaymentTypeId, bool isBakReconcile, dynamic pdata)
        {
            var d = JsonSerializer.Serialize(data);
            var x = JsonHelper.DeserializeJson(d, typeof(IDictionary<string, object>)) as IDictionary<string, dynamic>;
            string str = "<LEDGERNAME>" + EscapeXmlText(data.LedgerName) + "</LEDGERNAME>";
            // Positive amounts are flagged No and negative ones Yes, so 500 gives No and -500
            // gives Yes; zero gets no flag.
            if (data.Amount > 0)
            {
                str = str + "<ISDEEMEDPOSITIVE>No</ISDEEMEDPOSITIVE>";
            }

            else if (data.Amount < 0)
            {
                str = str + "<ISDEEMEDPOSITIVE>Yes</ISDEEMEDPOSITIVE>";
            }
            str = str + "<AMOUNT>" + data.Amount + "</AMOUNT>";
            str = str + "<ISPARTYLEDGER>" + data.IsPartyLedger + "</ISPARTYLEDGER>";
            if (!string.IsNullOrEmpty(costCenterName))
            {
                // The whole ledger amount goes to the single cost centre.
                str = str + "<COSTCENTREALLOCATIONS.LIST><NAME>" + EscapeXmlText(costCenterName) + " </NAME><AMOUNT>" + data.Amount + "</AMOUNT></COSTCENTREALLOCATIONS.LIST>";
            }
            if (data.IsPartyLedger == "Yes" && data.BillAllocations != null)
            {
                foreach (var billAllocation in data.BillAllocations)
                {
                    str = str + ToBillAllocXmlString(billAllocation);
                }
            }
            // Bank allocations are added only for non-party ledgers; the reconcile flag and pdata
            // go straight to each allocation.
            if (x.ContainsKey("BankAllocations") && data.BankAllocations != null
                && data.IsPartyLedger == "No")
            {
                foreach (var bankAllocation in data.BankAllocations)
                {
                    str = str + ToBankAllocXmlString(bankAllocation, isBakReconcile, pdata);
                }
            }

            return str;
        }

    }
}
