/*
 * Builds autocomplete option lists for invoice entry from two sources: challan items not yet fully
 * invoiced, plus service-type items, and return items of an existing invoice. Both public methods
 * fold an optional search term into the request filter before fetching. The pending-challan path
 * delegates to GetNonInvoicedDcItemsAsync, which reads that same filter, then clears it on the
 * caller's request. Ids already chosen arrive as a comma-separated string and are excluded. Each
 * option's value packs two ids as "first:ItemId".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.Managers;

internal partial class InvoiceManager : BaseManager, IInvoiceManager
{
    /// <summary>
    /// An empty term or the literal text undefined adds nothing; otherwise name-or-SKU matching is
    /// ANDed onto the request's existing filter, which the helper then applies to both its item
    /// queries.
    /// </summary>
    [SelectMethod(PackageName = "galmelio", AppName = "transact", ModuleName = "invoices", MethodName = "autodcitemforinvoice", UniqueName = "galmelio_transact_invoices_autodcitemforinvoice", ApiName = "AutoDcItemforInvoice", Description = "AutoDcItemforInvoice", ParamName1 = "dcid", ParamName2 = "itemids", ParamName3 = "term", ParamName4 = "authtoken")]
    public async Task<SelectResponse<List<Option>>> AutoPendingDcItemsForInvoiceAsync(SelectRequest srequest, long dcid, string itemids, string term, string authtoken)
    {
        var filter = srequest.Filter();
        if (!string.IsNullOrEmpty(term) && term != "undefined")
            filter &= Exp.Or(Exp.Like(OrderItem.Property.ItemName.ToString(), term), Exp.Like(OrderItem.Property.SKU.ToString(), term));
        srequest.Filter(filter);
        var ordItems = await GetNonInvoicedDcItemsAsync(srequest, dcid, itemids);


        List<Option> options = new List<Option>();
        // The value is "DcItemId:ItemId", e.g. "15:42"; service rows from the helper are built
        // without a DcItemId, so the part before the colon is that property's default.
        if (ordItems.Result.Count() > 0)
            options = ordItems.Result.Select(obj => new Option(obj.ItemName, obj.Sku + " - " + obj.ItemName, obj.DcItemId.ToString() + ":" + obj.ItemId.ToString())).ToList();
        else
        {
        }

        // When nothing matches, this returns a response holding an empty list, whereas the
        // return-items method below returns null.
        return new SelectResponse<List<Option>>() { Result = options };
    }

    [SelectMethod(PackageName = "galmelio", AppName = "transact", ModuleName = "invoices", MethodName = "autopendingreturnitemforinvoice", UniqueName = "galmelio_transact_invoices_autopendingreturnitemforinvoice", ApiName = "AutoReturnItemforInvoice", Description = "AutoReturnItemforInvoice", ParamName1 = "invoiceid", ParamName2 = "itemids", ParamName3 = "term", ParamName4 = "authtoken")]
    public async Task<SelectResponse<List<Option>>> AutoPendingReturnItemsForInvoiceAsync(SelectRequest srequest, long invoiceid, string itemids, string term, string authtoken)
    {
        var filter = srequest.Filter();
        if (!string.IsNullOrEmpty(term) && term != "undefined")
            filter &= Exp.Or(Exp.Like(InvoiceItem.Property.ItemName.ToString(), term), Exp.Like(InvoiceItem.Property.SKU.ToString(), term));
        srequest.Filter(filter);
        IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
        var returnItemslist = await manager.GetReturnItemsAsync(srequest, invoiceid);

        List<InvoiceItem> Items = new List<InvoiceItem>();
        // Splitting "3,,7," gives ["3","7"] because empty entries are dropped; here the ids are
        // compared with ItemId as text, while the challan helper compares them with DcItemId.
        string[] ids = itemids.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        List<InvoiceItem> noninvoicedList = returnItemslist.Result.ToList();
        if (ids.Length > 0)
        {
            Items = noninvoicedList.Where(x => !ids.Contains(x.ItemId.ToString())).ToList();
        }
        else
            Items = noninvoicedList;

        List<Option> options = new List<Option>();
        // The value is "InvoiceItemId:ItemId".
        if (Items.Count() > 0)
            options = Items.Select(obj => new Option(obj.ItemName, obj.SKU + " - " + obj.ItemName, obj.InvoiceItemId.ToString() + ":" + obj.ItemId.ToString())).ToList();
        else
        {
            // Callers get null rather than an empty response when no return items remain.
            return null;
        }

        return new SelectResponse<List<Option>>() { Result = options };
    }

    public async Task<SelectResponse<List<DcItem>>> GetNonInvoicedDcItemsAsync(SelectRequest srequest, long DcId, string ItemIds)
    {

        var itmManager = DependencyConfig.Resolve<IItemManager>();
        var dcManager = DependencyConfig.Resolve<IDcManager>();
        // The filter is saved first and then removed from srequest so the header lookup goes by id
        // alone; the caller's request stays without it afterwards.
        var srequestdcItem = srequest.Filter();
        srequest.Filter(null);
        var dcinfo = await dcManager.GetDcAsync(srequest, DcId);
        List<int> li = new List<int>();
        // Service items are fetched by inventory type, not from the challan, still narrowed by the
        // caller's term filter.
        li.Add((int)Inventory.Enums.InventoryType.Service);
        var serexp = srequestdcItem;
        serexp &= Exp.In(Inventory.Infos.Item.Property.InventoryTypeId.ToString(), li);
        // Without a found header the service query is not limited to a LobId.
        if (dcinfo.Result != null)
            serexp &= Exp.Eq(Inventory.Infos.Item.Property.LobId.ToString(), dcinfo.Result.LobId);

        // The new request copies only Identity from srequest.
        SelectRequest request = new SelectRequest() { Identity = srequest.Identity };
        request.Filter(serexp);
        var serviceitems = await itmManager.GetItemsAsync(request);

        var filter = srequestdcItem & Exp.Eq(Inventory.Infos.DcItem.Property.DcId.ToString(), DcId);
        SelectRequest selrequest = new SelectRequest() { Identity = srequest.Identity };
        selrequest.Filter(filter);
        var itemList = await dcManager.GetDcItembydcIdAsync(selrequest, DcId);

        var noninvoicedList = new List<Inventory.Infos.DcItem>();

        // If the header is not found the list stays empty, so only service items are returned.
        if (dcinfo.Result != null)
        {
            // Type 2 compares outgoing quantity with invoiced quantity, any other type incoming
            // quantity; Out 10 and Invoiced 4 keeps the row, Out 4 and Invoiced 4 drops it.
            if (dcinfo.Result.DcTypeId == 2)
                noninvoicedList = itemList.Result.Where(x => x.Out_Quantity > x.InvoicedQty).ToList();
            else
                noninvoicedList = itemList.Result.Where(x => x.In_Quantity > x.InvoicedQty).ToList();
        }

        List<Inventory.Infos.DcItem> Items = new List<Inventory.Infos.DcItem>();
        string[] ids = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        if (ids.Length > 0)
        {
            Items = noninvoicedList.Where(x => !ids.Contains(x.DcItemId.ToString())).ToList();
        }
        else
            Items = noninvoicedList;

        List<Inventory.Infos.DcItem> results = new List<Inventory.Infos.DcItem>();
        // One row per DcItemId, taking ItemId, name and SKU from its first entry; quantities are
        // not carried into the result.
        var temp = Items.GroupBy(p => p.DcItemId, (key, g) => new { DCItemId = key, ItemId = g.Select(x => x.ItemId).FirstOrDefault(), ItemName = g.Select(x => x.ItemName).FirstOrDefault(), SKU = g.Select(x => x.Sku).FirstOrDefault() });
        foreach (var item in temp)
        {
            Inventory.Infos.DcItem x = new Inventory.Infos.DcItem() { ItemId = item.ItemId, DcItemId = item.DCItemId, ItemName = item.ItemName, Sku = item.SKU };
            results.Add(x);
        }

        // Service items are appended after challan rows and are not checked against the excluded
        // ids.
        if (serviceitems.Result.Count > 0)
        {
            foreach (var item in serviceitems.Result)
            {
                results.Add(new Inventory.Infos.DcItem { ItemId = item.ItemId, ItemName = item.ItemName, PackSize = Convert.ToInt32(item.PackSize), PackCount = Convert.ToInt32(item.PackCount), LobId = item.LobId, Sku = item.SKU, TariffNo = item.TariffNo });
            }
        }

        return new SelectResponse<List<Inventory.Infos.DcItem>>() { Result = results };
    }
}
