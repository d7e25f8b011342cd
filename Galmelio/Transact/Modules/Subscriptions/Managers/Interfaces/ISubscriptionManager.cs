/*
 * Declares the subscription manager contract, which reads a tenant's SubscriptionsUser record and
 * updates the active user count, both asynchronously through the platform request and response
 * wrappers.
 */
using Galmelio.Transact.Subscriptions.Infos;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
namespace Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces
{
    public interface ISubscriptionManager : IManager
    {
        Task<SelectResponse<SubscriptionsUser>> getmaxcountDataAsync(SelectRequest srequest, long TenantId);
        Task<ActionResponse> UpdateactiveusercountAsync(ActionRequest request,int activecount);
    }
}
