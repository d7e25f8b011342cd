/*
 * Looks up a contact's default price code or price code rule, builds MRP autocomplete options for
 * an item, and lists an item's batches with their available quantity. Both default lookups read
 * the contact default for a spoc and LOB through the contact detail manager, then load the price
 * code or rule it points to. The MRP autocomplete narrows the item's MRPs by excluded ids and a
 * search term, then shapes the options by invoice mode, sales-return type and DC type, sometimes
 * adding a "Create MRP" entry with value "-2". The batch listing orders batches by a LIFO setting
 * and turns each batch's available MRP quantity into packs, pieces or raw quantity according to
 * the inventory apply type.
 */
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.PriceLists.Managers
{
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {

        /// <summary>
        /// Gets the contact default for the spoc and LOB and loads the price code it names. When no
        /// default exists it returns null itself, not a SelectResponse with a null Result, so
        /// callers must check the task result for null.
        /// </summary>
        public async Task<SelectResponse<PriceCode>> GetDefaultPriceCodeAsync(SelectRequest request, long spocId, long LobId)
        {
            var conDetailManager = DependencyConfig.Resolve<IContactDetailManager>();

            var cgp = await conDetailManager.GetContactDefaultAsync(request, spocId, LobId, 0);
            if (cgp.Result == null)
                return null;
            SelectResponse<PriceCode> pcInfo = await GetPriceCodeAsync(request, cgp.Result.PriceCodeId);
            return pcInfo;
        }
        public async Task<SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule>> GetDefaultPriceCodeRuleAsync(SelectRequest srequest, long spocId, long LobId)
        {
            // A new request carries over only the caller's transaction and identity. The IsPrimary
            // filter below is therefore added to this request and not to the caller's.
            var request = new SelectRequest(srequest.Transaction) { Identity = srequest.Identity };
            var conDetailManager = DependencyConfig.Resolve<IContactDetailManager>();

            // Negating an equality to 0 keeps only contact defaults whose IsPrimary is non-zero.
            request.Filter(!Exp.Eq(PriceLists.Infos.ContactDefault.Property.IsPrimary.ToString(), 0));
            var cgp = await conDetailManager.GetContactDefaultAsync(request, spocId, LobId, 0);
            if (cgp.Result == null)
                return null;
            SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule> priceCodeRuleInfo = new SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule>();
            // A manual price code with no rule (rule id 0) is returned as a rule object that
            // carries only the default's PriceCodeId, with no database lookup. In every other case
            // the rule is loaded by id, including rule id 0 when the price code is not manual.
            if (cgp.Result.PriceCodeRuleId == 0 && cgp.Result.ManualPriceCode)
            {

                Galmelio.Transact.Automation.Infos.PriceCodeRule pcInfo = new Galmelio.Transact.Automation.Infos.PriceCodeRule { PriceCodeId = cgp.Result.PriceCodeId };
                priceCodeRuleInfo = new SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule> { Result = pcInfo };
            }
            else
                priceCodeRuleInfo = await GetPriceCodeRuleAsync(request, Convert.ToInt64(cgp.Result.PriceCodeRuleId));

            return priceCodeRuleInfo;
        }
        public async Task<SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule>> GetPriceCodeRuleAsync(SelectRequest srequest, long Id)
        {
            // Sets an equality filter on PriceCodeRuleId on the passed request, so the caller's
            // request object is changed. GetSingleAsync then reads the one matching rule.
            Exp exp = Exp.Eq(Galmelio.Transact.Automation.Infos.PriceCodeRule.Property.PriceCodeRuleId.ToString(), Id);
            srequest.Filter(exp);
            SelectResponse<Galmelio.Transact.Automation.Infos.PriceCodeRule> info = await GetSingleAsync<Galmelio.Transact.Automation.Infos.PriceCodeRule>(srequest);
            return info;
        }
        [SelectMethodAttribute(ApiName = "get MrpsAutoCompletebyitemid", ParamName1 = "itemid", ParamName2 = "mrpids", ParamName3 = "invoicetype", ParamName4 = "dctype",
        ParamName5 = "branchid", ParamName6 = "isinvoice", ParamName7 = "term", ParamName8 = "authtoken",
      AppName = "transact", Description = "get Mrp autocomplete", UniqueName = "galmelio_transact_pricevalues_MrpAutoComplete", MethodName = "MrpsAutoComplete", ModuleName = "pricelists", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> MrpsAutoCompleteByItemIdAsync(SelectRequest request, long ItemId, string MrpIds, string InvoiceType, int DCtype, long BranchId, bool isinvoice, string term, string authToken)
        {
            var identity = request.Identity;
            IItemManager ItemManager = DependencyConfig.Resolve<IItemManager>();
            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();

            // MRPs are fetched for the item, DC type and branch. The item itself is loaded as
            // well, because its LobId is needed later for the availability setting.
            SelectResponse<List<MRP>> infoList = await GetMrpsAsync(request, ItemId, DCtype, BranchId);
            var iteminfo = await ItemManager.GetItemAsync(request, ItemId);
            List<MRP> Mrplist = new List<MRP>();
            if (infoList.Result != null)
            {
                if (infoList.Result.Count > 0)
                {
                    // MrpIds is a comma-separated id list. Empty entries and "0" are dropped, so
                    // "5,,0,7" gives ["5","7"], and MRPs with those ids are left out.
                    var arrIds = MrpIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                    arrIds = arrIds.Where(s => s != "0").ToArray();
                    if (arrIds.Length > 0)
                    {
                        List<MRP> Mrps = new List<MRP>();
                        Mrps = infoList.Result.Where(x => !arrIds.Contains(x.MrpId.ToString())).ToList();

                        // Term matching is a substring test on the MRP value's string form, so
                        // term "12" matches both 120.5 and 312. The literal "undefined" counts as
                        // no term.
                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                        {
                            Mrplist = Mrps.Where(y => y.Mrp.ToString().Contains(term)).ToList();
                        }
                        else
                            Mrplist = Mrps;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(term) && term != "undefined")
                        {
                            Mrplist = infoList.Result.Where(y => y.Mrp.ToString().Contains(term)).ToList();
                        }
                        else
                        {
                            Mrplist = infoList.Result;
                        }
                    }


                }
            }
            List<Option> options = new List<Option>();
            // When no MRP is left, including when the fetch returned a null Result, the else
            // branch at the end decides whether a "Create MRP" entry is offered.
            if (Mrplist.Count() > 0)
            {
                if (isinvoice)
                {
                    // Invoice sales returns only offer MRPs with a positive MrpQuantity. Each
                    // label shows the MRP with that quantity in brackets, for example "120 ( 4 )".
                    if (InvoiceType == Invoices.Enums.InvoiceType.SalesReturn.ToString())
                    {
                        List<MRP> list = new List<MRP>();

                        list = Mrplist.Where(x => x.MrpQuantity > 0).ToList();

                        if (list.Count > 0)
                        {
                            // DC type 2 lists the MRPs as they are. Other DC types filter by
                            // rounded MRP value and add the "Create MRP" entry with value "-2".
                            if (DCtype == 2)
                                options = list.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.MrpId.ToString(), obj.MrpQuantity.ToString()))).ToList();
                            else
                            {
                                list = Mrplist.Where(x => RoundHelper.AwayFromZero(request, x.Mrp) != 0).ToList();
                                options = list.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.MrpId.ToString(), obj.MrpQuantity.ToString()))).ToList();
                                options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                            }
                        }
                        else
                        {
                            // If no MRP has stock on a sales return, only DC type 1 gets the
                            // "Create MRP" entry. All other types get an empty list.
                            if (DCtype == 1)
                            {
                                options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                            }
                        }
                    }
                    else
                    {
                        // Invoice documents that are not sales returns skip the stock check. The
                        // DC type rule is the same as above.
                        if (DCtype == 2)
                            options = Mrplist.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.MrpId.ToString(), obj.MrpQuantity.ToString()))).ToList();
                        else
                        {
                            // MRPs whose value rounds to zero under the request's rounding through
                            // RoundHelper.AwayFromZero are dropped before the option list is
                            // built.
                            Mrplist = Mrplist.Where(x => RoundHelper.AwayFromZero(request, x.Mrp) != 0).ToList();
                            options = Mrplist.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.MrpQuantity.ToString() + " )", obj.MrpId.ToString(), obj.MrpQuantity.ToString()))).ToList();
                            options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                        }
                    }
                }
                else
                {
                    // Non-invoice sales returns are filtered by an availability setting read for
                    // the item's LOB and branch.
                    if (InvoiceType == Invoices.Enums.InvoiceType.SalesReturn.ToString())
                    {
                        List<MRP> list = new List<MRP>();
                        if (InvoiceType == Invoices.Enums.InvoiceType.SalesReturn.ToString())
                        {
                            string Settingname = "Galmelio_Extension_Transact_Orders_Setting_Sales_CheckAvailability";
                            var settinginfo = await OrderManager.GetSettingByLobIdAsync(request, Settingname, iteminfo.Result.LobId, BranchId);
                            // A missing setting is treated like "Yes". Only MRPs with a non-zero
                            // Quantity or MrpQuantity are kept. Any other setting value keeps
                            // every MRP.
                            if (settinginfo.Result == null || settinginfo.Result.SettingValue == "Yes")
                                list = Mrplist.Where(x => x.Quantity != 0 || x.MrpQuantity != 0).ToList();
                            else
                                list = Mrplist;
                        }
                        else
                            list = Mrplist;
                        if (list.Count > 0)
                        {
                            // Non-invoice options show and carry Quantity rather than MrpQuantity.
                            // DC type 1 always gets the "Create MRP" entry added after the MRP
                            // entries.
                            options = list.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.Quantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.Quantity.ToString() + " )", obj.MrpId.ToString(), obj.Quantity.ToString()))).ToList();
                            if (DCtype == 1)
                            {
                                options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                            }
                        }
                        else
                        {
                            if (DCtype == 1)
                            {
                                options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                            }
                        }                                              
                    }
                    else
                    {
                        // Options for non-sales-return documents are built from every remaining
                        // MRP, with no stock check.
                        options = Mrplist.Select((obj) => (new Option(obj.Mrp.ToString() + " ( " + obj.Quantity.ToString() + " )", obj.Mrp.ToString() + " ( " + obj.Quantity.ToString() + " )", obj.MrpId.ToString(), obj.Quantity.ToString()))).ToList();
                        if (DCtype == 1)
                        {
                            options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                        }
                    }
                }

            }
            else
            {
                // With no MRPs at all, DC type 1 still gets a "Create MRP" entry. Every other DC
                // type receives an empty list.
                if (DCtype == 1)
                {
                    options.Add(new Option(("Create MRP"), ("Create MRP"), "-2"));
                }
            }

            // The Result is never null. At worst it is an empty option list.
            SelectResponse<List<Option>> mrpoption = new SelectResponse<List<Option>> { Result = options };
            return mrpoption;
        }

        [SelectMethodAttribute(ApiName = "getbatchbyitemid", ParamName1 = "itemid", ParamName2 = "dctype", ParamName3 = "branchid",
        AppName = "transact", Description = "getbatchbyitemid", UniqueName = "galmelio_transact_pricelist_getbatchlistbyitemid", MethodName = "getbatchlistbyitemid", ModuleName = "pricelist", PackageName = "galmelio")]

        public async Task<SelectResponse<List<Batch>>> GetBatchQtyAsync(SelectRequest request, long ItemId, int DcType, long BranchId)
        {
            // DC type 1 selects the purchase batch setting and order type. Every other value,
            // including the claim types 3 and 4, uses the sales ones.
            List<Batch> BatchList = new List<Batch>();
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesBatch";
            OrderType type = OrderType.Sales;
            if (DcType == 1)
            {
                SettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseBatch";
                type = OrderType.Purchase;
            }
            IOrderManager OrderManager = DependencyConfig.Resolve<IOrderManager>();
            var dcManager = DependencyConfig.Resolve<IDcManager>();
            var itemManager = DependencyConfig.Resolve<IItemManager>();
            var iteminfo = await itemManager.GetItemAsync(request, ItemId);
            var mrpsetting = await OrderManager.GetSettingByLobIdAsync(request, SettingName, iteminfo.Result.LobId, BranchId); //LIFO
            // Any existing request filter is read back and combined with the item condition, so
            // the conditions the caller set still apply.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Invoices.Infos.Batch.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);
            
            // A "LIFO" setting lists the highest batch id first. A missing setting or any other
            // value gives ascending batch id order.
            if (mrpsetting.Result != null && mrpsetting.Result.SettingValue == "LIFO")
                request.SortBy(new SortList { new Sort("batchid", Unibase.Data.Enums.SortOrder.Descending) });
            else
                request.SortBy(new SortList { new Sort("batchid", Unibase.Data.Enums.SortOrder.Ascending) });

            // The batches come back in the sort order just set. The foreach below keeps that order
            // in the returned list.
            var result = await GetListAsync<Batch>(request);

            // The inventory apply type is read for the item's LOB, the chosen order type and the
            // branch. It decides which unit each batch's Quantity is reported in.
            var settinginfo = await OrderManager.GetInventoryApplyTypeAsync(request, iteminfo.Result.LobId, type, BranchId);

            var setting = settinginfo.Result;
            bool IsClaim = false;
            // DC types 3 and 4 are treated as claims, and that flag is passed on to the
            // available-quantity lookup.
            if (DcType == 3 || DcType == 4)
                IsClaim = true;

            foreach (Batch batch in result.Result)
            {
                // Makes one awaited lookup per batch, one after another. The lookup takes the
                // batch's MrpId, not its batch id, so batches that share an MRP are queried with
                // the same arguments.
                var mrpqtyinfo = await itemManager.GetAvailableMRPQtyAsync(request, ItemId, BranchId, batch.MrpId, IsClaim);
                decimal MrpQty = mrpqtyinfo.Result;
                int Packs = 0;
                int Pieces = 0;
                // If either PackCount or PackSize is zero, Packs and Pieces both stay 0, and the
                // division is skipped.
                if (iteminfo.Result.PackCount != 0 && iteminfo.Result.PackSize != 0)
                {
                    // Packs is the number of whole outer packs in MrpQty, each holding PackCount *
                    // PackSize units, truncated toward zero. Example: MrpQty 50, PackCount 4,
                    // PackSize 6 gives 50 / 24 = 2.08, so Packs = 2.
                    Packs = (int)Math.Truncate(Convert.ToDecimal(MrpQty) / (iteminfo.Result.PackCount * iteminfo.Result.PackSize));
                    // Pieces converts what is left after the whole packs into pieces of PackSize
                    // units. For the same numbers, 50 - 2 * 24 = 2 units, 2 / 6 = 0.33, so Pieces
                    // = 0. Both values are truncated, so MrpQty 44 gives Packs 1 and leaves
                    // 20 / 6, which truncates to 3.
                    Pieces = (int)Math.Truncate((Convert.ToDecimal(MrpQty) - (Packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize)) / iteminfo.Result.PackSize);
                }
                // Picks the reported quantity by apply type. With MrpQty 50, PackCount 4 and
                // PackSize 6, Packs gives 2, Pieces gives 0, and PacksAndPieces or Quantity gives
                // 50. Any other value falls back to Packs.
                decimal Qty = setting switch
                {
                    InventoryApplyType.Packs => Packs,
                    InventoryApplyType.Pieces => Pieces,
                    InventoryApplyType.PacksAndPieces or InventoryApplyType.Quantity => MrpQty,
                    _ => Packs,
                };
                // A fresh Batch is built with only these fields. Quantity is the converted figure,
                // and BatchQuantity keeps the raw available MRP quantity.
                var info = new Batch()
                {
                    BatchId = batch.BatchId,
                    BatchNo = batch.BatchNo,
                    MrpId = batch.MrpId,
                    Quantity = Qty,
                    BatchQuantity = MrpQty,
                    ItemId = batch.ItemId
                };
                BatchList.Add(info);
            }
            var Batches = new SelectResponse<List<Batch>> { Result = BatchList };
            return Batches;
        }
    }
}
