using System.Collections.Generic;
using System.Dynamic;

namespace Unibase.Platform.Integrations.Requests
{
    /// <summary>Stand-in (Unibase platform): one call of an outside service: its JSON body and its headers.</summary>
    public class ExecuteService
    {
        public ExpandoObject PayLoad { get; set; }
        public Dictionary<string, object> Headers { get; set; }
    }
}
