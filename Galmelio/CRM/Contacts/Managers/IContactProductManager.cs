using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// The products a contact holds, each with the serial number its coupons are generated from.
    /// </summary>
    public interface IContactProductManager : IManager
    {
        /// <summary>
        /// Writes request.Data["serialno"] as the serial number of the contact products of the
        /// generation GenerationId.
        /// </summary>
        Task<ActionResponse> UpdateSerialNoAsync(ActionRequest request, long GenerationId);
    }
}
