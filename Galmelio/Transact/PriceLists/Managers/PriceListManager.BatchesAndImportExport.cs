/*
 * Supplies batch pick-list options for an item, imports and exports price list data as CSV, and
 * looks up a single batch by its number. The autocomplete narrows batches by search term and by an
 * exclusion list, labels each one with its quantity, and adds a "Create Batch" or "No result
 * found" entry where it applies. An import reads a CSV into a DataTable, records a DataApiLog
 * entry, and hands the rows to ImportAppDataAsync as a background task, either for the current
 * tenant or for every child tenant. An export builds one SQL query that turns each price code of
 * the list's LOB into its own column, then writes the result to a temporary CSV.
 */
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.PriceLists.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using System.Text.RegularExpressions;
using Unibase.Core.Helpers.Files.Infos;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Reminders.Managers;
using Newtonsoft.Json.Linq;
using Unibase.Core.Helpers;
using Unibase.Platform.Portability.Enums;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Core.Helpers.Files.Requests;
using static Unibase.Platform.Managers.BaseManager;

using Batch = Galmelio.Transact.Invoices.Infos.Batch;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using PriceCode = Galmelio.Transact.PriceLists.Infos.PriceCode;
namespace Galmelio.Transact.PriceLists.Managers
{    
    internal partial class PriceListManager : BaseManager, IPriceListManager
    {

        [SelectMethod(ApiName = "get BatchAutoCompletebyitemid", ParamName1 = "itemid", ParamName2 = "ids", ParamName3 = "invoicetype", ParamName4 = "dctype", ParamName5 = "branchid", ParamName6 = "isinvoice", ParamName7 = "term", ParamName8 = "authtoken", AppName = "transact", Description = "get Batch autocomplete", UniqueName = "galmelio_transact_pricevalues_BatchAutoComplete", MethodName = "BatchAutoComplete", ModuleName = "pricelists", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Option>>> BatchAutoCompleteByItemIdAsync(SelectRequest request, long ItemId, string Ids, string InvoiceType, int DCtype, long BranchId, bool isinvoice, string term, string authToken)
        {
            var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            string BatchIds = Ids;
            // The search term is ANDed onto whatever filter the request already carries, so the
            // caller's own conditions still apply; the literal "undefined" counts as no term.
            Exp exp = request.Filter();
            if (!String.IsNullOrEmpty(term) && term != "undefined")
            {
                // Spaces are removed before the term is used, both in this database LIKE and in
                // the in-memory Contains checks further down, so "B 12" searches for "B12".
                term = term?.Replace(" ", "");
                // A row matches when either its batch number or its branch id is LIKE the term.
                Exp e1 = Exp.Like(Batch.Property.BatchNo.ToString(), term);
                Exp e2 = Exp.Like(Batch.Property.BranchId.ToString(), term);
                exp &= Exp.Or(e1, e2);
            }
            request.Filter(exp);
            // Ids is a comma-separated list of batch ids to leave out, and empty entries are
            // dropped: "12,,15," gives ["12","15"].
            var Ids_array = BatchIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            // The request has to carry its final filter before this call, because GetBatchQtyAsync
            // reads the filter from the request.
            var infoList = await GetBatchQtyAsync(request, ItemId, DCtype, BranchId);
            List<Batch> BatchList = new List<Batch>();
            if (Ids_array.Length > 0)
            {
                var Batch = new List<Batch>();
                // Ids are compared as strings, so each BatchId is turned into text before it is
                // checked against the exclusion array.
                Batch = infoList.Result.Where(x => !Ids_array.Contains(x.BatchId.ToString())).ToList();
                BatchList = Batch;
                if (!String.IsNullOrEmpty(term) && term != "undefined")
                {
                    BatchList.Clear();
                    BatchList = Batch.Where(y => y.BatchNo.ToString().Contains(term)).ToList();
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(term) && term != "undefined")
                {
                    // This second in-memory check is a case-sensitive Contains on the batch
                    // number, so it can reject rows that the database LIKE accepted through the
                    // BranchId match.
                    BatchList = infoList.Result.Where(y => y.BatchNo.ToString().Contains(term)).ToList();
                }
                else
                {
                    BatchList = infoList.Result;
                }
            }
            List<Batch> model = new List<Batch>();
            // Labels are only built when the query returned rows; otherwise model stays empty and
            // the fallback options below are used.
            if (infoList != null && infoList.Result.Count > 0)
            {
                foreach (var info in BatchList)
                {
                    // isinvoice decides which quantity appears in the label: BatchQuantity when
                    // true, Quantity when false. With BatchNo "B7" and a quantity of 5 the label
                    // reads "Batch No.( B7 )Qty( 5 )". BatchQuantity is carried over either way.
                    if (isinvoice)
                    {
                        // For Sales, a batch whose shown quantity is zero is left out; every other
                        // invoice type lists all batches, including empty ones.
                        if (InvoiceType == "Sales")
                        {
                            if (info.BatchQuantity != 0)
                            {
                                model.Add(new Batch
                                {
                                    BatchId = info.BatchId,
                                    BatchNo = "Batch No.( " + info.BatchNo + " )Qty( " + info.BatchQuantity.ToString() + " )",
                                    BatchQuantity = info.BatchQuantity,
                                });
                            }
                        }
                        else
                        {
                            model.Add(new Batch
                            {
                                BatchId = info.BatchId,
                                BatchNo = "Batch No.( " + info.BatchNo + " )Qty( " + info.BatchQuantity.ToString() + " )",
                                BatchQuantity = info.BatchQuantity,
                            });
                        }

                    }
                    else
                    {
                        if (InvoiceType == "Sales")
                        {
                            if (info.Quantity != 0)
                            {
                                model.Add(new Batch
                                {
                                    BatchId = info.BatchId,
                                    BatchNo = "Batch No.( " + info.BatchNo + " )Qty( " + info.Quantity.ToString() + " )",
                                    BatchQuantity = info.BatchQuantity,
                                });
                            }
                        }
                        else
                        {
                            model.Add(new Batch
                            {
                                BatchId = info.BatchId,
                                BatchNo = "Batch No.( " + info.BatchNo + " )Qty( " + info.Quantity.ToString() + " )",
                                BatchQuantity = info.BatchQuantity,
                            });
                        }
                    }
                }
            }
            var options = new List<Option>();
            if (model.Count() > 0)
            {
                // Sales options carry the batch quantity as a fourth value; the later branches
                // rebuild the list either way.
                options = model.Select(obj => new Option(obj.BatchNo, obj.BatchNo.ToString(), obj.BatchId.ToString(), obj.BatchQuantity.ToString())).ToList();
                if (InvoiceType != "Sales")
                {
                    // Options for types other than Sales are built without the quantity value.
                    options = model.Select(obj => new Option(obj.BatchNo, obj.BatchNo.ToString(), obj.BatchId.ToString())).ToList();
                    if (DCtype == 1)
                    {
                        // DCtype 1 adds a "Create Batch" option with id "0" after the real
                        // batches, so the user can create a new batch.
                        options.Add(new Option("Create Batch", "Create Batch", "0", "0"));
                    }
                }
                else
                    options = model.Select(obj => new Option(obj.BatchNo, obj.BatchNo.ToString(), obj.BatchId.ToString(), obj.BatchQuantity.ToString())).ToList();
            }
            else
            {
                // With no batches to show, DCtype 1 still offers "Create Batch"; any other DCtype
                // gets a single "No result found" entry with id "0".
                if (DCtype == 1)
                {
                    options.Add(new Option("Create Batch", "Create Batch", "0", "0"));
                }
                else
                {
                    options.Add(new Option("No result found", "No result found", "0", "0"));
                }
            }
            var batchoption = new SelectResponse<List<Option>> { Result = options };
            return batchoption;
        }


        #region Price list import

        /// <summary>
        /// Returns a 417 error when the file type is not .csv or the file has no rows; otherwise
        /// the import work is scheduled and the message says whether it runs in the background.
        /// </summary>
        [ActionMethod(ApiName = "Import PriceList Data", AppName = "transact", Description = "To import data using Export Data", UniqueName = "galmelio_app_transact_pricelist_importdata", MethodName = "importpricelistdata", ParamName1 = "isalltenants", ModuleName = "pricelist", PackageName = "galmelio", EnableLog = true)]
        public async Task<ActionResponse<List<string>>> ImportPriceListDataAsync(ActionRequest request, Boolean IsAllTenants, Unibase.Core.Helpers.Files.Infos.File FilePath)
        {
            var _dataapiManager = DependencyConfig.Resolve<IDataApiManager>();
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            var _filehelper = DependencyConfig.Resolve<IFileHelper>();
            var log = new List<string>();
            DataTable dt = new DataTable();
            string Pathoffile = FilePath.FullName;
            var fileinfo = await _filehelper.GetFileInfoAsync(Pathoffile);
            // The check uses the FileType reported by the file helper, and it compares against
            // lowercase ".csv" exactly.
            if (fileinfo.FileType == ".csv")
            {
                DataTable s = await Unibase.Core.Helpers.ExcelHelper.ConvertCSVtoDataTableAsync(Pathoffile);
                dt = s;
            }
            else
            {
                return ActionResponse<List<string>>.CreateErrorResponse("417", "Only .CSV File is supported");
            }
            if (dt.Rows.Count != 0)
            {
                // The log entry starts as Processing and records the CSV row count as TotalCount,
                // so import progress can be checked against it.
                DataApiLog dataApiLogReq = new DataApiLog();
                dataApiLogReq.StatusCode = 0;
                string dataApiLogid = string.Empty;
                dataApiLogReq.ApiTypeId = 3;
                dataApiLogReq.ApiName = "PriceList Portability";
                dataApiLogReq.IsNew = true;
                dataApiLogReq.TotalCount = dt.Rows.Count;
                dataApiLogReq.RefColumnName1 = "Import Status for Child Tenant";                
                dataApiLogReq.RefColumnValue1 = ImportStatus.Processing.ToString();
                var dataApiLogResult = await _dataapiManager.SaveDataApiLogAsync(request, dataApiLogReq);
                // dataApiLogid stays empty when the save fails or returns no result, and the
                // import then runs with an empty log id.
                if (dataApiLogResult.Status == ResponseStatus.Success)
                {
                    if (dataApiLogResult.Result != null)
                        dataApiLogid = dataApiLogResult.Result.ToString();
                }
                // The all-tenants path is called without await and does not get the log id; the
                // method then falls through to the "Price List Imported" response.
                if (IsAllTenants)
                {
                    ImportForAllTenantsAsync(request, dt);
                }
                else
                {
                    // RunUnibaseTaskAsync runs the import as a named task, and the response only
                    // promises a notification once it finishes.
                    await _reminderManager.RunUnibaseTaskAsync(request, "PriceList Portability import ", async () => await ImportAppDataAsync(request, dt, dataApiLogid));
                    return ActionResponse<List<string>>.CreateSuccessResponse("You will get notification once data imported");
                }

            }
            else
            {
                return ActionResponse<List<string>>.CreateErrorResponse("417", "No Records Found");
            }
            return ActionResponse<List<string>>.CreateSuccessResponse("Price List Imported");
        }

        /// <summary>
        /// Because this method returns void, callers cannot await it or see its exceptions. The
        /// task it starts runs ImportAppDataAsync once for each child tenant, using the same
        /// DataTable.
        /// </summary>
        public async void ImportForAllTenantsAsync(ActionRequest request, DataTable dt)
        {
            var _commonManager = DependencyConfig.Resolve<ICommonManager>();

            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();

            await _reminderManager.RunUnibaseTaskAsync(request, "PriceList Importing for child Tenants  ", () => _commonManager.ExecuteForAllChildTenantsAsync<DataTable, List<string>>(ImportAppDataAsync, request, dt, "PriceList Importing for child Tenants"));
        }

        /// <summary>
        /// Overload without a log id: it forwards an empty string as the log id.
        /// </summary>
        public async Task<ActionResponse<List<string>>> ImportAppDataAsync(ActionRequest request, DataTable dt)
        {
            return await ImportAppDataAsync(request, dt, string.Empty);
        }

        /// <summary>
        /// Entry point for rows that are already loaded: it skips the file-type check and the
        /// DataApiLog entry and passes an empty log id.
        /// </summary>
        public async Task<ActionResponse<List<string>>> ImportPriceListDataAsync(ActionRequest request, DataTable dt)
        {

            if (dt.Rows.Count != 0)
            {                
                var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
                await _reminderManager.RunUnibaseTaskAsync(request, "PriceList Portability import ", async () => await ImportAppDataAsync(request, dt, ""));
                return ActionResponse<List<string>>.CreateSuccessResponse("You will get notification once data imported");
            }
            else
            {
                return ActionResponse<List<string>>.CreateErrorResponse("417", "No Records Found");
            }            
        }
        #endregion
		
		#region Export
        /// <summary>
        /// Thin API wrapper; ExportdataAsync does all the work.
        /// </summary>
        [SelectMethod(ApiName = "pricelist export ", AppName = "transact", Description = "pricelist export", UniqueName = "galmelio_app_transact_pricelist_exportdata", MethodName = "export", ModuleName = "pricelist", PackageName = "galmelio", ParamName1 = "pricelistid")]
        public async Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> ExportAsync(SelectRequest selectRequest, long id)
        {
            return await ExportdataAsync(selectRequest, id);
        }

        public async Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> ExportdataAsync(SelectRequest selectRequest, long id)
        {
            var pricelist = await GetPriceListAsync(selectRequest, id);
            // Price codes are loaded for the list's LOB; if the price list is not found, LobId 0
            // is used and the method returns null further down.
            var pricecode = await GetPriceCodesAsync(selectRequest, pricelist.Result?.LobId ?? 0);
            List<PriceCode> pricecodedata = pricecode.Result;
            List<string> caseStatements = new List<string>();
            if (pricelist.Result != null)
            {
                var sqlBuilder = new StringBuilder();

                sqlBuilder.Append("SELECT it.itemname, it.sku, x.* FROM galmeliotransact_items it ")
            .Append("INNER JOIN galmeliotransact_products p ON p.productid = it.productid ")
            .Append("LEFT OUTER JOIN (SELECT p.itemid, m.mrp, p.listprice, p.purchaseprice, t.* ")
            .Append("FROM (SELECT pricevalueid");

                if (pricecodedata != null && pricecodedata.Count > 0)
                {
                    // Each price code turns into one pivot column: MAX picks that code's value
                    // within each pricevalueid group. Quotes are doubled so that a name such as
                    // Dealer's becomes 'Dealer''s' as the literal and "Dealer's" as the column
                    // alias.
                    caseStatements = pricecodedata.Select(data => $"MAX(CASE WHEN pricecodename = '{data.PriceCodeName?.Replace("'", "''")}' THEN pricevalue END) AS \"{data.PriceCodeName?.Replace("\"", "\"\"")}\"").ToList();

                    sqlBuilder.Append(", ").Append(string.Join(", ", caseStatements));
                }

                // Subquery t groups custom prices by pricevalueid. The RIGHT JOIN keeps price
                // values that have no custom prices, and the LEFT JOIN to mrps adds the MRP when
                // one exists.
                sqlBuilder.Append(" FROM GalmelioTransact_customprices ")
                    .Append("INNER JOIN galmeliotransact_pricecodes ON GalmelioTransact_customprices.pricecodeid = galmeliotransact_pricecodes.pricecodeid ")
                    .Append("GROUP BY pricevalueid ")
                    .Append("ORDER BY pricevalueid) t ")
                    .Append("RIGHT JOIN GalmelioTransact_PriceValues p ON p.pricevalueid = t.pricevalueid ")
                    .Append("LEFT JOIN galmeliotransact_mrps m ON m.mrpid = p.mrpid ")
                    .Append("WHERE p.pricelistid = ").Append(id).Append(") x ")
                    .Append("ON it.itemid = x.itemid ")
                    .Append("WHERE p.lobid = ").Append(pricelist.Result.LobId).Append(" AND it.statusid = 1 ")
                    .Append("ORDER BY it.itemid ASC");

                string sql = sqlBuilder.ToString();

                DataTable total = await GetDataTableAsync(selectRequest, sql.ToString());
                // Both internal key columns are removed, so the CSV holds only the item name, SKU,
                // MRP, list and purchase prices and one column per price code.
                total.Columns.Remove("pricevalueid");
                total.Columns.Remove("itemid");

                // Every character that is not a letter or digit becomes an underscore, so
                // "Retail-A B" gives the file name "Retail_A_B".
                string Modified_PriceListName = Regex.Replace(pricelist.Result.PriceListName, "[^0-9a-zA-Z]", "_");

                IFileHelper fileHelper = DependencyConfig.Resolve<IFileHelper>();
                // The CSV is written to a temporary folder created for the caller's tenant.
                string folderPath = fileHelper.CreateTempPath(selectRequest.Identity.TenantId);

                var filePathRes = await Unibase.Core.Helpers.ExcelHelper.ConvertDataTableToCsvAsync(folderPath, total, Modified_PriceListName);
                string filePath = filePathRes.Result;

                var fileInfo = await fileHelper.GetFileInfoAsync(filePath);
                var response = new SelectResponse<Unibase.Core.Helpers.Files.Infos.File> { Result = fileInfo };
                return response;
            }
            // Reached only when the price list lookup returned no result.
            return null;
        }

        #endregion 

        #region Inventory Get batch list

        public async Task<SelectResponse<Batch>> GetBatchByBatchNoAsync(SelectRequest request, string Batchno)
        {
            // The filter is set to the batch-number match alone, so any filter already on the
            // request is dropped, unlike the lookup below.
            Exp exp = Exp.EqString(Batch.Property.BatchNo.ToString(), Batchno);
            request.Filter(exp);
            return await GetSingleAsync<Batch>(request);
        }
        #endregion
        public async Task<SelectResponse<Batch>> GetBatchByBatchNoandItemIdAsync(SelectRequest request, string Batchno, long ItemId)
        {
            // The existing request filter is kept, and the batch number and item id are ANDed onto
            // it, so the same batch number used under different items resolves to one row.
            Exp exp = request.Filter();
            exp &= Exp.And(Exp.Eq(Batch.Property.BatchNo.ToString(), Batchno),
                           Exp.Eq(Batch.Property.ItemId.ToString(),ItemId)
                          );
            request.Filter(exp);
            return await GetSingleAsync<Batch>(request);
        }


    }
}
