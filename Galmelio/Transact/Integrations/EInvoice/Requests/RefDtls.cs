/*
 * Groups reference data for an e-invoice request: the InvRm text, one DocPerdDtls object, and
 * lists of PrecDocDtls and ContrDtls entries.
 */
using Galmelio.Transact.Integrations.Enums;
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class RefDtls
    {
        public string InvRm { get; set; }
        public DocPerdDtls DocPerdDtls { get; set; }
        public List<PrecDocDtls> PrecDocDtls { get; set; }
        public List<ContrDtls> ContrDtls { get; set; }
    }
}
