/*
 * Imports price-list rows from a DataTable into each connected tenant, acting as an admin identity
 * generated for that tenant. Each row runs in its own transaction: the item is matched by name or
 * SKU, its MRP and purchase price are checked as numbers, and then the price list, MRP, price
 * value and per-price-code custom prices are saved in that order. Each save uses the ids produced
 * by the steps before it. A failing row is rolled back, described in the tenant's error list, and
 * the loop moves on to the next row. When a tenant's rows are done, a non-empty error list is
 * saved as one data API log entry under the given log id.
 */
using System;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Providers;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Unibase.Platform.Common.Infos;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;

using Unibase.Platform.AppKeys.Managers;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
namespace Galmelio.Transact.PriceLists.Managers
{
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {
/// <summary>
/// The same table is replayed for every tenant in TenantList, so each tenant's lookups run against
/// its own items, price codes and price lists. DataApiLogid ties every tenant's error entry to one
/// caller-side log record.
/// </summary>
public async Task<ActionResponse<List<string>>> AllTenantsImportPriceListDataAsync(DataTable dt, List<ConnectedTenant> TenantList, string areq, long DataApiLogid)
{
    ICommonManager commonManager = DependencyConfig.Resolve<ICommonManager>("CommonManager");
    IUserManager userManager = DependencyConfig.Resolve<IUserManager>("UserManager");
    IDataApiManager dataApiManager = DependencyConfig.Resolve<IDataApiManager>("DataApiManager");

    // Tenants are handled one after another, and no state carries over between them: the request,
    // the error list and the price codes are rebuilt inside the loop.
    foreach (var tenant in TenantList)
    {
        var adminIdentity = await userManager.GenerateAdminAuthenticationAsync(tenant.TenantId);

        // A tenant with no generated admin identity is skipped outright, so it gets no rows
        // imported and no error log entry.
        if (adminIdentity != null)
        {
            var request = new ActionRequest { Identity = adminIdentity };
            // This select request carries only the admin identity, with no transaction. It is used
            // once to load the tenant's price codes before any row transaction opens.
            SelectRequest SavePriceListsSelectRequest = SelectRequest.FromRequest(request);
            // Collects one message per failed row for this tenant. Its contents decide whether a
            // log entry is written once the rows are done.
            List<string> ErrroLog = new List<string>();
            string msg = "";
            List<string> strpricecode = new List<string>();
            PriceListProvider pliceListProvider = new PriceListProvider();
            var syncLog1 = new ActionResponse<string>();
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>("ItemManager");
            DataApiLog objDataApiLog = new DataApiLog();
            bool errorFlag = false; var errorFileName = "";
            var errorCount = 0;
            //++++++Price Code Validation+++++
            if (dt.Rows.Count > 0)
            {
                ActionResponse<Infos.PriceValue> priceValueResponse = null; ActionResponse<Infos.MRP> mrpresponse1 = null; ActionResponse<Infos.CustomPrice> Custpricevalueresponse = null;
                // Price codes are loaded once per tenant and reused for every row. Each row later
                // narrows them to the item's line of business.
                var pricecodelist1 = await GetPriceCodesAsync(SavePriceListsSelectRequest);
                var pricecodelist = pricecodelist1.Result;
                // k is the zero-based DataRow index, so the first data row is reported as "RowId
                // 0" in every error message.
                for (int k = 0; k < dt.Rows.Count; k++)
                {
                    // Each row gets its own transaction so that one row's failure rolls back only
                    // that row. A continue inside the using still disposes the context before the
                    // next row starts.
                    using (var transactionContext = await request.BeginTransactionAsync())
                    {
                        // Both select requests are built after the transaction begins, so their
                        // item, price-list and price-value reads go through the same transaction
                        // as the row's saves.
                        SelectRequest itemTrans = new SelectRequest(request.Transaction);
                        itemTrans.Identity = request.Identity;
                        SelectRequest PriceValueTrans = new SelectRequest(request.Transaction);
                        PriceValueTrans.Identity = request.Identity;
                        // SKU ends up holding whichever cell value was used for the item lookup,
                        // so the "not found" message shows the item name when a name was given.
                        dynamic SKU = "";

                        dynamic ItemName = dt.Rows[k][PriceListProvider.Property.ItemName.ToString()];
                        dynamic ItemMrp = dt.Rows[k][PriceListProvider.Property.Mrp.ToString()];
                        dynamic ItemCostPrice = dt.Rows[k][PriceListProvider.Property.PurchasePrice.ToString()];

                        var itemFilter = itemTrans.Filter();
                        // The item name takes priority. The SKU column is used only when the name
                        // cell is empty or DBNull, because Convert.ToString turns DBNull into an
                        // empty string.
                        if (String.IsNullOrEmpty(Convert.ToString(ItemName)))
                        {
                            SKU = dt.Rows[k][PriceListProvider.Property.ItemSku.ToString()];
                            itemFilter &= Exp.Eq(Item.Property.SKU.ToString(), dt.Rows[k][PriceListProvider.Property.ItemSku.ToString()]);
                        }
                        else
                        {
                            SKU = dt.Rows[k][PriceListProvider.Property.ItemName.ToString()];
                            itemFilter &= Exp.Eq(Item.Property.ItemName.ToString(), dt.Rows[k][PriceListProvider.Property.ItemName.ToString()]);
                        }
                        itemTrans.Filter(itemFilter);
                        var itemlist = await itemManager.GetItemsAsync(itemTrans);
                        var resItem = itemlist;
                        Item item = new Item();
                        // With no matching item the row cannot be priced at all, so it is logged
                        // and skipped before any price fields are examined.
                        if (resItem.Result.Count == 0)
                        {
                            #region  Item validations errors
                            ErrroLog.Add("RowId " + k + " - Item name and " + SKU + " SKU not found");
                            if (transactionContext.StartedLocal)
                                await request.RollbackTransactionAsync();
                            continue;
                            #endregion
                        }
                        else
                        {
                            // Counts failed numeric checks so that both MRP and list price
                            // problems are logged for the same row before it is skipped.
                            int rwid = 0;

                            #region Validations price values


                            // A blank MRP is not an error; it becomes "0". With a zero MRP, the
                            // MRP save step below is skipped and the price value gets MrpId 0.
                            if (!String.IsNullOrEmpty(Convert.ToString(ItemMrp)))
                            {
                                double mrp = 0;
                                // ItemMrp is dynamic, so this TryParse overload is bound at run
                                // time from the cell's actual type. For example, "12.5" passes,
                                // while "12a" fails and logs the alphabets message.
                                bool isNum = double.TryParse(ItemMrp, out mrp);
                                if (!isNum)
                                {
                                    ErrroLog.Add("RowId " + k + " - " + ItemMrp + " MRP Should not contain alphabets");
                                    if (transactionContext.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    rwid++;
                                }
                            }
                            else
                            {
                                ItemMrp = "0";
                            }

                            // Same rule as the MRP: a blank purchase price becomes "0", and later
                            // becomes the price value's ListPrice.
                            if (!String.IsNullOrEmpty(Convert.ToString(ItemCostPrice)))
                            {
                                double mrp = 0;
                                bool isNum = double.TryParse(ItemCostPrice, out mrp);
                                if (!isNum)
                                {
                                    ErrroLog.Add("RowId " + k + " - " + ItemCostPrice + " ListPrice Should not contain alphabets");
                                    if (transactionContext.StartedLocal)
                                        await request.RollbackTransactionAsync();
                                    rwid++;
                                }
                            }
                            else
                            {
                                ItemCostPrice = "0";
                            }
                            // Either check failing skips the row, after both messages have been
                            // logged.
                            if (rwid > 0)
                            {
                                if (transactionContext.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                continue;
                            }

                            // If several items match the name or SKU, only the first returned is
                            // used.
                            item = resItem.Result[0];
                            var ikey = item.ItemId;

                            #endregion


                            var lobid = item.LobId;
                            // Only price codes in the item's line of business are considered for
                            // custom prices. A code from another line of business is ignored even
                            // when the table has a column for it.
                            var priceListid = pricecodelist.FindAll(f => f.LobId == lobid);
                            long pricelistRefid = 0;
                            var appmanager = DependencyConfig.Resolve<IAppManager>("AppManager");
                            var apikeyManager = DependencyConfig.Resolve<IAppKeyManager>("AppKeyManager");
                            var seriesManager = DependencyConfig.Resolve<ISeriesManager>("SeriesManager");

                            //List section Code Start
                            {
                                var priceListFilter = PriceValueTrans.Filter();
                                // An existing price list is matched by both its name from the row
                                // and the item's line of business, so the same name under another
                                // line of business counts as a different list.
                                priceListFilter &= Exp.Eq(Infos.PriceList.Property.PriceListName.ToString(), dt.Rows[k][PriceListProvider.Property.PriceListName.ToString()]);
                                priceListFilter &= Exp.Eq(Infos.PriceList.Property.LobId.ToString(), lobid);
                                PriceValueTrans.Filter(priceListFilter);
                                var data1 = await GetPriceListsAsync(PriceValueTrans);
                                var ExistpriceListResponse = data1.Result;
                                // When a list matches, its id goes into the save below so that the
                                // save targets that list. With no match, pricelistRefid stays 0.
                                if (ExistpriceListResponse.Count > 0) { pricelistRefid = ExistpriceListResponse[0].PriceListId; }

                                {
                                    // The date is checked only after the lookup, but before any
                                    // write, so a row with a blank list date leaves nothing saved.
                                    if (String.IsNullOrEmpty(Convert.ToString(dt.Rows[k][PriceListProvider.Property.PriceListDate.ToString()])))
                                    {
                                        ErrroLog.Add("RowId " + k + " - List date should not be empty");
                                        if (transactionContext.StartedLocal)
                                            await request.RollbackTransactionAsync();
                                        continue;
                                    }
                                    // The app key is fetched or created by this name, and then the
                                    // "Price Lists" series is read under that key. Together they
                                    // supply the SeriesId and InstalledAppId stamped on the saved
                                    // list.
                                    var responseappkey = await apikeyManager.GetOrCreateAppKeyAsync(request, "Galmelio_Extension_Transact_PriceLists_AppKey_PriceLists");
                                    var responseseries = await seriesManager.GetSeriesAsync(itemTrans, responseappkey.Result.AppKeyId, "Price Lists");
                                    Requests.PriceList priceList = new Requests.PriceList
                                    {

                                        PriceListDate = Convert.ToDateTime(dt.Rows[k][PriceListProvider.Property.PriceListDate.ToString()]),
                                        PriceListName = dt.Rows[k][PriceListProvider.Property.PriceListName.ToString()] as string,
                                        LobId = item.LobId,
                                        AveragePrice = 0,
                                        SeriesId = responseseries.Result.SeriesId,
                                        PriceListId = pricelistRefid,
                                        InstalledAppId = responseseries.Result.InstalledAppId
                                    };
                                    SelectResponse<Infos.PriceList> PListResponse = new SelectResponse<Infos.PriceList>();
                                    // The list is saved for every valid row, even when it already
                                    // existed, so later rows with the same list name save it again
                                    // with their own date.
                                    var responsePL = await SavePriceListAsync(request, priceList);
                                    if (responsePL.Status == ResponseStatus.Failure)
                                    {
                                        ErrroLog.Add("RowId " + k + " - Error In Save PriceList");
                                        if (transactionContext.StartedLocal)
                                            await request.RollbackTransactionAsync();
                                        continue;
                                    }

                                    PListResponse.Result = responsePL.Result;
                                    // From here on, pricelistRefid is the saved list's id. The
                                    // MRP, price value and custom price steps all link to it.
                                    pricelistRefid = PListResponse.Result.PriceListId;
                                }
                            }

                            // An MRP is looked up by item and exact value, so a new value for the
                            // same item finds no match and goes down the save path below.
                            SelectResponse<Infos.MRP> mrpresponse = await GetMrpAsync(itemTrans, ikey, Convert.ToDecimal(ItemMrp));
                            long mrpID = 0;
                            if (mrpresponse.Result == null)
                            {
                                // A zero MRP, including one that was blank in the table, is never
                                // saved. mrpID then stays 0.
                                if (Convert.ToDecimal(ItemMrp) != 0)
                                {
                                    var serverDateTime = DateTime.UtcNow;
                                    // Formatting as yyyy-MM-dd and converting back drops the time
                                    // of day. For example, 14:30 UTC becomes midnight of the same
                                    // date before the fiscal-year lookup.
                                    var todayDateTime1 = serverDateTime.ToString("yyyy-MM-dd");
                                    var fiscManager = DependencyConfig.Resolve<ILedgerManager>("FiscalYearManager");
                                    var fiscyerResponse = await fiscManager.GetcurrentFiscalYearAsync(itemTrans, Convert.ToDateTime(todayDateTime1));
                                    // When no current fiscal year is found, the MRP is valid from
                                    // now until five years from now. Otherwise it uses the fiscal
                                    // year's own FromDate and ToDate.
                                    var fromDate = fiscyerResponse.Result == null ? DateTime.UtcNow : fiscyerResponse.Result.FromDate;
                                    var toDate = fiscyerResponse.Result == null ? DateTime.UtcNow.AddYears(5) : fiscyerResponse.Result.ToDate;
                                    #region    For MRP
                                    {
                                        Requests.MRP mrp = new Requests.MRP();
                                        mrp.MrpId = 0;
                                        mrp.Mrp = Convert.ToDecimal(ItemMrp);
                                        mrp.ItemId = ikey;
                                        mrp.FromDate = fromDate;
                                        mrp.ToDate = toDate;
                                        mrp.StatusId = 1;

                                        mrpresponse1 = await SaveMrpAsync(request, mrp);
                                        if (mrpresponse1.Status == ResponseStatus.Failure)
                                        {
                                            ErrroLog.Add("RowId " + k + " - Error In Save Mrp");
                                            if (transactionContext.StartedLocal)
                                                await request.RollbackTransactionAsync();
                                            continue;
                                        }
                                        if (mrpresponse1.Result != null)
                                        {
                                            mrpID = mrpresponse1.Result.MrpId;
                                            // ItemMrp is replaced with the saved decimal, so the
                                            // price value below carries the MRP exactly as it was
                                            // stored.
                                            ItemMrp = mrpresponse1.Result.Mrp;
                                        }
                                    #endregion
                                    }
                                }
                            }
                            else
                            {
                                // An MRP with the same value already exists for the item, so its
                                // id is reused and no new MRP is saved.
                                mrpID = mrpresponse.Result.MrpId;

                            }
                            decimal excise = 0;
                            decimal exciseper = 0;
                            // Reading the price value for this list and item makes the save below
                            // update an existing row, found by PriceValueId, instead of starting
                            // from 0 every time.
                            var s1 = await GetPriceValueAsync(itemTrans, pricelistRefid, ikey);
                            var pricevalueresponse = s1.Result;
                            Requests.PriceValue pricevalue = new Requests.PriceValue();
                            pricevalue.PriceValueId = pricevalueresponse == null ? 0 : pricevalueresponse.PriceValueId;
                            pricevalue.ItemId = ikey;
                            pricevalue.PriceListId = pricelistRefid;
                            pricevalue.ListPrice = Convert.ToDecimal(ItemCostPrice);
                            pricevalue.MrpId = mrpID;
                            pricevalue.Mrp = Convert.ToDecimal(ItemMrp);

                            pricevalue.PriceStatusId = 1;
                            // Excise and its percent have no column in the imported table; they
                            // are written as 0.
                            pricevalue.Excise = excise;
                            pricevalue.ExcisePercent = exciseper;
                            // The price value is saved before the custom prices because each
                            // custom price is linked to the PriceValueId that this save produces.
                            priceValueResponse = await SavePriceValueAsync(request, pricevalue);
                            if (priceValueResponse.Status == ResponseStatus.Failure)
                            {
                                ErrroLog.Add("RowId " + k + " - Error In Save Price Values");
                                if (transactionContext.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                continue;
                            }

                            //Start - CustomPrice
                            bool customPriceFailed = false;
                            // Each price code whose name matches a column header adds one custom
                            // price for this item, list and price value.
                            foreach (var y in priceListid)
                            {
                                var pricecodeid = y.PriceCodeId;
                                decimal ItemPriceCode = 0;
                                // A missing column, a blank or DBNull cell, or a non-numeric value
                                // throws here and is swallowed, which leaves ItemPriceCode at 0.
                                // For example, "" raises FormatException, while "120.50" yields
                                // 120.50.
                                try
                                {
                                    ItemPriceCode = Convert.ToDecimal(dt.Rows[k][y.PriceCodeName].ToString());
                                }
                                catch (Exception ex)
                                {
                                    var exception = ex;
                                }

                                // A zero price code is treated as absent, so this import cannot
                                // set a custom price of 0.
                                if (ItemPriceCode != 0)
                                {
                                    // The price value is read again after the save above, so the
                                    // custom price links to the row that was just written.
                                    var pricevalueresponse1 = await GetPriceValueAsync(itemTrans, pricelistRefid, ikey);
                                    Requests.CustomPrice unitType = new Requests.CustomPrice();
                                    // The lookup by item, price code, list and price value decides
                                    // whether the custom price is updated under its existing id or
                                    // starts with id 0.
                                    var customPriceResponse = await GetCustomPriceAsync(itemTrans, ikey, pricecodeid, pricelistRefid, pricevalueresponse1 != null ? pricevalueresponse1.Result.PriceValueId : 0);
                                    unitType.CustomPriceId = customPriceResponse.Result == null ? 0 : customPriceResponse.Result.CustomPriceId;
                                    unitType.ItemId = ikey;
                                    unitType.PriceCodeId = pricecodeid;
                                    unitType.PriceListId = pricelistRefid;
                                    unitType.PriceStatusId = 1;
                                    unitType.PriceValue = ItemPriceCode;
                                    unitType.PriceValueId = pricevalueresponse1 != null ? pricevalueresponse1.Result.PriceValueId : 0;

                                    Custpricevalueresponse = await SaveCustomPriceAsync(request, unitType);
                                    if (Custpricevalueresponse.Status == ResponseStatus.Failure)
                                    {
                                        // This error carries the save response's own message
                                        // rather than a fixed text.
                                        ErrroLog.Add("RowId " + k + " - " + Custpricevalueresponse.Message);
                                        if (transactionContext.StartedLocal)
                                            await request.RollbackTransactionAsync();
                                        customPriceFailed = true;
                                        // The first failed custom price stops the other price
                                        // codes. The flag then skips the commit, so the row's
                                        // list, MRP and price value writes are rolled back with
                                        // it.
                                        break;
                                    }

                                }
                            }
                            //End

                            if (customPriceFailed)
                                continue;

                            // A commit or rollback happens only when this using block started the
                            // transaction. A transaction that was already open belongs to the code
                            // that opened it.
                            if (transactionContext.StartedLocal)
                                await request.CommitTransactionAsync();
                        }
                    }
                }
            }
            // Joins the row errors into one text, with each row message on its own line.
            var excelValidationMessage = string.Join(",", ErrroLog);
            excelValidationMessage = excelValidationMessage.Replace(",", "\n");

            // A log entry is written only for a tenant that had at least one failed row. A fully
            // successful tenant, or an empty table, leaves no log.
            if (ErrroLog.Count > 0)
            {
                objDataApiLog.ErrorCount = errorCount;
                objDataApiLog.TenantName = "";
                objDataApiLog.StackTrace = "";
                objDataApiLog.InnerException = "";
                objDataApiLog.StatusCode = 2;

                excelValidationMessage = string.Join(",", ErrroLog);
                // The logged response holds every failed row's message for this tenant, joined
                // with commas.
                objDataApiLog.ResponseObject = excelValidationMessage;
                objDataApiLog.DataApiLogId = DataApiLogid;
                // A fresh GUID per entry tells apart the entries that several tenants write under
                // the same DataApiLogid.
                objDataApiLog.RefGuid = Guid.NewGuid().ToString();
                objDataApiLog.RefId = 0;
                objDataApiLog.ApiName = "PriceList Portability";
                objDataApiLog.ExceptionMessage = msg;
                objDataApiLog.ApiTypeId = 3;
                objDataApiLog.RefColumnName1 = "TenantId";
                // The tenant is recorded through the admin identity's tenant id and name, so each
                // log entry can be traced to the tenant whose rows failed.
                objDataApiLog.RefColumnValue1 = request.Identity.TenantId.ToString();
                objDataApiLog.RefColumnName2 = "Tenant Name";
                objDataApiLog.RefColumnValue2 = request.Identity.Name;
                objDataApiLog.ErrorCount = 0;
                objDataApiLog.TenantName = "";

                var syncLogResponse = await dataApiManager.SaveApiLogItemAsync(request, objDataApiLog);
            }
        }
    }
    // The success response does not depend on row failures. Errors reach the caller only through
    // the saved log entries.
    return ActionResponse<List<string>>.CreateSuccessResponse("Price List Imported");
}

    }
}
