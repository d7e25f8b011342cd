/*
 * Request shape that adds visitor comments and a text rating to BaseRequest.
 */
using Unibase.Platform.Common;
using Unibase.Platform.Data;

namespace CRM.Visitors.Request
{
    public class VisitorRequest : BaseRequest
    {

        public string Comments { get; set; }
        /// <summary>
        /// Kept as free text; nothing here checks its format or range.
        /// </summary>
        public string Rating { get; set; }
    }
}
