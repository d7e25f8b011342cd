using System.Dynamic;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): the values of one document (table) of a saved form.</summary>
    public class DocParameter
    {
        public string DocType { get; set; }
        /// <summary>The doc type the document is saved as.</summary>
        public long DocTypeId { get; set; }
        /// <summary>The saved row's values by column (the host fills them, read through dynamic by member and by index).</summary>
        public System.Collections.Generic.IDictionary<string, object> Parameters { get; set; }
        /// <summary>The key column of the document's table, and the .NET type name of its key.</summary>
        public string PrimaryKeyColumn { get; set; }
        public string Pk_DatatypeUniqueKey { get; set; }
    }
}
