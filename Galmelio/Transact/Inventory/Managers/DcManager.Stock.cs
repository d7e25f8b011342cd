/*
 * Gives DcManager its challan stock reads, the challan-stock link save, line delete, GRN creation
 * from an outward challan, status recalculation and challan print. Most reads AND their own
 * conditions onto the filter already on the incoming SelectRequest, so a caller's filter narrows
 * them further; the two single-id stock reads replace it instead. Writes mix repository saves with
 * raw SQL run through ExecuteAsync on the same ActionRequest, so they share whatever transaction
 * that request carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// The IDcManager members that no other part of DcManager holds: stock and challan-stock reads,
    /// the challan-stock link save, the GRN saved from an outward challan, line delete, and the
    /// challan print.
    /// </summary>
    internal partial class DcManager
    {
        /// <summary>
        /// Renders the challan through a print template, its item row once a line of the challan;
        /// a template id of 0 uses the challan's own.
        /// </summary>
        public async Task<SelectResponse<PrintTemplate>> GetDcHtmlAsync(SelectRequest srequest, long DcId, long TemplateId)
        {
            var TemplateManager = DependencyConfig.Resolve<ITemplateManager>();
            // The challan is loaded first because a missing challan must stop the render and, for
            // TemplateId 0, its own TemplateId is needed before the template lookup.
            var dcinfo = await GetDcAsync(srequest, DcId);
            if (dcinfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Dc Not Found");
            }
            // Example: challan 42 with TemplateId 0 prints with the template stored on challan 42;
            // any non-zero id overrides it.
            if (TemplateId == 0)
            {
                TemplateId = dcinfo.Result.TemplateId;
            }
            var sql = new Dc().PrintQuery().Where("dc.dcid", DcId);
            var dt = await GetDataTableAsync(srequest, sql);
            var templateinfo = await TemplateManager.GetTemplateAsync(srequest, TemplateId);
            if (templateinfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template Not Found");
            }
            var helper = new Unibase.Platform.Templates.Helpers.TemplateHelper(DependencyConfig.Resolve<IDbContext>());
            // Lines are read by dcid and ordered by dcitemid, so item rows print in that order.
            var lines = await GetDataTableAsync(srequest, new DcItem().GetQuery(srequest).Where("galmeliotransact_dcitems.dcid", DcId).OrderBy("galmeliotransact_dcitems.dcitemid"));
            // The stored template is URL-decoded, then its item rows are filled from lines before
            // the header pass, so the header pass works on text whose rows are already expanded.
            var templateText = await PrintItemRows.FillAsync(srequest, helper, System.Web.HttpUtility.UrlDecode(templateinfo.Result.TemplateText), lines);
            // If the header query returns no row, the text is returned with only its item rows
            // filled and no header pass.
            var template = dt.Rows.Count > 0 ? await helper.GetTemplatedTextAsync(srequest, templateText, new Dictionary<string, string>(), dt.Rows[0]) : templateText;
            return SelectResponse<PrintTemplate>.CreateSuccessResponse("Dc Html", new PrintTemplate { PrintHTML = template });
        }

        /// <summary>
        /// LOB, branch and challan type must all match, and they are AND-ed onto any filter already
        /// on srequest.
        /// </summary>
        public async Task<SelectResponse<OrderSettings>> GetOrderSettingbyDcTypeAsync(SelectRequest srequest, long LobId, long BranchId, int DcType)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(OrderSettings.Property.LobId.ToString(), LobId);
            exp &= Exp.Eq(OrderSettings.Property.BranchId.ToString(), BranchId);
            exp &= Exp.Eq(OrderSettings.Property.DcType.ToString(), DcType);
            srequest.Filter(exp);
            return await GetSingleAsync<OrderSettings>(srequest);
        }

        /// <summary>
        /// Saves the goods receipt (type 1) of an outward challan: the header refers to the
        /// challan, then the given lines are saved under it; a stage id other than 0 is set on it.
        /// </summary>
        public async Task<ActionResponse<Dc>> SaveGRNAsync(ActionRequest request, Dc Dcinfo, List<Requests.DcItem> DcItemReq, long SeriesId, long FormId, long StageId)
        {
            // The transaction may join one already open on request; StartedLocal is true only when
            // this method opened it, and every commit and rollback below is gated on it so an
            // outer owner keeps control.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // The GRN copies the outward challan's order, LOB, parties and all four addresses,
                // points back to it through OldDcId, and is dated now in UTC and flagged as a
                // stock transfer.
                var grn = new Requests.Dc
                {
                    DcTypeId = 1,
                    DcDate = DateTime.UtcNow,
                    SeriesId = SeriesId,
                    OrderId = Dcinfo.OrderId,
                    LobId = Dcinfo.LobId,
                    OldDcId = Dcinfo.DcId,
                    OrganizationId = Dcinfo.OrganizationId,
                    OrgContactId = Dcinfo.OrgContactId,
                    CompanyId = Dcinfo.CompanyId,
                    ShipFromAddressId = Dcinfo.ShipFromAddressId,
                    ShipToAddressId = Dcinfo.ShipToAddressId,
                    BillFromAddressId = Dcinfo.BillFromAddressId,
                    BillToAddressId = Dcinfo.BillToAddressId,
                    IsStockTransfer = true,
                };
                var dcresult = await SaveDcAsync(request, grn);
                if (dcresult.Status != ResponseStatus.Success || dcresult.Result == null)
                {
                    // A failed header save returns SaveDcAsync's own response unchanged, so its
                    // message reaches the caller.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return dcresult;
                }
                // refdcid is set by a direct UPDATE after the save, so the GRN refers to the
                // outward challan by refdcid as well as by OldDcId.
                var refparameters = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("refdcid", Dcinfo.DcId), new Unibase.Data.Parameter("dcid", dcresult.Result.DcId) };
                await ExecuteAsync(request, "UPDATE galmeliotransact_dcs SET refdcid = @refdcid WHERE dcid = @dcid", refparameters);
                // The caller's line requests are changed in place: DcItemId 0 makes each save as a
                // new line under the GRN, and BranchId is taken from the outward challan's
                // ShipToAddressId. DcItemReq must not be null, since it is iterated without a
                // check.
                foreach (var item in DcItemReq)
                {
                    item.DcItemId = 0;
                    item.DcId = dcresult.Result.DcId;
                    item.DcTypeId = 1;
                    item.LobId = Dcinfo.LobId;
                    item.BranchId = Dcinfo.ShipToAddressId;
                }
                // All lines are saved in one call; on failure the header saved above is rolled
                // back with them when this method owns the transaction.
                var itemresult = await SaveDcItemAsync(request, DcItemReq);
                if (itemresult.Status != ResponseStatus.Success)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Dc>.CreateErrorResponse("1", itemresult.Message);
                }
                // A StageId of 0 leaves the GRN's stage column and workflow status untouched.
                if (StageId != 0)
                {
                    var stageparameters = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("stageid", StageId), new Unibase.Data.Parameter("dcid", dcresult.Result.DcId) };
                    // The stage column is written first, then WorkflowStatusOnDocumentSave is
                    // called with the same stage and the new challan's id.
                    await ExecuteAsync(request, "UPDATE galmeliotransact_dcs SET stageid = @stageid WHERE dcid = @dcid", stageparameters);
                    await WorkflowStatusOnDocumentSave(request, StageId, dcresult.Result.DcId);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Dc>.CreateSuccessResponse("GRN Saved Successfully", dcresult.Result);
            }
        }

        /// <summary>
        /// Deletes a challan line with its challan-stock links.
        /// </summary>
        public async Task<ActionResponse<DcItem>> DeleteDcItemAsync(ActionRequest request, long DcItemId, bool isinvoice)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The line is read first so a missing id is reported before any row is deleted, and so
            // it can be returned after deletion.
            var dciteminfo = await GetDcItemAsync(srequest, DcItemId);
            if (dciteminfo.Result == null)
            {
                return ActionResponse<DcItem>.CreateErrorResponse("1", "DcItem Not Found");
            }
            var parameters = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("dcitemid", DcItemId) };
            // Links in galmeliotransact_dcstocks that point at the line are removed before the
            // line itself, so none is left referring to a deleted line.
            await ExecuteAsync(request, "DELETE FROM galmeliotransact_dcstocks WHERE dcitemid = @dcitemid", parameters);
            var result = await _repository.DeleteAsync<DcItemEntity>(request, DcItemId);
            if (result.Status != ResponseStatus.Success)
            {
                return ActionResponse<DcItem>.CreateErrorResponse("1", result.Message);
            }
            return ActionResponse<DcItem>.CreateSuccessResponse("DcItem Deleted Successfully", dciteminfo.Result);
        }

        /// <summary>
        /// Saves the link of a stock row to a challan line; DcStockId 0 adds a link.
        /// </summary>
        public async Task<ActionResponse<DcStock>> SaveDCStockAsync(ActionRequest request, Requests.DcStock obj)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            DcStockEntity entity;
            // DcStockId 0 builds a new entity marked new, so the save inserts and the database
            // assigns DcStockId; any other value loads the stored row and marks it for update.
            if (obj.DcStockId == 0)
            {
                entity = new DcStockEntity();
                entity.__IsNewEntity = true;
            }
            else
            {
                // A non-zero DcStockId has to name an existing row, since the loaded entity is
                // written to directly.
                entity = await _repository.GetAsync<DcStockEntity>(srequest, obj.DcStockId);
                entity.__IsNewEntity = false;
            }
            // An update overwrites all four fields from the request, not only the changed ones.
            entity.DcItemId = obj.DCItemId;
            entity.StockId = obj.StockId;
            entity.ParentId = obj.ParentId;
            entity.Packs = obj.Packs;
            var result = await _repository.SaveAsync(request, entity);
            if (result.Status != ResponseStatus.Success)
            {
                return ActionResponse<DcStock>.CreateErrorResponse("1", result.Message);
            }
            // Packs is cast to int in the response, dropping any fraction: a stored 2.5 packs is
            // returned as 2.
            return ActionResponse<DcStock>.CreateSuccessResponse("DcStock Saved Successfully", new DcStock { DcStockId = result.Result.__Id, DcItemId = entity.DcItemId, StockId = entity.StockId, Packs = (int)entity.Packs });
        }

        /// <summary>
        /// The stock rows are saved and linked to their challan line as RegisterStockAsync does.
        /// </summary>
        public Task<ActionResponse<Stock>> UpdateStockAsync(ActionRequest request, List<Requests.Stock> stock) => RegisterStockAsync(request, stock);

        public async Task<SelectResponse<DcStock>> GetDcStockbydcItemIdAsync(SelectRequest request, long DcItemId, long StockId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(DcStock.Property.DcItemId.ToString(), DcItemId);
            exp &= Exp.Eq(DcStock.Property.StockId.ToString(), StockId);
            request.Filter(exp);
            return await GetSingleAsync<DcStock>(request);
        }

        public async Task<SelectResponse<List<DcStock>>> GetDcStocksbyStockIdAsync(SelectRequest request, long StockId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(DcStock.Property.StockId.ToString(), StockId);
            request.Filter(exp);
            return await GetListAsync<DcStock>(request);
        }

        /// <summary>
        /// Only rows with StockStatus Active are returned; GetStocksbyDCIdAsync below returns rows
        /// of every status.
        /// </summary>
        public async Task<SelectResponse<List<Stock>>> GetActiveStocksbyDCIdAsync(SelectRequest request, long DcId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.DcId.ToString(), DcId);
            exp &= Exp.Eq(Stock.Property.StockStatusId.ToString(), (int)Enums.StockStatus.Active);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        public async Task<SelectResponse<List<Stock>>> GetStocksbyDCIdAsync(SelectRequest request, long DcId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.DcId.ToString(), DcId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        /// <summary>
        /// The stock of a challan line: received on it (inward) or sent on it (outward).
        /// </summary>
        public async Task<SelectResponse<List<Stock>>> GetStockbyDCitemAsync(SelectRequest request, long DcItemId)
        {
            Exp exp = request.Filter();
            // The inward-or-outward OR is built first and AND-ed on as one group, so the caller's
            // conditions apply to both directions.
            exp &= Exp.Eq(Stock.Property.InwardDcItemId.ToString(), DcItemId) | Exp.Eq(Stock.Property.OutwardDcItemId.ToString(), DcItemId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        /// <summary>
        /// A DcItemId or ItemId of 0 does not narrow the search.
        /// </summary>
        public async Task<SelectResponse<Stock>> GetStockbySerialNoAsync(SelectRequest request, string SerialNo, long DcItemId, long ItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.SerialNo.ToString(), SerialNo);
            // With both ids 0 only the serial number is matched; giving the line or item narrows
            // the match when the same serial sits on more than one stock row.
            if (DcItemId != 0)
                exp &= Exp.Eq(Stock.Property.InwardDcItemId.ToString(), DcItemId) | Exp.Eq(Stock.Property.OutwardDcItemId.ToString(), DcItemId);
            if (ItemId != 0)
                exp &= Exp.Eq(Stock.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);
            return await GetSingleAsync<Stock>(request);
        }

        public async Task<SelectResponse<Stock>> GetStockbyStockIdAsync(SelectRequest request, long StockId)
        {
            // Unlike most reads here, this replaces the caller's filter instead of AND-ing onto
            // it, so the stock id alone picks the row.
            request.Filter(Exp.Eq(Stock.Property.StockId.ToString(), StockId));
            return await GetSingleAsync<Stock>(request);
        }

        public async Task<SelectResponse<Stock>> GetStockbyVersionguidAsync(SelectRequest request, string Versionguid)
        {
            request.Filter(Exp.Eq(Stock.Property.VersionGuid.ToString(), Versionguid));
            return await GetSingleAsync<Stock>(request);
        }

        /// <summary>
        /// Children of a parent stock row are matched on CurrentParentId; the two overloads below
        /// add a status or a challan line to the same filter.
        /// </summary>
        public async Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.CurrentParentId.ToString(), ParentStockId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        public async Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId, int StockStatusId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.CurrentParentId.ToString(), ParentStockId);
            exp &= Exp.Eq(Stock.Property.StockStatusId.ToString(), StockStatusId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        /// <summary>
        /// Overload choice follows the third argument's type: an int picks the status overload
        /// above, a long picks this one, so a status passed in a long variable is matched as a
        /// DcItemId.
        /// </summary>
        public async Task<SelectResponse<List<Stock>>> GetStocksbyParentStockIdAsync(SelectRequest request, long ParentStockId, long DcItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Stock.Property.CurrentParentId.ToString(), ParentStockId);
            exp &= Exp.Eq(Stock.Property.InwardDcItemId.ToString(), DcItemId) | Exp.Eq(Stock.Property.OutwardDcItemId.ToString(), DcItemId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        /// <summary>
        /// The stock of an item packed under the parent of the given serial number (its
        /// CurrentParentName).
        /// </summary>
        public async Task<SelectResponse<List<Stock>>> ScanItemSerialNosByparentNameAsync(SelectRequest request, long ItemId, long DcId, string SerialNo, long DcItemId)
        {
            Exp exp = request.Filter();
            // The serial number is compared with CurrentParentName, not SerialNo, so the rows
            // returned are those whose parent name equals it; ItemId and DcItemId of 0 drop their
            // conditions.
            exp &= Exp.Eq(Stock.Property.CurrentParentName.ToString(), SerialNo);
            if (ItemId != 0)
                exp &= Exp.Eq(Stock.Property.ItemId.ToString(), ItemId);
            if (DcItemId != 0)
                exp &= Exp.Eq(Stock.Property.InwardDcItemId.ToString(), DcItemId) | Exp.Eq(Stock.Property.OutwardDcItemId.ToString(), DcItemId);
            request.Filter(exp);
            return await GetListAsync<Stock>(request);
        }

        /// <summary>
        /// Sets the challan's status from its lines: 3 when every line is delivered, 2 when some
        /// quantity is delivered, else 1.
        /// </summary>
        public async Task<ActionResponse> _UpdateDcStatusAsync(ActionRequest request, long DcId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var items = await GetDcItembydcIdAsync(srequest, DcId);
            // Status starts at 1 and stays there when the challan has no lines or the read returns
            // none.
            int status = 1;
            if (items.Result != null && items.Result.Count > 0)
            {
                // A line with Quantity 0 never counts as fully delivered, so one such line keeps
                // the challan off 3. Example: lines of 10 delivered 10 and 5 delivered 2 give 2;
                // both complete give 3; nothing delivered gives 1.
                if (items.Result.All(x => x.DeliveredQty >= x.Quantity && x.Quantity != 0)) status = 3;
                else if (items.Result.Any(x => x.DeliveredQty != 0)) status = 2;
            }
            // The status is written unconditionally, so it can also move back, for example from 3
            // to 2 when a line's delivered quantity drops.
            var parameters = new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("dcstatusid", status), new Unibase.Data.Parameter("dcid", DcId) };
            await ExecuteAsync(request, "UPDATE galmeliotransact_dcs SET dcstatusid = @dcstatusid WHERE dcid = @dcid", parameters);
            return ActionResponse.CreateSuccessResponse("Dc Status Updated");
        }

        public async Task<SelectResponse<Logistics>> GetLogisticsByIdAsync(SelectRequest request, long LogisticId)
        {
            var exp = request.Filter();
            exp = exp & Exp.Eq(nameof(Logistics.LogisticId), LogisticId);
            request.Filter(exp);
            return await GetSingleAsync<Logistics>(request);
        }
    }
}
