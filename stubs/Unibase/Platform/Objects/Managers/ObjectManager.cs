using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Objects.Managers
{
    /// <summary>Stand-in (Unibase platform): inserts the object's values as a new row when its Id is 0,
    /// else updates the row of that key, through the Repository.</summary>
    public class ObjectManager : BaseManager, IObjectManager
    {
        public async Task<ActionResponse> SaveObjectAsync(ActionRequest request, EntitySchema entity, InfoProperties properties, bool isExcludeFromAudit)
        {
            var options = new EntityOptions
            {
                TableName = entity.TableName,
                PkColumn = entity.PkColumn,
                Id = properties.Id,
                IsNewEntity = properties.Id == 0,
                IsIdentity = true,
                IsExcludeFromAudit = isExcludeFromAudit
            };
            return await _repository.SaveAsync(request, options, properties.ToDictionary());
        }
    }
}
