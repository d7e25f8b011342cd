/*
 * Models an error response for a GSTR1 submission. GSTR1Error carries the form type, status code
 * and action, plus an ErrorReport. That report holds failed b2b, b2cl and b2cs rows with an
 * overall message and code.
 */
using Unibase.Platform.Data;
using System.Collections.Generic;
using Integrations.GST.Requests;
using Galmelio.Integrations.GST.Providers;

namespace Galmelio.Integrations.GST.Requests
{
    #region Bussiness Objects
    public class Itm
    {
        public int num { get; set; }
        public ItmDet itm_det { get; set; }
    }
    public class B2cs
    {
        /// <summary>
        /// Amounts are doubles here, not the decimals used in the payload types. rt is an integer.
        /// </summary>
        public double samt { get; set; }
        public double csamt { get; set; }
        /// <summary>
        /// Each b2cs row carries its own error_msg and error_cd besides the report-level pair.
        /// </summary>
        public string error_msg { get; set; }
        public string pos { get; set; }
        public double txval { get; set; }
        public string typ { get; set; }
        public double camt { get; set; }
        public double iamt { get; set; }
        public string sply_ty { get; set; }
        public long rt { get; set; }
        public string error_cd { get; set; }
    }
    public class ErrorReport
    {
        public IList<B2b> b2b { get; set; }
        /// <summary>
        /// b2cl is typed with the same B2b element as b2b, unlike the payload's ErrorReport, which
        /// uses B2clInvoices.
        /// </summary>
        public IList<B2b> b2cl { get; set; }
        public IList<B2cs> b2cs { get; set; }
        public string error_msg { get; set; }
        public string error_cd { get; set; }
    }
    public class GSTR1Error
    {
        public string form_typ { get; set; }
        public string status_cd { get; set; }

        public string action { get; set; }
        public ErrorReport error_report { get; set; }

    }
    #endregion
}
