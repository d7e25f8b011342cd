using System.Collections.Generic;
using System.Dynamic;

namespace Unibase.Platform.Integrations.Requests
{
    /// <summary>Stand-in (Unibase platform): one call of an outside service: its JSON body and its headers.</summary>
    public class ExecuteService
    {
        public ExpandoObject PayLoad { get; set; }
        public Dictionary<string, object> Headers { get; set; }
        /// <summary>The app whose records a stage move (IIntegratorManager.ProcessAsync) is about.</summary>
        public long AppId { get; set; }
        /// <summary>The stage the records move to.</summary>
        public long MoveToStageId { get; set; }
        /// <summary>The records (key values in the app's table) that move.</summary>
        public List<long> RecordIds { get; set; }
    }
}
