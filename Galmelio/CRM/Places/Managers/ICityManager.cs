#nullable disable
namespace Galmelio.CRM.Places.Managers;

using Galmelio.CRM.Places.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

/// <summary>
/// The city manager interface.
/// </summary>
public interface ICityManager : IManager
{
    /// <summary>
    /// Gets the city options list autoly.
    /// </summary>
    /// <param name="sreq">The select request.</param>
    /// <param name="term">The term.</param>
    /// <param name="authToken">The authentication token.</param>
    /// <returns> the city list response.</returns>
    Task<SelectResponse<List<Option>>> CityAutoTextAsync(SelectRequest sreq, string term, string authToken);

    /// <summary>
    /// Gets the districts options list autoly.
    /// </summary>
    /// <param name="sreq">The select request.</param>
    /// <param name="term">The term.</param>
    /// <param name="authToken">The authentication token.</param>
    /// <returns> the district list response.</returns>
    Task<SelectResponse<List<Option>>> DistrictAutoTextAsync(SelectRequest sreq, string term, string authToken);

    /// <summary>
    /// Gets the city by identifier asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="CityId">The city identifier.</param>
    /// <returns> the City response. </returns>
    Task<SelectResponse<City>> GetCityByIdAsync(SelectRequest request, long CityId);

    /// <summary>
    /// Gets the name of the city by.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="CityName">Name of the city.</param>
    /// <returns> the City response. </returns>
    Task<SelectResponse<City>> GetCityByNameAsync(SelectRequest request, string CityName);

    /// <summary>
    /// Gets the name of the district by.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="DistrictName">Name of the district.</param>
    /// <returns> the district response. </returns>
    Task<SelectResponse<District>> GetDistrictByNameAsync(SelectRequest request, string DistrictName);


    /// <summary>
    /// Gets the state id by name.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="StateName">Name of the state.</param>
    /// <returns> the State response. </returns>
    Task<SelectResponse<State>> GetStateByNameAsync(SelectRequest request, string StateName);

    /// <summary>
    /// Gets the country id by name.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="CountryName">Name of the country.</param>
    /// <returns> the country response. </returns>
    Task<SelectResponse<Country>> GetCountryByNameAsync(SelectRequest request, string CountryName);

    /// <summary>
    /// Saves the global city asynchronous.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="obj">The Global City object.</param>
    /// <returns> the response in json format.</returns>
    Task<ActionResponse> SaveGlobalCity(ActionRequest request, Requests.City obj);
}
