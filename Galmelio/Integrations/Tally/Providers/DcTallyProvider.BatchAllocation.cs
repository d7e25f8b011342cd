/*
 * Builds a Tally batch allocation XML fragment for one item, with the branch name as godown and
 * the item's amount and quantity.
 */
using System;
using Galmelio.Transact.Integrations.Enums;
using Unibase.Helpers;
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Tally.Providers
{
    internal partial class DcTallyProvider : IIntegrationProvider
    {
       
        
        /// <summary>
        /// Because data is dynamic, Amount and Quantity are resolved at run time, and their string
        /// form is placed into the XML.
        /// </summary>
        public string ToBatchAllocXmlString(dynamic data, string branchname)
        {
            String res = "<GODOWNNAME>" + branchname + "</GODOWNNAME>";
            res += "<BATCHNAME/>";
            res += "<TRACKINGNUMBER/>";
            res += "<MFDON/>";
            res += "<EXPIRYPERIOD/>"; //required fields
            res += "<AMOUNT>" + data.Amount + "</AMOUNT>";
            res += "<ACTUALQTY>" + data.Quantity + "</ACTUALQTY>";
            // The same quantity fills both actual and billed quantity.
            res += "<BILLEDQTY>" + data.Quantity + "</BILLEDQTY>";
            res += "<ORDERNO/>";
            res += "<ORDERDUEDATE/>";
            return res;

        }
    }
}
