#nullable disable
namespace Galmelio.CRM.Places.Managers;

using Galmelio.CRM.Places.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

/// <summary>
/// The Address manager interface.
/// </summary>
public interface IAddressManager : IManager
{
    #region "Get Addresses"

    /// <summary>
    /// Gets the addresses by contact identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="ContactId">The contact identifier.</param>
    /// <returns>the address response.</returns>
    Task<SelectResponse<List<Address>>> GetAddressesByContactIdAsync(SelectRequest srequest, long ContactId);

    /// <summary>
    /// Gets the address by contact address identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="contactaddressid">The contact address identifier.</param>
    /// <returns> the address response. </returns>
    Task<SelectResponse<Address>> GetAddressAsync(SelectRequest srequest, long contactaddressid);

    /// <summary>
    /// Gets the default address by contact identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="ContactId">The contact identifier.</param>
    /// <returns>the address response.</returns>
    Task<SelectResponse<Address>> GetDefaultAddressByContactIdAsync(SelectRequest srequest, long ContactId);

    /// <summary>
    /// Changes the is default asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The address object.</param>
    /// <returns> the address response.</returns>
    Task<ActionResponse<Address>> ChangeDefaultAddressAsync(ActionRequest request, Requests.Address obj);

    /// <summary>
    /// Changes the address status asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The address object.</param>
    /// <returns> the address response. </returns>
    Task<ActionResponse<Address>> ChangeAddressStatusAsync(ActionRequest request, Requests.Address obj);

    /// <summary>
    /// Gets the address by name asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="ContactId">The contact identifier.</param>
    /// <param name="AddressName">The Address Name.</param>
    /// <returns> the address response. </returns>
    Task<SelectResponse<Address>> GetAddressByNameAsync(SelectRequest srequest, long ContactId, string AddressName);

    /// <summary>
    /// Gets the address by version unique identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="VersionGuid">The version unique identifier.</param>
    /// <returns> the address response. </returns>
    Task<SelectResponse<Address>> GetAddressByGuidAsync(SelectRequest srequest, string VersionGuid);

    /// <summary>
    /// Gets the address by alias name asynchronous.
    /// </summary>
    /// <param name="srequest">The request.</param>
    /// <param name="AddressName">The Address Name.</param>
    /// <returns> the address response. </returns>
    Task<SelectResponse<Address>> GetAddressByAliasNameAsync(SelectRequest srequest, string AddressName);
   
    /// <summary>
    /// Saves the address coordinates asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The address object.</param>
    /// <returns> the address response. </returns>
    Task<ActionResponse<Address>> SaveAddressCoordinatesAsync(ActionRequest request, Requests.Address obj);

    /// <summary>
    /// Refreshes the route indexes asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="RouteAddressIds">The route address ids.</param>
    /// <returns> the response in json format.</returns>
    Task<ActionResponse> RefreshRouteIndexesAsync(ActionRequest request, string RouteAddressIds);
    #endregion

    /// <summary>
    /// Saves the Address
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The Address.</param>
    /// <returns> the response in json format.</returns>
    Task<ActionResponse> SaveAddressAsync(ActionRequest request, Requests.Address obj);
}
