using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;

namespace Unibase.Platform.Forms.Requests
{
    /// <summary>Stand-in (Unibase platform): a saved form's document as a provider reads it by name: the form's
    /// values under "RequestObj" and its doc parameters under "DocParameters".</summary>
    public class DocumentRequest : Dictionary<string, dynamic>
    {
        public DocumentRequest(FormActionProviderObject providerObject)
        {
            this["RequestObj"] = providerObject.RequestObject;
            this["DocParameters"] = providerObject.DocParametersList;
        }
    }
}
