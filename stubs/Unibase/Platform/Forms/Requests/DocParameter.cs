using System.Dynamic;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): the values of one document (table) of a saved form.</summary>
    public class DocParameter
    {
        public string DocType { get; set; }
        public string PrimaryKeyColumn { get; set; }
        /// <summary>The .NET type name of the key column's values (System.Int64 and the like).</summary>
        public object Pk_DatatypeUniqueKey { get; set; }
        /// <summary>The saved row's values by column (an ExpandoObject the host fills).</summary>
        public System.Collections.Generic.IDictionary<string, object> Parameters { get; set; }
    }
}
