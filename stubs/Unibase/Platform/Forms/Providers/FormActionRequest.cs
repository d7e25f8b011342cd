using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Forms.Requests;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action provider of the older form gets: the
    /// record's id, the posted form and its documents (as FormActionProviderObject), and the form's
    /// data as one object (FormData).</summary>
    public class FormActionRequest : FormActionProviderObject
    {
        /// <summary>The posted form's values, read by name.</summary>
        public dynamic FormData { get; set; }

        public FormActionRequest() { }

        public FormActionRequest(FormActionProviderObject providerObject)
        {
            IdValue = providerObject.IdValue;
            RequestObject = providerObject.RequestObject;
            DocParametersList = providerObject.DocParametersList;
            DefaultPKValue = providerObject.DefaultPKValue;
            FormId = providerObject.FormId;
            InstalledAppId = providerObject.InstalledAppId;
            FormData = providerObject.RequestObject;
        }
    }
}
