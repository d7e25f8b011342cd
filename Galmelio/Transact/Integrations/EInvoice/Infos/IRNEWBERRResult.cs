/*
 * Serializable reply shapes that carry a success flag, a message and a result, plus per-code error
 * detail, where each MulResult pairs an InfCd with Error entries of code and message.
 */
using System;
using System.Collections.Generic;
using Galmelio.Transact.Integrations.EInvoice.Requests;

namespace Galmelio.Transact.Integrations.EInvoice.Infos
{
    [Serializable]
    public class IRNEWBERRResult
    {
        public bool success { get; set; }
        public string message { get; set; }
        public result result { get; set; }
        /// <summary>
        /// Holds MulResult items directly rather than through the info class declared below.
        /// </summary>
        public List<MulResult> info { get; set; }
    }

    [Serializable]
    public class info
    {
        public List<MulResult> res { get; set; }
    }

    [Serializable]
    public class MulResult
    {
        public string InfCd { get; set; }
        /// <summary>
        /// This is a flat list of Error, not the Desc class below, which wraps its list in errors.
        /// </summary>
        public List<Error> Desc { get; set; }
    }

    [Serializable]
    public class Desc
    {
        public List<Error> errors { get; set; }
    }

    [Serializable]
    public class Error
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
