/*
 * Declares the async operations on contact addresses: reads take a SelectRequest and return
 * Infos.Address, singly or as a list, while writes take an ActionRequest with a Requests.Address.
 * Both namespaces are imported and both define Address, so each use is qualified to pick one.
 */
#pragma warning disable
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Requests;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.Managers
{
    public interface IAddressManager : IManager
    {
        Task<SelectResponse<List<Infos.Address>>> GetAddressesByContactIdAsync(SelectRequest srequest, long ContactId);
        Task<SelectResponse<Infos.Address>> GetAddressAsync(SelectRequest srequest, long contactaddressid);
        Task<SelectResponse<Infos.Address>> GetDefaultAddressByContactIdAsync(SelectRequest srequest, long ContactId );
        Task<ActionResponse<Infos.Address>> ChangeDefaultAddressAsync(ActionRequest request, Requests.Address obj);
        Task<ActionResponse<Infos.Address>> ChangeAddressStatusAsync(ActionRequest request, Requests.Address obj);   
        Task<SelectResponse<Infos.Address>> GetAddressByNameAsync(SelectRequest srequest, long ContactId , string AddressName);
        Task<SelectResponse<Infos.Address>> GetAddressByGuidAsync(SelectRequest srequest, string VersionGuid);
        Task<SelectResponse<Infos.Address>> GetAddressByAliasNameAsync(SelectRequest srequest , string AddressName);
        Task<ActionResponse<Infos.Address>> SaveAddressCoordinatesAsync(ActionRequest request, Requests.Address obj);
        /// <summary>
        /// Takes only a free-text address and returns a string, with no request context or typed
        /// coordinates.
        /// </summary>
        Task<string> GetLatLongByAddressAsync(string address);
        Task<ActionResponse> SaveAddressAsync(ActionRequest request, Requests.Address obj);
        /// <summary>
        /// Receives the address ids as one string rather than as a list.
        /// </summary>
        Task<ActionResponse> RefreshRouteIndexesAsync(ActionRequest request , string RouteAddressIds);
    }
}
