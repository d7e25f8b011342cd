using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Managers
{
    /// <summary>Stand-in (Unibase platform): reads an entity by its model's name.</summary>
    public interface IServicesManager
    {
        /// <summary>The first record of the request's Model matching its filter (Entity null when none).</summary>
        Task<ActionResponse<ExpandoObject>> GetEntity(SelectRequest request);
    }
}
