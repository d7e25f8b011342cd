using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Objects.Managers
{
    /// <summary>Stand-in (Unibase platform): saves an object's values into its entity's table.</summary>
    public interface IObjectManager
    {
        Task<ActionResponse> SaveObjectAsync(ActionRequest request, EntitySchema entity, InfoProperties properties, bool isExcludeFromAudit);
    }
}
