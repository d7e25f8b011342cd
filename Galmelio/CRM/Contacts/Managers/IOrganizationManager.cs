#nullable disable
namespace Galmelio.CRM.Contacts.Managers;

using Galmelio.CRM.Contacts.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

/// <summary>
/// The organization manager interface.
/// </summary>
public interface IOrganizationManager : IManager
{
    /// <summary>
    /// Gets the organization lobs by address identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The select request</param>
    /// <param name="AddressId">The address identifier.</param>
    /// <returns> the contact  organization lob response. </returns>
    Task<SelectResponse<List<OrganizationLob>>> GetOrgLobsByAddressAsync(SelectRequest srequest, long AddressId);

    /// <summary>
    /// Gets organization details by asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="OrganizationId">The organization identifier.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long OrganizationId);

    /// <summary>
    /// Gets an organization by organization name asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="OrganizationName">The organization name</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationByOrganizationNameAsync(SelectRequest request, string OrganizationName);

    /// <summary>
    /// Gets organization details by asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="OrganizationId">The organization identifier.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationDetailsAsync(SelectRequest request, long OrganizationId);

    /// <summary>
    /// Gets the organization by identifier  asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="Id">The Id.</param>
    /// <returns>the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationBySpocIdAsync(SelectRequest request, long Id);

    /// <summary>
    /// Autoes the organization asynchronous.
    /// </summary>
    /// <param name="sreq">The sreq.</param>
    /// <param name="term">The term.</param>
    /// <param name="authToken">The auth token.</param>
    /// <returns>the select response.</returns>
    Task<SelectResponse<List<Option>>> AutoOrganizationAsync(SelectRequest sreq, string term, string authToken);

    /// <summary>
    /// Gets the organizations asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns> the Organization list response. </returns>
    Task<SelectResponse<List<Organization>>> GetOrganizationAsync(SelectRequest request);

    /// <summary>
    /// Deletes the mapping contact asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="Id">The Id</param>
    /// <returns> the delete response.</returns>
    Task<ActionResponse> DeleteMappingContactAsync(ActionRequest request, long Id);

    /// <summary>
    /// Gets an organization by version guid asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="VersionGuid">The version identifier.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationByGuidAsync(SelectRequest request, string VersionGuid);

    /// <summary>
    /// Gets the organization by identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="OrganizationId">The organization identifier.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationByIdAsync(SelectRequest request, long OrganizationId);

    /// <summary>
    /// Gets the manager by employee identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="EmployeeId">The employee identifier</param>
    /// <returns> the manager list response. </returns>
    Task<SelectResponse<List<Manager>>> GetManagersByEmployeeIdAsync(SelectRequest request, long EmployeeId);

    /// <summary>
    /// Gets the organization by lead identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="LeadId">The lead identifier.</param>
    /// <returns> the lead organization response. </returns>
    Task<SelectResponse<LeadOrganization>> GetOrganizationByLeadIdAsync(SelectRequest request, long LeadId);

    /// <summary>
    /// Gets the manager by lob asynchronous.
    /// </summary>
    /// <param name="srequest">The select request</param>
    /// <param name="LobId">The lob identifier.</param>
    /// <returns>the Manager List Response </returns>
    Task<SelectResponse<List<Manager>>> GetManagerByLobAsync(SelectRequest srequest, long LobId);

    /// <summary>
    /// Gets a manager by identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="Id">The Id</param>
    /// <returns>the manager response. </returns>
    Task<SelectResponse<Manager>> GetManagerByIdAsync(SelectRequest request, long Id);

    /// <summary>
    /// Saves the manager asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The obj.</param>
    /// <returns> the manager response. </returns>
    Task<ActionResponse<Manager>> SaveManagerAsync(ActionRequest request, Requests.Manager obj);

    /// <summary>
    /// Changes the managers asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The object.</param>
    /// <returns>the manager response.</returns>
    Task<ActionResponse<Manager>> ChangeManagersAsync(ActionRequest request, Requests.Manager obj);

    /// <summary>
    /// Changes the organization manager asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The object.</param>
    /// <returns>the manager response.</returns>
    Task<ActionResponse<Manager>> ChangeOrganizationManagerAsync(ActionRequest request, Requests.Manager obj);

    /// <summary>
    /// Gets the contact deatils asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="ContactId">The contact identifier.</param>
    /// <returns>the Select Response</returns>
    Task<SelectResponse> GetContactDeatilsAsync(SelectRequest request, long ContactId);

    /// <summary>
    /// Checks whether the customer is industrial or company based transaction.
    /// </summary>
    /// <param name="srequest">The response request.</param>
    /// <param name="ContactId">The identifier.</param>
    /// <returns>true if industrial else false.</returns>
    Task<bool> IsCustomerisIndustrialAsync(SelectRequest srequest, long ContactId);

    /// <summary>
    /// Gets an organization by assigned tenant identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="AssignedTenantId">The assigned tenant identifier.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationByAssignedTenantIdAsync(SelectRequest request, long AssignedTenantId);

    /// <summary>
    /// Organization by Remote Service.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="RemoteId">The RemoteId.</param>
    /// <returns> the organization response. </returns>
    Task<SelectResponse<Organization>> GetOrganizationByRemoteIdAsync(SelectRequest request, string RemoteId);

    #region "Get City,District, State,Country"
    /// <summary>
    /// Gets the states auto complete asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="term">The Search Term.</param>
    /// <param name="authtoken">The auth token.</param>
    /// <returns>the States response. </returns>
    Task<SelectResponse<List<Option>>> GetStatesAutoCompleteAsync(SelectRequest request, string term, string authtoken);

    /// <summary>
    /// Gets the districts auto complete asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="StateId">The state identifier.</param>
    /// <param name="term">The term.</param>
    /// <param name="authtoken">The authentication token.</param>
    /// <returns>the districts response. </returns>
    Task<SelectResponse<List<Option>>> GetDistrictsAutoCompleteAsync(SelectRequest request, string StateId, string term, string authtoken);

    /// <summary>
    /// Gets the segments auto complete asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="term">The term.</param>
    /// <param name="authtoken">The auth token.</param>
    /// <returns>the segment response. </returns>
    Task<SelectResponse<List<Option>>> GetSegmentsAutoCompleteAsync(SelectRequest request, string term, string authtoken);

    /// <summary>
    /// Gets the conversion rate by organization identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="OrganizationId">The organization identifier.</param>
    /// <returns>the data table. </returns>
    Task<System.Data.DataTable> GetConversionRateByOrganizationAsync(SelectRequest request, long OrganizationId);

    /// <summary>
    /// Gets the currency conversion by organization asynchronous.
    /// </summary>
    /// <param name="srequest">The select request</param>
    /// <param name="OrganizationId">The organization identifier.</param>
    /// <returns>the currency conversion response. </returns>
    Task<SelectResponse<Unibase.Platform.Currencies.Infos.CurrencyConversion>> GetCurrencyConversionByOrganizationAsync(SelectRequest srequest, long OrganizationId);
    #endregion

    /// <summary>
    ///  Gets the Organization Name by searching ContactName.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="ContactName">Name of the contact.</param>
    /// <returns> the organization names.</returns>
    Task<System.Data.DataTable> GetOrgNameAsync(SelectRequest request, string ContactName);
    /// <summary>
    /// Unlocks the organization identified by its global CIN code rather than by its numeric
    /// identifier. Unlike the other members here, the name carries no Async suffix, although the
    /// call still returns a task and must be awaited. The response carries the organization, so a
    /// caller can read its state after the unlock without a second lookup. The request is an action
    /// request, so the call is meant to change stored data rather than only read it, and a caller
    /// should treat it like the other save and change operations on this interface when deciding
    /// whether to retry after a failure.
    /// </summary>
    Task<ActionResponse<Organization>> UnLockOrganization(ActionRequest request, string GlobalCIN);
}
