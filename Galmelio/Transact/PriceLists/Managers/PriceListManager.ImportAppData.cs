/*
 * Imports price list rows from a DataTable, one row at a time, each in its own request
 * transaction. For every row it finds the item by name or SKU, checks that the price fields are
 * numeric and that a list date is present, then saves the price list, an MRP record when needed,
 * the price value and any price-code custom prices. A row that fails at any step is rolled back
 * and skipped, and a message naming its zero-based row index is collected. When there are
 * messages, they are written to a data API log and returned in an error response; otherwise a
 * success response is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Requests;
using Galmelio.Transact.Providers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;

using Unibase.Platform.AppKeys.Managers;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
namespace Galmelio.Transact.PriceLists.Managers
{
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {
        #region AsyncMethods



        /// <summary>
        /// Implements ImportAppDataAsync
        /// </summary>
        public async Task<ActionResponse<List<string>>> ImportAppDataAsync(ActionRequest request, DataTable dt, string DataApiLogId)
        {
            // Built before any row transaction begins; it is used only for the single price code
            // lookup below.
            SelectRequest priceCodeRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            string error = "";
            // Collects one message per failed check; the final success or error response and the
            // API log both depend on whether this list is empty.
            List<string> itemNames = new List<string>();
            // The instance is used only for its Property names, which give the DataTable column
            // names read below.
            var PriceListProvider = new PriceListProvider();
            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            DataApiLog DataApiLog = new DataApiLog();
            string institutesError = "";
            int errorCount = 0;
            IDataApiManager dataApiManager = DependencyConfig.Resolve<IDataApiManager>(); 
            // With zero rows nothing is saved, no log is written, and the method falls through to
            // the success response.
            if (dt.Rows.Count > 0)
            {
                // Declared outside the loop, so each row overwrites these; none is read after the
                // loop.
                ActionResponse<Infos.PriceValue> priceValueActionResponse = null;
                ActionResponse<Infos.MRP> mrpsaveresult = null;
                ActionResponse<Infos.CustomPrice> customPricesaveresult = null;
                // Price codes are read once for the whole table and later narrowed per row to the
                // item's LobId.
                var priceCodesResponse = await GetPriceCodesAsync(priceCodeRequest);
                for (int rowNo = 0; rowNo < dt.Rows.Count; rowNo++)
                {
                    // Each row commits or rolls back on its own, so an earlier committed row stays
                    // saved when a later row fails.
                    using (RequestTransaction transac = await request.BeginTransactionAsync())
                    {
                        // Both requests are built from request.Transaction after the row's
                        // transaction has begun.
                        SelectRequest selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                        SelectRequest priceListRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                        // The optional price columns default to the string "0", so a missing
                        // column behaves like an explicit zero.
                        dynamic itemName = "";

                        dynamic purchasePrice = "0";
                        dynamic packPrice = "0";
                        dynamic pieceprice = "0";

                        // Mrp and ListPrice are read without a column check, so the table must
                        // contain both columns or the DataRow indexer throws.
                        dynamic mrp = dt.Rows[rowNo][PriceListProvider.Property.Mrp.ToString()];
                        dynamic listPrice = dt.Rows[rowNo][PriceListProvider.Property.ListPrice.ToString()];

                        // The optional columns are looked up by literal name before being read
                        // through the provider's property names.
                        if (dt.Columns.Contains("purchaseprice"))
                        {
                            purchasePrice = dt.Rows[rowNo][PriceListProvider.Property.PurchasePrice.ToString()];
                        }
                        if (dt.Columns.Contains("packprice"))
                        {
                            packPrice = dt.Rows[rowNo][PriceListProvider.Property.PackPrice.ToString()];
                        }
                        if (dt.Columns.Contains("pieceprice"))
                        {
                            pieceprice = dt.Rows[rowNo][PriceListProvider.Property.PiecePrice.ToString()];
                        }
                        dynamic itemId = dt.Rows[rowNo][PriceListProvider.Property.ItemName.ToString()];

                        var filter = selectRequest.Filter();

                        // An empty ItemName cell switches the lookup to SKU; otherwise the item
                        // name is used and the SKU is ignored. Both values are trimmed before
                        // comparison.
                        if (String.IsNullOrEmpty(Convert.ToString(itemId)))
                        {
                            itemName = dt.Rows[rowNo][PriceListProvider.Property.ItemSku.ToString()];
                            filter &= Exp.Eq(Item.Property.SKU.ToString(), dt.Rows[rowNo][PriceListProvider.Property.ItemSku.ToString()].ToString().Trim());
                        }
                        else
                        {
                            itemName = dt.Rows[rowNo][PriceListProvider.Property.ItemName.ToString()];
                            filter &= Exp.Eq(Item.Property.ItemName.ToString(), dt.Rows[rowNo][PriceListProvider.Property.ItemName.ToString()].ToString().Trim());
                        }
                        selectRequest.Filter(filter);
                        var itemResponse = await itemManager.GetItemsAsync(selectRequest);

                        Item item = new Item();
                        // Zero matches ends the row; when several items match, only the first is
                        // used later.
                        if (itemResponse.Result.Count == 0)
                        {
                            // itemName holds whichever value was searched for, so this message
                            // shows either the SKU or the name.
                            itemNames.Add("RowId " + rowNo + " - Item name and '" + itemName + "' SKU not found");

                            if (transac.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            continue;
                        }

                        // Counts the invalid price fields, so every bad field in a row gets its
                        // own message before the row is skipped. Example: MRP "x" and ListPrice
                        // "y" add two messages, count becomes 2, and the row is skipped at the
                        // count check.
                        int count = 0;

                        // An empty value is not an error; it becomes "0". A non-empty value must
                        // parse as a double.
                        if (!string.IsNullOrEmpty(mrp))
                        {
                            bool isMrpValid = double.TryParse(mrp, out double mrpValue);
                            if (!isMrpValid)
                            {
                                itemNames.Add("RowId " + rowNo + " - " + mrp + " MRP Should not contain alphabets");

                                if (transac.StartedLocal)
                                {
                                    await request.RollbackTransactionAsync();
                                }
                                count++;
                            }
                        }
                        else
                        {
                            // Replaced with "0" so the later Convert.ToDecimal calls receive a
                            // number.
                            mrp = "0";
                        }

                        if (!string.IsNullOrEmpty(listPrice))
                        {
                            bool isListPriceValid = double.TryParse(listPrice, out double listPriceValue);
                            if (!isListPriceValid)
                            {
                                itemNames.Add("RowId " + rowNo + " - " + listPrice + " ListPrice Should not contain alphabets");

                                if (transac.StartedLocal)
                                {
                                    await request.RollbackTransactionAsync();
                                }

                                count++;
                            }
                        }
                        else
                        {
                            listPrice = "0";
                        }

                        if (!string.IsNullOrEmpty(purchasePrice))
                        {
                            bool isPurchasePriceValid = double.TryParse(purchasePrice, out double purchasePriceValue);
                            if (!isPurchasePriceValid)
                            {
                                itemNames.Add("RowId " + rowNo + " - " + purchasePrice + " PurchasePrice Should not contain alphabets");

                                if (transac.StartedLocal)
                                {
                                    await request.RollbackTransactionAsync();
                                }

                                count++;
                            }
                        }
                        else
                        {
                            purchasePrice = "0";
                        }

                        if (!string.IsNullOrEmpty(packPrice))
                        {
                            bool isPackPriceValid = double.TryParse(packPrice, out double packPriceValue);
                            if (!isPackPriceValid)
                            {
                                itemNames.Add("RowId " + rowNo + " - " + packPrice + " PackPrice Should not contain alphabets");

                                if (transac.StartedLocal)
                                {
                                    await request.RollbackTransactionAsync();
                                }

                                count++;
                            }
                        }
                        else
                        {
                            packPrice = "0";
                        }

                        if (!string.IsNullOrEmpty(pieceprice))
                        {
                            bool isPiecePriceValid = double.TryParse(pieceprice, out double piecePriceValue);
                            if (!isPiecePriceValid)
                            {
                                itemNames.Add("RowId " + rowNo + " - " + pieceprice + " PiecePrice Should not contain alphabets");

                                if (transac.StartedLocal)
                                {
                                    await request.RollbackTransactionAsync();
                                }

                                count++;
                            }
                        }
                        else
                        {
                            pieceprice = "0";
                        }

                        // Reached only after every price field has been checked. Any invalid field
                        // stops the row here, before any save runs.
                        if (count > 0)
                        {
                            if (transac.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            continue;
                        }

                        // The item's LobId scopes both the price list lookup and the price codes
                        // that apply to this row.
                        item = itemResponse.Result[0];
                        long itemId1 = item.ItemId;
                        var lobid = item.LobId;
                        // Example: if the codes belong to two LOBs and the item is in one of them,
                        // only that LOB's codes are considered for custom prices.
                        var priceCodesFiltered = priceCodesResponse.Result.FindAll(pc => pc.LobId == lobid);
                        long priceListId = 0;

                        var appManager = DependencyConfig.Resolve<IAppManager>();

                        var appKeyManager = DependencyConfig.Resolve<IAppKeyManager>();

                        var seriesManager = DependencyConfig.Resolve<ISeriesManager>();

                        var filter1 = priceListRequest.Filter();

                        // A price list is matched by both its name and the item's LobId, so the
                        // same name under another LOB is a different list.
                        filter1 &= Exp.Eq(Infos.PriceList.Property.PriceListName.ToString(), dt.Rows[rowNo][PriceListProvider.Property.PriceListName.ToString()]);

                        filter1 &= Exp.Eq(Infos.PriceList.Property.LobId.ToString(), lobid);

                        priceListRequest.Filter(filter1);

                        var pricelistresponse = await GetPriceListsAsync(priceListRequest);

                        SelectResponse<Infos.PriceList> priceListResponse = null;

                        // priceListId stays 0 when no list matched; otherwise the existing list's
                        // id is passed to the save below.
                        if (pricelistresponse.Result.Count != 0)
                        {
                            priceListId = pricelistresponse.Result[0].PriceListId;
                        }

                        // The date is required even when the price list already exists, because it
                        // is always sent with the save.
                        if (String.IsNullOrEmpty(Convert.ToString(dt.Rows[rowNo][PriceListProvider.Property.PriceListDate.ToString()])))
                        {
                            itemNames.Add("RowId " + rowNo + " - List date should not be empty");

                            if (transac.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            continue;
                        }

                        // The series named "Price Lists" under this fixed app key supplies
                        // SeriesId and InstalledAppId for the saved list.
                        var appKey = await appKeyManager.GetOrCreateAppKeyAsync(request, "Galmelio_Extension_Transact_PriceLists_AppKey_PriceLists");

                        var series = await seriesManager.GetSeriesAsync(selectRequest, appKey.Result.AppKeyId, "Price Lists");


                        var priceListData = new Requests.PriceList
                        {
                            PriceListDate = Convert.ToDateTime(dt.Rows[rowNo][PriceListProvider.Property.PriceListDate.ToString()]),
                            PriceListName = dt.Rows[rowNo][PriceListProvider.Property.PriceListName.ToString()] as string,
                            LobId = item.LobId,
                            AveragePrice = 0,
                            SeriesId = series.Result.SeriesId,
                            PriceListId = priceListId,
                            InstalledAppId = series.Result.InstalledAppId,
                        };

                        // The save result replaces priceListId, so a newly created list's id is
                        // used by every later step in this row.
                        var actionResponse = await SavePriceListAsync(request, priceListData);
                        if (actionResponse.Status == ResponseStatus.Error)
                        {
                            itemNames.Add("RowId " + rowNo + " - " + "Error In Save PriceList - " + actionResponse.Message);

                            if (transac.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            continue;
                        }

                        // The wrapper is used only to carry the saved list; only its PriceListId
                        // is read.
                        priceListResponse = new SelectResponse<Infos.PriceList>();
                        priceListResponse.Result = actionResponse.Result;
                        priceListId = priceListResponse.Result.PriceListId;


                        // MRP records are looked up by item and exact MRP amount. An existing
                        // match is reused; otherwise one is created when the amount is non-zero.
                        SelectResponse<Infos.MRP> mrpResponse = await GetMrpAsync(selectRequest, itemId1, Convert.ToDecimal(mrp));
                        long mrpId = 0;
                        if (mrpResponse.Result == null)
                        {
                            // A zero MRP creates no record, so mrpId stays 0 for the price value
                            // and custom prices.
                            if (Convert.ToDecimal(mrp) != 0)
                            {
                                var todayDate = DateTime.UtcNow;
                                // Formatting to a date-only string and converting back drops the
                                // time of day, so the fiscal year lookup gets midnight of the
                                // current UTC date.
                                var modayDateTime = todayDate.ToString("yyyy-MM-dd");
                                var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                                var currentFiscalYear = await ledgerManager.GetcurrentFiscalYearAsync(selectRequest, Convert.ToDateTime(modayDateTime));
                                // Without a current fiscal year, the new MRP runs from now until
                                // five years from now.
                                var FromDate = currentFiscalYear.Result == null ? DateTime.UtcNow : currentFiscalYear.Result.FromDate;
                                var ToDate = currentFiscalYear.Result == null ? DateTime.UtcNow.AddYears(5) : currentFiscalYear.Result.ToDate;

                                var mrpsave = new Requests.MRP
                                {
                                    MrpId = 0,
                                    Mrp = Convert.ToDecimal(mrp),
                                    ItemId = itemId1,
                                    FromDate = FromDate,
                                    ToDate = ToDate,
                                    StatusId = 1
                                };

                                mrpsaveresult = await SaveMrpAsync(request, mrpsave);

                                if (mrpsaveresult.Status == ResponseStatus.Error)
                                {
                                    itemNames.Add("RowId " + rowNo + " - " + "Error In Save Mrp");

                                    if (transac.StartedLocal)
                                    {
                                        await request.RollbackTransactionAsync();
                                    }
                                    continue;
                                }

                                if (mrpsaveresult.Result != null)
                                {
                                    mrpId = mrpsaveresult.Result.MrpId;

                                    // mrp now holds the saved decimal rather than the cell text,
                                    // and it is what is written to the price value.
                                    mrp = mrpsaveresult.Result.Mrp;
                                }
                            }
                        }
                        else
                        {
                            mrpId = mrpResponse.Result.MrpId;
                        }

                        // Excise and its percentage are always saved as zero by this import.
                        decimal excise = 0;
                        decimal excisePercent = 0;

                        // An existing price value for this list, item and MRP is updated by id;
                        // otherwise the id is 0.
                        var priceValueResponse = await GetPriceValueAsync(selectRequest, priceListId, itemId1, mrpId);

                        var priceValue = new Requests.PriceValue();

                        if (priceValueResponse.Result != null)
                            priceValue.PriceValueId = priceValueResponse.Result.PriceValueId;
                        else
                            priceValue.PriceValueId = 0;

                        priceValue.ItemId = itemId1;
                        priceValue.PriceListId = priceListId;
                        // The strings passed the double check above, and Convert.ToDecimal turns
                        // them into the stored amounts.
                        priceValue.ListPrice = Convert.ToDecimal(listPrice);
                        priceValue.PurchasePrice = Convert.ToDecimal(purchasePrice);
                        priceValue.PackPrice = Convert.ToDecimal(packPrice);
                        priceValue.PiecePrice = Convert.ToDecimal(pieceprice);
                        priceValue.MrpId = mrpId;
                        priceValue.Mrp = Convert.ToDecimal(mrp);
                        priceValue.PriceStatusId = 1;
                        priceValue.Excise = excise;
                        priceValue.ExcisePercent = excisePercent;


                        priceValueActionResponse = await SavePriceValueAsync(request, priceValue);

                        if (priceValueActionResponse.Status == ResponseStatus.Error)
                        {
                            itemNames.Add("RowId " + rowNo + " - " + "Error In Save Price Values");

                            if (transac.StartedLocal)
                            {
                                await request.RollbackTransactionAsync();
                            }
                            continue;
                        }

                        bool customPriceFailed = false;
                        // A price code contributes only if the table has a column named exactly
                        // after it with a non-empty, non-zero value; otherwise it is skipped
                        // silently.
                        foreach (var code in priceCodesFiltered)
                        {
                            var priceCodeId = code.PriceCodeId;

                            var priceCodeName = code.PriceCodeName;

                            var priceCodevalue = 0.0m;

                            if (dt.Columns.Contains(priceCodeName))
                            {
                                if (!String.IsNullOrEmpty(dt.Rows[rowNo][code.PriceCodeName].ToString()))
                                {
                                    // Unlike the fixed price columns, this value goes straight
                                    // through Convert.ToDecimal.
                                    priceCodevalue = Convert.ToDecimal(dt.Rows[rowNo][code.PriceCodeName].ToString());
                                }
                            }
                            if (priceCodevalue != 0)
                            {
                                // Read again after the save above, so the custom price links to
                                // the price value's id, including one that was just created.
                                var priceValuecustomresponse = await GetPriceValueAsync(selectRequest, priceListId, itemId1, mrpId);

                                // An existing custom price for the same item, code, list and price
                                // value keeps its id, so the save updates it instead of adding
                                // another.
                                var customPriceResponse = await GetCustomPriceAsync(selectRequest, itemId1, priceCodeId, priceListId, priceValuecustomresponse?.Result.PriceValueId ?? 0);

                                var customPrice = new Requests.CustomPrice();

                                if (customPriceResponse.Result == null)
                                    customPrice.CustomPriceId = 0;
                                else
                                    customPrice.CustomPriceId = customPriceResponse.Result.CustomPriceId;

                                customPrice.ItemId = itemId1;
                                customPrice.PriceCodeId = priceCodeId;
                                customPrice.PriceListId = priceListId;
                                customPrice.PriceStatusId = 1;
                                customPrice.PriceValue = priceCodevalue;

                                customPrice.PriceValueId = priceValuecustomresponse?.Result.PriceValueId ?? 0;

                                customPricesaveresult = await SaveCustomPriceAsync(request, customPrice);

                                // A failed custom price save rolls back the row and skips it:
                                // no other code is saved and the commit below does not run.
                                if (customPricesaveresult.Status == ResponseStatus.Error)
                                {

                                    itemNames.Add("RowId " + rowNo + " - " + customPricesaveresult.Message);

                                    if (transac.StartedLocal)
                                    {
                                        await request.RollbackTransactionAsync();
                                    }
                                    // The flag carries the failure out of the inner loop, so the
                                    // outer loop can skip the commit and move to the next row.
                                    customPriceFailed = true;
                                    break;
                                }
                            }
                        }

                        if (customPriceFailed)
                            continue;

                        // Commit and every rollback in this loop run only when StartedLocal is
                        // true; otherwise this method neither commits nor rolls back.
                        if (transac.StartedLocal)
                        {
                            await request.CommitTransactionAsync();
                        }
                    }
                }
            }

            // Messages are joined with commas, and then every comma becomes a line break,
            // including any comma inside a message.
            institutesError = string.Join(",", itemNames);
            institutesError = institutesError.Replace(",", "\n");
            // The log is written only when at least one row produced a message.
            if (itemNames.Count > 0)
            {
                //Create Api Log

                DataApiLog.ErrorCount = errorCount;
                DataApiLog.TenantName = "";
                // StackTrace receives the line-break form, while ResponseObject below receives the
                // comma-joined form.
                DataApiLog.StackTrace = institutesError;
                DataApiLog.InnerException = "";
                DataApiLog.StatusCode = (int)ResponseStatus.Error;
                // institutesError goes back to the comma form here, so the return path converts it
                // to line breaks again.
                institutesError = string.Join(",", itemNames);
                DataApiLog.ResponseObject = institutesError;
                DataApiLog.DataApiLogId = DataApiLogId;
                // Each log gets a new random GUID as its reference.
                DataApiLog.RefGuid = Guid.NewGuid().ToString();
                DataApiLog.RefId = 0;
                DataApiLog.ApiName = "PriceList Portability";
                DataApiLog.ExceptionMessage = error;
                DataApiLog.ApiTypeId = 3;
                DataApiLog.RefColumnName1 = "TenantId";
                // Tenant id and name come from the request identity and go into the two reference
                // column pairs.
                DataApiLog.RefColumnValue1 = request.Identity.TenantId.ToString();
                DataApiLog.RefColumnName2 = "Tenant Name";
                DataApiLog.RefColumnValue2 = request.Identity.Name;
                DataApiLog.ErrorCount = 0;
                DataApiLog.TenantName = "";

                //Save Api Log

                 var response = await dataApiManager.SaveApiLogItemAsync(request, DataApiLog);
            }


            // An empty string here means no row produced a message; the success text ends with a
            // trailing comma.
            if (string.IsNullOrEmpty(institutesError))
            {
                institutesError = "PriceList Imported Successfully,";
                return ActionResponse<List<string>>.CreateSuccessResponse(institutesError);
            }

            institutesError = institutesError.Replace(",", "\n");
            // The returned error uses code "417", with the messages separated by line breaks.
            return ActionResponse<List<string>>.CreateErrorResponse("417", institutesError);
        }

        #endregion AsyncMethods
    }
}
