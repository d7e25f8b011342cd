/*
 * Declares the asynchronous opportunity contract: look up an opportunity by id, Code, number or
 * VersionGuid, read and delete its items, save the opportunity and its items, and update its
 * status. Reads take a SelectRequest and writes an ActionRequest.
 */
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Opportunities.Requests;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Opportunity = Galmelio.Transact.Opportunities.Infos.Opportunity;
using OpportunityItem = Galmelio.Transact.Opportunities.Infos.OpportunityItem;

namespace Galmelio.Transact.Opportunities.Managers
{
    public interface IOpportunityManager : IManager
    {
        Task<ActionResponse<OpportunityItem>> DeleteopportunityItemAsync(ActionRequest request, long OpportunityItemId);
        Task<SelectResponse<Opportunity>> GetOpportunityByXomIdAsync(SelectRequest request, string Code);
        Task<SelectResponse<Opportunity>> GetOpportunityByOpportunityNoAsync(SelectRequest request, string OpportunityNo);
        Task<SelectResponse<List<OpportunityItem>>> GetOpportunityItemsAsync(SelectRequest request, long OpportunityId);
        Task<SelectResponse<OpportunityItem>> GetOpportunityItemAsync(SelectRequest request, long OpportunityItemId);
        Task<SelectResponse<Opportunity>> GetOpportunityAsync(SelectRequest request, long OpportunityId);
        /// <summary>
        /// Takes Requests items and returns the Infos items named by the aliases; the bools
        /// IsDirectSave and IsIntegration sit either side of OpportunityId, so positional argument
        /// order matters.
        /// </summary>
        Task<ActionResponse<List<OpportunityItem>>> _SaveOpportunityItemsAsync(ActionRequest request, List<Requests.OpportunityItem> obj, bool IsDirectSave, long OpportunityId, bool IsIntegration);
        Task<ActionResponse> UpdateOpportunityStatusAsync(ActionRequest request, long OpportunityId);
        Task<SelectResponse<OpportunityItem>> GetOpportunityItembyOpportunityandItemAsync(SelectRequest request, long OpportunityId, long ItemId);
        Task<SelectResponse<Opportunity>> GetOpportunityByGuidAsync(SelectRequest request, string VersionGuid);
        /// <summary>
        /// Takes a Requests.Opportunity and returns the aliased Infos Opportunity; IsMobil is a
        /// required bool with no default.
        /// </summary>
        Task<ActionResponse<Opportunity>> SaveOpportunityAsync(ActionRequest request, Requests.Opportunity obj, bool IsMobil);
    }
}
