using System.Dynamic;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action hands back to the save: the form as it
    /// now stands and the record's key.</summary>
    public class FormActionResponse
    {
        public ExpandoObject Obj { get; set; }
        public long PkValue { get; set; }
    }
}
