/*
 * Updates an existing estimate's header totals and line items, then returns the reloaded estimate
 * with a message chosen by its type. When a source name and reference number are given, the
 * estimate id is first resolved from the estimate number. Header tax and total amounts are written
 * before the items are checked. Each item must already be stored, since it is rebuilt from request
 * prices plus stored packing, tax group and description, and then saved as one list through
 * SaveEstimateItemsAsync.
 */
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Requests;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Managers;


namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {
		public async Task<ActionResponse<Infos.Estimate>> SaveEstimateAsync(ActionRequest request, Requests.Estimate obj)
        {
			bool IsValidation = true;
			bool WithoutIsActive = true;
			var req = SelectRequest.FromRequest(request);
			if (string.IsNullOrEmpty(obj.SourceName))
			{
				IsValidation = false;
				WithoutIsActive = false;
			}
			if (!string.IsNullOrEmpty(obj.SourceName))
			{
				// With both SourceName and RefNo present, a stored match on EstimateNo supplies
				// the id. No match sets it to 0, which skips the header update below and passes 0
				// as every item's estimate id.
				if (!string.IsNullOrEmpty(obj.RefNo))
				{
					var Exist_Estimate = await GetEstimateAsync(req, obj.EstimateNo);
					if (Exist_Estimate.Result != null)
						obj.EstimateId = Exist_Estimate.Result.EstimateId;
					else
						obj.EstimateId = 0;
				}
			}
			
			Requests.Estimate entity = new Requests.Estimate();
            if (obj.EstimateId != 0)
            {
                // The row is addressed by its identity key estimateid as an existing, audited
                // record, and only the columns placed in pairs are written.
                EntityOptions entityOptions = new EntityOptions() { IsIdentity = true, IsNewEntity = false, TableName = "GalmelioTransact_Estimates", PkColumn = "estimateid", IsExcludeFromAudit = false, Id = obj.EstimateId };
                dynamic pairs = new Dictionary<string, object>();
                var existingEstimate = await GetEstimateAsync(req, obj.EstimateId);
                // Only total and tax amounts change on the header here; no other field of obj is
                // written.
                pairs.Add("totalamount", obj.TotalAmount);
                pairs.Add("taxamount", obj.TaxAmount);
                
                var response = await _repository.SaveAsync(request, entityOptions, pairs);
            }
          
            List<Requests.EstimateItem> estimateModelList = null;
            if (obj.EstimateItems != null)
            {
                estimateModelList = new List<Requests.EstimateItem>();
                // Items are looked up one at a time, after the header totals have already been
                // saved.
                foreach (var child in obj.EstimateItems)
                {
					// Each incoming item must already exist, because packing, tax group and
					// description are copied from the stored row and never from the request. One
					// that does not is refused as an error in the items.
					var Exist_EstimateItem = await GetEstimateItemAsync(req, child.EstimateItemId);
					if (Exist_EstimateItem.Result == null)
						return ActionResponse<Infos.Estimate>.CreateErrorResponse("1", "Eror in Items.");
					// Prices, quantity and totals come from the request. EstimateId comes from obj
					// rather than from the stored item, so every row is tied to the estimate
					// resolved above.
					var estimateModel = new Requests.EstimateItem()
                    {
                        UnitPrice = child.UnitPrice,
                        DiscountValue = child.DiscountValue,
                        DiscountPercent = child.DiscountPercent,
                        ExpectedPrice = child.ExpectedPrice,
                        Quantity = child.Quantity,
                        RowTotal = child.RowTotal,
                        TaxTotal = child.TaxTotal,
                        EstimateItemId=child.EstimateItemId,
                        EstimateId = obj.EstimateId,
                        PackCount= Exist_EstimateItem.Result.PackCount,
						PackSize = Exist_EstimateItem.Result.PackSize,
						Packs = Exist_EstimateItem.Result.Packs,
						Pieces = Exist_EstimateItem.Result.Pieces,
						TaxGroupId = Exist_EstimateItem.Result.TaxGroupId,
						Description = Exist_EstimateItem.Result.Description

					};
                    estimateModelList.Add(estimateModel);
                }
            }
            entity.HideBoMItems = obj.HideBoMItems; 
			// A null EstimateItems leaves estimateModelList null, and it is passed as such.
			var item_response = await SaveEstimateItemsAsync(request, estimateModelList, false, obj.EstimateId);
           
          
            // The estimate is reloaded after both saves so the response carries the stored state,
            // and its EstimateTypeId picks the message.
            var responseFinal=await GetEstimateAsync(req, obj.EstimateId);

			if (item_response.Status == ResponseStatus.Success)
			{
				// Type 8 gets the purchase estimate message, 12 the sales contract one and 13 the
				// purchase contract one. Any other type, such as 5, falls to the quotation
				// message.
				if (responseFinal.Result.EstimateTypeId == 8)
				{
					return ActionResponse<Infos.Estimate>.CreateSuccessResponse("purchase Estimate Updated successfully", responseFinal.Result);	
				}
				else if (responseFinal.Result.EstimateTypeId == 12)
				{
					return ActionResponse<Infos.Estimate>.CreateSuccessResponse("Sales Contract Updated successfully", responseFinal.Result);
				}
				else if (responseFinal.Result.EstimateTypeId == 13)
				{
					return ActionResponse<Infos.Estimate>.CreateSuccessResponse("purchase Contract Updated successfully", responseFinal.Result);
				}
				else
				{
					return ActionResponse<Infos.Estimate>.CreateSuccessResponse("Quotation Updated successfully", responseFinal.Result);
				}
			}
			else
			{
				// A failed item save returns the same code and text as a missing item, so callers
				// cannot tell the two apart.
				return ActionResponse<Infos.Estimate>.CreateErrorResponse("1", "Eror in Items.");
			}
		}
    }
}
