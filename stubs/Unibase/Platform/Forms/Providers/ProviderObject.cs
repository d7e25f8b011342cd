using System.Collections.Generic;
using System.Linq;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the older name of what a form action provider gets; it
    /// carries the same record id (as a long), posted form and documents (as a list of dynamic).</summary>
    public class ProviderObject : FormActionProviderObject
    {
        public new long IdValue
        {
            get => System.Convert.ToInt64(base.IdValue ?? 0L);
            set => base.IdValue = value;
        }

        public new List<dynamic> DocParametersList
        {
            get => base.DocParametersList?.Cast<dynamic>().ToList();
            set => base.DocParametersList = value?.Cast<Unibase.Platform.Forms.Requests.DocParameter>().ToList();
        }
    }
}
