#region USING NAMESPACE

using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

#endregion

namespace Galmelio.Transact.Orders.Requests
{
    /// <summary>
    /// Batch of template token replacements sent in one request.
    /// </summary>
    public class Tokens : BaseRequest
    {
        public List<Token> Token { get; set; }
        /// <summary>Text to find and its replacement, the comma-separated template ids ("all" or empty for every
        /// template) and the template columns to replace in (ReplaceTokensAsync).</summary>
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string TemplateIds { get; set; }
        public List<string> Columns { get; set; }
    }

    /// <summary>
    /// Replaces OldToken with NewToken within the template identified by TemplateId.
    /// </summary>
    public class Token
    {
        public string OldToken { get; set; }
        public string NewToken { get; set; }
        public long TemplateId { get; set; }
        public long TokenId { get; set; }
    }
}
