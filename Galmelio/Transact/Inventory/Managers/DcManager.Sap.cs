using System;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using BatchModel = Galmelio.Transact.Invoices.Infos.Batch;
using MRP = Galmelio.Transact.PriceLists.Infos.MRP;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// The lookups of the ERP (SAP) stock import (DcManager.ItemAvailability.cs): item by name, MRP by item and
    /// manufacturing date, batch by item and batch number, branch by its short code.
    /// </summary>
    internal partial class DcManager
    {
        public async Task<SelectResponse<Item>> GetItemItemByNameAsync(SelectRequest request, string ItemName)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Item.Property.ItemName.ToString(), ItemName);
            request.Filter(exp);
            return await GetSingleAsync<Item>(request);
        }

        /// <summary>The item's MRP in force on the manufacturing date (the latest one from before it).</summary>
        public async Task<SelectResponse<MRP>> GetMrpByItemIdAsync(SelectRequest request, long ItemId, DateTime ManufacturingDate)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(MRP.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Le(MRP.Property.FromDate.ToString(), ManufacturingDate);
            request.Filter(exp);
            SortList sort = new SortList();
            sort.Add(new Sort(MRP.Property.FromDate.ToString(), SortOrder.Descending));
            request.SortBy(sort);
            return await GetSingleAsync<MRP>(request);
        }

        public async Task<SelectResponse<BatchModel>> GetBatchByItemIdAsync(SelectRequest request, long ItemId, string BatchNo)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(BatchModel.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(BatchModel.Property.BatchNo.ToString(), BatchNo);
            request.Filter(exp);
            return await GetSingleAsync<BatchModel>(request);
        }

        public async Task<SelectResponse<Branch>> GetbranchesbycodeAsync(SelectRequest request, string Code)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Branch.Property.ShortCode.ToString(), Code);
            request.Filter(exp);
            return await GetSingleAsync<Branch>(request);
        }
    }
}
