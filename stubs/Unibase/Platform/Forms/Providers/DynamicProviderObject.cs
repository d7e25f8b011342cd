using System;
using System.Collections.Generic;
using Unibase.Platform.Forms.Requests;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a provider of the older form ExecuteAsync(request, dynamic
    /// providerObject) gets: the same record id and documents, the posted form as a dictionary (read by key).</summary>
    public class DynamicProviderObject
    {
        public object IdValue { get; set; }
        public Dictionary<string, object> RequestObject { get; set; }
        public List<DocParameter> DocParametersList { get; set; }
        public long DefaultPKValue { get; set; }

        public DynamicProviderObject(FormActionProviderObject obj)
        {
            IdValue = obj.IdValue;
            RequestObject = new Dictionary<string, object>(obj.RequestObject ?? new System.Dynamic.ExpandoObject(), StringComparer.OrdinalIgnoreCase);
            DocParametersList = obj.DocParametersList;
            DefaultPKValue = obj.DefaultPKValue;
        }
    }
}
