using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action provider gets: the record's id, the
    /// posted form (RequestObject, with RequestObj and DocParameters inside) and its documents.</summary>
    public class FormActionProviderObject
    {
        public object IdValue { get; set; }
        public ExpandoObject RequestObject { get; set; }
        public List<DocParameter> DocParametersList { get; set; }
        public long DefaultPKValue { get; set; }
        public long FormId { get; set; }
        public long InstalledAppId { get; set; }
        /// <summary>The company the form is saved for (the signed-in user's, when none is given).</summary>
        public long? CompanyKey { get; set; }
    }
}
