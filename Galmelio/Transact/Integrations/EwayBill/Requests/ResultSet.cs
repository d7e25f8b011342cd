/*
 * Response envelopes for e-way bill calls, each with a success flag, a message and a typed result.
 * The vehicle number update checks ResultSet.success and returns its message on failure.
 * CancelResultSet's result keeps the bill number, alert and cancel date as strings.
 */
using System.Dynamic;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System.Text.Json.Serialization;

namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    public class ResultSet
    {
        public bool success { get; set; }
        public string message { get; set; }
        public Result result { get; set; }        
    }

    public partial class CancelResultSet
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
