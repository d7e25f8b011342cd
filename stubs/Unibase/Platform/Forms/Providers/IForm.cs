using System.Collections.Generic;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): a form a part registers: its name, key, document type and client script.</summary>
    public interface IForm
    {
        string Assembly { get; }
        string FormName { get; }
        UniqueKey UniqueKey { get; }
        string DocTypeUniqueKey { get; }
        string DefaultJsUrl { get; }
        string FormJsVariableName { get; }
        List<Section> Sections { get; }
    }
}
