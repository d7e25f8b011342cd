/*
 * A reply whose result is a list of dupResult entries, with further dupResult items carried inside
 * info.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class IRNDupResult
    {
        public bool success { get; set; }
        public string message { get; set; }
        public List<dupResult> result { get; set; }
        public info info { get; set; }
    }
}
