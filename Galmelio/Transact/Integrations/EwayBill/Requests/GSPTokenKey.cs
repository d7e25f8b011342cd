/*
 * Token response from the GSP: the access token, its token type and a token id. The property names
 * match snake_case JSON keys.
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
    public class GSPTokenKey
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string jti { get; set; }
    }
}
