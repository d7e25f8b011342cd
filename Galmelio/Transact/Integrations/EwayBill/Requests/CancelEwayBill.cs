/*
 * Request body for cancelling an e-way bill: the bill number, a numeric cancel reason code and a
 * free-text remark. The property names carry no naming attributes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Unibase.Core.Helpers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;

namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    public class CancelEwayBill
    {
        public string ewbNo { get; set; }
        public int cancelRsnCode { get; set; }
        public string cancelRmrk { get; set; }
    }
}
