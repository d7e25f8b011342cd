using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the repository as the container hands it out; Repository
    /// does the work.</summary>
    public interface IRepository
    {
        Task<ActionResponse> SaveAsync(BaseRequest request, EntityOptions options, IDictionary<string, object> values);
        Task<ActionResponse> DeleteAsync(BaseRequest request, EntityOptions options);
    }
}
