/*
 * Declares async city lookups: term-based option lists for cities and for districts, each carrying
 * a SelectRequest and an auth token, and a single city fetched by id.
 */
#pragma warning disable
using Galmelio.CRM.Cities.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Cities.Managers
{
    public interface ICityManager : IManager
    {
        Task<SelectResponse<List<Option>>> CityAutoTextAsync(SelectRequest sreq, string term,string authToken);
        Task<SelectResponse<List<Option>>> DistrictAutoTextAsync(SelectRequest sreq, string term,string authToken);
        /// <summary>
        /// The full name is needed because inside this namespace a bare Cities resolves to the
        /// Galmelio.CRM.Cities namespace.
        /// </summary>
        Task<SelectResponse<Galmelio.CRM.Cities.Infos.Cities>> GetCityByIdAsync(SelectRequest request, Int64 CityId);
    }
}
