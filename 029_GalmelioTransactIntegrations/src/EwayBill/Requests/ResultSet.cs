using System.Dynamic;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Application;
using Unibase.Platform.Data;
using Unibase.Platform.Logs.Providers;
using Unibase.Platform.Interfaces;
using Unibase.Platform.Objects;
using Unibase.Platform.Keys;
using Unibase.Platform.Accounts.Infos;
using System.Text.Json.Serialization;

namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    /// <summary>
    /// Envelope of a service reply. Callers check success before reading result, and message
    /// carries the error text shown to the user.
    /// </summary>
    public class ResultSet
    {
        public bool success { get; set; }
        public string message { get; set; }
        public Result result { get; set; }        
    }

    /// <summary>
    /// Same envelope shape as ResultSet, but the result holds the cancellation details.
    /// </summary>
    public class CancelResultSet
    {
        public bool success { get; set; }
        public string message { get; set; }
        public CancelResult result { get; set; }
    }

    public class CancelResult
    {
        public string ewayBillNo { get; set; }
        public string alert { get; set; }
        public string cancelDate { get; set; }
    }
}
