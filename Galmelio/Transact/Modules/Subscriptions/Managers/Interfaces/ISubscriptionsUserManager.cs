using System.Threading.Tasks;
using Galmelio.Transact.Subscriptions.Infos;
using Galmelio.Transact.Subscriptions.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces
{
    /// <summary>
    /// Writes a subscribed user's record (user, organisation, plan, tenure and purchased item) under the tenant on request.Identity.
    /// </summary>
    public interface ISubscriptionsUserManager : IManager
    {
        Task<ActionResponse<SubscriptionsUser>> CreateSubscriptionsUserAsync(ActionRequest request, SubscribtionUser userObj, string itemName, string cityname);
    }
}
