using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Orders.Infos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;

namespace Galmelio.Transact.Estimates.Managers
{        
    /// <summary>
    /// Defines the Estimate manager related operations.
    /// </summary>
    public interface IEstimateManager : IManager
    {
        /// <summary>
        /// Saves or updates the multiple estimate items.
        /// </summary>
        /// <param name="request">A request parameters for saving Estimates Items.</param>
        /// <param name="items">A list of Estimates Items to be created or updated.</param>
        /// <param name="IsDirectSave">adjustment to be updated</param>
        /// <param name="EstimateId">EstimateId</param>
        /// <returns>Becomes true when the estimate is saved.</returns>
        Task<ActionResponse<List<EstimateItem>>> SaveEstimateItemsAsync(ActionRequest request, List<Galmelio.Transact.Estimates.Requests.EstimateItem> items,bool IsDirectSave,long EstimateId);

        /// <summary>
        /// Unlike SaveEstimateItemsAsync, this takes a whole Estimate request instead of an item
        /// list plus EstimateId and IsDirectSave, and its response carries a string rather than the
        /// saved items.
        /// </summary>
        Task<ActionResponse<string>> SaveEstimateItemsAsyncForApi(ActionRequest request, Galmelio.Transact.Estimates.Requests.Estimate items);

        /// <summary>
        /// Gets the estimate.
        /// </summary>
        /// <param name="request">A request parameters for getting single estimate record.</param>
        /// <param name="Id">Id property of the estimate.</param>
        /// <returns>Estimate information.</returns>
        Task<SelectResponse<Estimate>> GetEstimateAsync(SelectRequest request, long Id);
        /// <summary>
        /// Gets the estimate.
        /// </summary>
        /// <param name="request">A request parameters for getting single estimate record.</param>
        /// <param name="EstimateNo">EstimateNo property of the estimate.</param>
        /// <returns>Estimate information.</returns>
        Task<SelectResponse<Estimate>> GetEstimateAsync(SelectRequest request, string EstimateNo);
        /// <summary>
        /// Gets the estimate by reference opportunityId.
        /// </summary>
        /// <param name="request">A request parameters for getting single estimate record.</param>
        /// <param name="RefOpportunityId">Reference OportunityId property of the estimate.</param>
        /// <returns>Estimate information.</returns>
        Task<SelectResponse<Estimate>> GetEstimateByOpportunityIdAsync(SelectRequest request, long RefOpportunityId);

        /// <summary>
        /// Gets the estimate item.
        /// </summary>
        /// <param name="request">A request parameters for getting estimate item.</param>
        /// <param name="Id">Id property of the estimate item.</param>
        /// <returns>Estimate item information.</returns>
        Task<SelectResponse<EstimateItem>> GetEstimateItemAsync(SelectRequest request, long Id);

        /// <summary>
        /// Update Estimate status based on calculation
        /// </summary>
        /// <param name="request">A request parameters.</param>
        /// <param name="EstimateId">estimate's id property</param>
        /// <returns>Update successmessage</returns>
        Task<ActionResponse> _UpdateEstimateStatusOnAddedItemAsync(ActionRequest request, long EstimateId);

        /// <summary>
        /// Gets the estimate items.
        /// </summary>
        /// <param name="request">A request parameters for getting order item.</param>        
        /// <param name="EstimateId">estimate's id property</param>
        /// <returns>Estimate item information.</returns>
        Task<SelectResponse<List<EstimateItem>>> _GetEstimateItemAsync(SelectRequest request, long EstimateId);

        /// <summary>
        /// Refreshes the Estimate totals.
        /// </summary>
        /// <param name="request">A request parameters for refreshing Estimate Totals.</param>
        /// <param name="EstimateId">Unique Identifier of Estimate.</param>
        /// <param name="IsRefresh">Defines to refresh estimate totals.</param>
        /// <returns>Estimate.</returns>
        Task<ActionResponse<Estimate>> RefreshTotalsAsync(ActionRequest request, long EstimateId, bool IsRefresh);

        /// <summary>
        /// Gets the estimate item by Id.
        /// </summary>
        /// <param name="request">A request parameters for getting an estimate item.</param>
        /// <param name="EstimateId">Id property of the estimate item.</param>
        /// <returns>Estimate item information.</returns>
        Task<SelectResponse<List<EstimateItem>>> GetEstimateItembyIdAsync(SelectRequest request, long EstimateId);

        /// <summary>
        /// Get setting value based on name and list of settings 
        /// </summary>
        /// <param name="srequest">A srequest parameters to get the settings value.</param>
        /// <param name="EstimateId">EstimateId property of order.</param>
        /// <returns>settings value or empty or error.</returns>
        Task<SelectResponse<OrderSettings>> GetSettingsAsync(SelectRequest srequest, long EstimateId);

        /// <summary>
        /// Calculates the total estimate price based on Estimate Items.
        /// </summary>
        /// <param name="request">A request parameters for refreshing estimate totals.</param>
        /// <param name="obj">Estimates for calculating Total Price.</param>
        /// <returns>Calculates Estimate data.</returns>
        Task<ActionResponse<Estimate>> ManagePriceAsync(ActionRequest request, Galmelio.Transact.Estimates.Requests.Estimate obj);

        /// <summary>
        /// Gets the estimate print html.
        /// </summary>
        /// <param name="srequest">A request parameters for geting the estimate print html.</param>      
        /// <param name="EstimateId">Id of estimate.used to get estimate.</param>
        /// <param name="TemplateId">Id of the templaet.</param>
        /// <returns>estimate print html.</returns>
        Task<SelectResponse<PrintTemplate>> GetEstimateHtmlAsync(SelectRequest srequest, long EstimateId, long TemplateId);

        /// <summary>
        /// Gets the list of When Actions.
        /// </summary>        
        /// <returns>List of When Action Info.</returns>
        Task<SelectResponse<Dictionary<string, string>>> GetPermissionsAsync(SelectRequest srequest);

        /// <summary>
        /// Adjusts the estimate item.
        /// </summary>
        /// <param name="request">The request parameters to adjust an estimate item.</param>
        /// <param name="EstimateItemId">Id of the estimate item.</param>
        /// <returns>Adjusted estimate item status.</returns>
        Task<ActionResponse<EstimateItem>> AdjustEstimateItemAsync(ActionRequest request, long EstimateItemId);

        /// <summary>
        /// Gets the void estimate status.
        /// </summary>
        /// <param name="request">The request parameters to void estimate.</param>
        /// <param name="EstimateId">EstimateId property of the estimate.</param>
        /// <returns>Void estimate status.</returns>
        Task<ActionResponse<Estimate>> VoidEstimateAsync(ActionRequest request, long EstimateId);


        /// <summary>
        /// Gets the confirm or cancel Estimate status.
        /// </summary>
        /// <param name="request">The request parameters to confirm Estimate.</param>
        /// <param name="EstimateId">Id of the Estimate.</param>
        /// <returns>Estimate status on confirmed or cancelled.</returns>
        Task<ActionResponse<Estimate>> ConfirmEstimateAsync(ActionRequest request, long EstimateId);

        /// <summary>
        /// change stage on delete estimate Item count is zero.
        /// </summary>
        /// <param name="request">The request parameters to confirm Estimate.</param>
         /// <param name="EstimateId">EstimateId of the Estimate Items.</param>
         /// <param name="EstimateItemsCount">Count of Estimate Items.</param>
        /// <returns>Estimate status on confirmed or cancelled.</returns>
        Task<ActionResponse<EstimateItem>> ChangeStageOnDeleteEstimateItemAsync(ActionRequest request, long EstimateId, int EstimateItemsCount);

        /// <summary>
        /// Get an estimate item based on ParentItemId and ItemId
        /// </summary>
        /// <param name="request">request json with query to filter records</param>
        /// <param name="ParentId">ParentId to filter Estimate details</param>
        /// <param name="ItemId"> ItemId to filter Estimate details</param>
        /// <returns>returns estimate item infos model</returns>
        Task<SelectResponse<EstimateItem>> GetEstimateItemByParentIdAndItemIdAsync(SelectRequest request, long ParentId, long ItemId);

        /// <summary>
        /// Delete BOM Items based on ParentEstimateItemId
        /// </summary>
        /// <param name="request">request json with query to filter records</param>
        /// <param name="ParentEstimateItemId">delete Bom Items based on estimate item parentId</param>
        /// <returns>Delete BOM Items</returns>
        Task<ActionResponse<EstimateItem>> DeleteBoMItemsAsync(ActionRequest request, long ParentEstimateItemId);

        /// <summary>
        /// Gets an estimate item based on ParentId
        /// </summary>
        /// <param name="request">request json with query to filter records</param>
        /// <param name="ParentId">selects estimate item based on ParentId</param>
        /// <returns>returns List of Estimate Items</returns>
        Task<SelectResponse<List<EstimateItem>>> GetEstimateItemsByParentIdAsync(SelectRequest request, long ParentId);

        /// <summary>
        /// gets confirm or reject Estimate status by EstimateNumber
        /// </summary>
        /// <param name="request">request json with query to filter records</param>
        /// <param name="EstimateNo">selects estimate based on inputted Estimate number</param>
        /// <param name="BoolValue">Defines whether to confirm or cancel Estimate</param>
        /// <returns>gets confirm Estimate status</returns>
        Task<ActionResponse<Estimate>> ConfirmOrRejectEstimateAsync(ActionRequest request, string EstimateNo, int BoolValue);

        /// <summary>
        /// Gets the estimate item by estimateId and item Id.
        /// </summary>
        /// <param name="request">A request contains query parameters to query an estimate item.</param>
        /// <param name="EstimateId">Id property of the estimate.</param>
        /// <param name="ItemId"> ItemId property of the estimate item.</param>
        /// <returns>Estimate item information.</returns>
        Task<SelectResponse<EstimateItem>> GetEstimateItembyEstimateandItemAsync(SelectRequest request, long EstimateId, long ItemId);

    }
}
