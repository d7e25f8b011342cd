using System.Collections.Generic;
using Unibase.Data;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a read given as SQL text with its parameters.</summary>
    public class SelectOptions
    {
        public string Query { get; set; }
        public List<Parameter> Parameters { get; set; }
        public string DefaultSort { get; set; }
        public string __TableName { get; set; }
    }
}
