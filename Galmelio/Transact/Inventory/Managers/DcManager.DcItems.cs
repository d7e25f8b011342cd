using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager, IManager
    {

        /// <summary>
        /// Looks up the order first, because the order's type decides the filter. For order types 5
        /// and 6, the caller's filter is replaced by a DcTypeId and OrderId match. For every other
        /// type, OrderId is added to the caller's filter and DcTypeId is ignored. The order lookup
        /// gets the same request object that is filtered and queried afterwards.
        /// </summary>
        public async Task<SelectResponse<List<DcItemSummary>>> GetItemsSummaryAsync(SelectRequest request, long Id, long DcTypeId)
        {
            // The order manager is resolved from the dependency container on each call rather than
            // held in a field.
            var _orderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
            var orderinfo = await _orderManager.GetOrderAsync(request, Id);
     
            var whereExpList = request.Filter();
     
            if (orderinfo.Result.OrderTypeId == 5 || orderinfo.Result.OrderTypeId == 6) 
            {
                whereExpList = Exp.Eq(DcItemSummary.Property.DcTypeId.ToString(), DcTypeId);
                whereExpList &= Exp.Eq(DcItemSummary.Property.OrderId.ToString(), Id);
            }
            else
                whereExpList &= Exp.Eq(DcItemSummary.Property.OrderId.ToString(), Id);
            request.Filter(whereExpList);
            var infoList = await base.GetListAsync<DcItemSummary>(request);
            return infoList;
        }
      /// <summary>
      /// Sets the filter to the DcId match alone rather than adding to request.Filter(), so any
      /// filter the caller already put on the request is replaced.
      /// </summary>
      public async Task<SelectResponse<List<DcItem>>> GetDcItemsbydcIdAsync(SelectRequest request, long DcId)
        {


            request.Filter(Exp.Eq(DcItem.Property.DcId.ToString(), DcId));


            return await base.GetListAsync<DcItem>(request);
        }

      /// <summary>
      /// A zero id means "no constraint" for that column. For example, DcId = 12 and OrderItemId =
      /// 0 filters by DcId only, and passing both as zero leaves the caller's filter unchanged.
      /// </summary>
      public async Task<SelectResponse<List<DcItem>>> GetDcItemsAsync(SelectRequest request, long DcId, long OrderItemId)
        {
            var whereExpList = request.Filter();

            if (OrderItemId != 0)
                whereExpList &= Exp.Eq(DcItem.Property.OrderItemId.ToString(), OrderItemId);


            if (DcId != 0)
                whereExpList &= Exp.Eq(DcItem.Property.DcId.ToString(), DcId);

            request.Filter(whereExpList);

            return await base.GetListAsync<DcItem>(request);
        }
        /// <summary>
        /// Unlike the three-argument overload, this one always constrains OrderItemId, DcId and
        /// MrpId, even when they are zero. Only ItemId is skipped when it is zero. It returns one
        /// row through GetSingleAsync instead of a list.
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "Dc", ApiName = "getdcitems",
            MethodName = "getdcitems", Description = "GetDCItemsByItemandDcId", UniqueName = "unibase_transact_getdcitemsbyorderitemidanddcid",
            ParamName1 = "dcid", ParamName2 = "orderitemid", ParamName3 = "itemid")]
        public async Task<SelectResponse<DcItem>> GetDcItemsAsync(SelectRequest request, long DcId, long OrderItemId, long ItemId, long MrpId)
        {
            var whereExpList = request.Filter();
            whereExpList &= Exp.Eq(DcItem.Property.OrderItemId.ToString(), OrderItemId);

            whereExpList &= Exp.Eq(DcItem.Property.DcId.ToString(), DcId);

            if (ItemId != 0)
                whereExpList &= Exp.Eq(DcItem.Property.ItemId.ToString(), ItemId);

            whereExpList &= Exp.Eq(DcItem.Property.MrpId.ToString(), MrpId);

            request.Filter(whereExpList);

            return await base.GetSingleAsync<DcItem>(request);
        }
        /// <summary>
        /// ItemId is always matched, while DcId is added only when it is non-zero, so DcId = 0
        /// searches across all DCs for the item. A single row is returned.
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "Dc", ApiName = "getdcitemsbyitemid",
            MethodName = "getdcitemsbyitemidanddcid", Description = "GetDCItemsByItemandDcId", UniqueName = "unibase_transact_getdcitemsbyitemidanddcid",
            ParamName1 = "itemid", ParamName2 = "dcid")]
        public async Task<SelectResponse<DcItem>> GetDCItemsByItemandDcIdAsync(SelectRequest request, long ItemId, long DcId)
        {
            var whereExpList = request.Filter();

            whereExpList &= Exp.Eq(DcItem.Property.ItemId.ToString(), ItemId);

            if (DcId != 0)
                whereExpList &= Exp.Eq(DcItem.Property.DcId.ToString(), DcId);

            request.Filter(whereExpList);

            return await base.GetSingleAsync<DcItem>(request);
        }

        /// <summary>
        /// Both ItemId and DcId are always matched. Each row is copied into a fresh DcItem, so only
        /// the properties listed in the initializer carry values and any other DcItem property
        /// keeps its default.
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "Dc", ApiName = "getdcitemsbyitemid",
           MethodName = "getdcitemsbyitemid", Description = "getdcitemsbyitemidforitemdetailswidget", UniqueName = "unibase_transact_getdcitemsbyitemid",
           ParamName1 = "dcid", ParamName2 = "itemid")]
        public async Task<SelectResponse<List<DcItem>>> GetDCItemsByItemAsync(SelectRequest request, long DcId, long ItemId)
        {
            var model = new List<DcItem>();

            var whereExpList = request.Filter();

            whereExpList &= Exp.Eq(DcItem.Property.ItemId.ToString(), ItemId);

            whereExpList &= Exp.Eq(DcItem.Property.DcId.ToString(), DcId);

            request.Filter(whereExpList);

            var info = await base.GetListAsync<DcItem>(request);

            // Iterates info.Result directly. The copies keep the order in which GetListAsync
            // returned the rows.
            foreach (var dcitem in info.Result)
            {
                var response = new DcItem
                {
                    DcItemId = dcitem.DcItemId,
                    ItemId = dcitem.ItemId,
                    ItemName = dcitem.ItemName,
                    DCItemStatusId = dcitem.DCItemStatusId,
                    OrderItemId = dcitem.OrderItemId,
                    In_Quantity = dcitem.In_Quantity,
                    Out_Quantity = dcitem.Out_Quantity,
                    In_DeliveredQty = dcitem.In_DeliveredQty,
                    Out_DeliveredQty = dcitem.Out_DeliveredQty,
                    Out_DamagedQty = dcitem.Out_DamagedQty,
                    In_DamagedQty = dcitem.In_DamagedQty,
                    DcId = dcitem.DcId,
                    PackSize = dcitem.PackSize,
                    PackCount = dcitem.PackCount,
                    Mrp = dcitem.Mrp,
                    MrpId = dcitem.MrpId,
                    Pieces = dcitem.Pieces,
                    BatchNo = dcitem.BatchNo,
                    Packs = dcitem.Packs,
                    BatchId = dcitem.BatchId,
                    Sku = dcitem.Sku,
                    DamagedQty = dcitem.DamagedQty,
                    Quantity = dcitem.Quantity,
                    DeliveredQty = dcitem.DeliveredQty
                };

                model.Add(response);
            }

            // Only Result is filled in, so any other data on the SelectResponse returned by
            // GetListAsync is not passed back to the caller.
            var dcitemlist = new SelectResponse<List<DcItem>>
            {
                Result = model
            };

            return dcitemlist;
        }

        /// <summary>
        /// Builds a fresh expression from ParentId and ItemId instead of starting from
        /// request.Filter(), so the caller's existing filter is replaced. A single matching row is
        /// returned.
        /// </summary>
        public async Task<SelectResponse<DcItem>> GetDcItemByParentIdAndItemIdAsync(SelectRequest request, long ParentId, long ItemId)
        {
            var whereExpList = Exp.Eq(DcItem.Property.ParentId.ToString(), ParentId);
            whereExpList &= Exp.Eq(DcItem.Property.ItemId.ToString(), ItemId);
            request.Filter(whereExpList);

            return await GetSingleAsync<DcItem>(request);
        }
        
    }

}
