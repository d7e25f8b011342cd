using System.Dynamic;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): the values of one document (table) of a saved form.</summary>
    public class DocParameter
    {
        public string DocType { get; set; }
        public ExpandoObject Parameters { get; set; }
    }
}
