/*
 * A reply whose success is a string, unlike the bool in IRNResult, and whose info class wraps a
 * list of dupResult.
 */
using System.Collections.Generic;

namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class IRNResponse
    {
        public string success { get; set; }
        public string message { get; set; }
        public result result { get; set; }
    }

    public class info
    {
        public List<dupResult> result { get; set; }
    }

    public class dupResult
    {
        public string InfCd { get; set; }
        /// <summary>
        /// A single Desc object here, whereas MulResult holds a flat list of Error.
        /// </summary>
        public Desc Desc { get; set; }
    }
}
