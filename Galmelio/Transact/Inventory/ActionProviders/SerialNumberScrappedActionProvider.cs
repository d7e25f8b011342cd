/*
 * Marks one serial-numbered stock record as scrapped when a form action runs. ExecuteAsync reads
 * the serial number from the form's request object, loads its stock record and checks the stock
 * status, stock type and the item's stage-validation setting. If those checks pass, it sets the
 * stock row to the Scrapped status and stage, then stamps the matching coupon rows with the scrap
 * date, stage and user. All SQL runs through one resolved IDbContext on the request's connection,
 * so each update depends on the checks before it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Registered as a form action provider; the JsonIgnore attributes below keep these descriptor
    /// properties out of System.Text.Json output.
    /// </summary>
    public class SerialNumberScrappedActionProvider : Unibase.Platform.Forms.Providers.BaseFormActionProvider, Unibase.Platform.Forms.Providers.IFormActionProvider
    {
        [System.Text.Json.Serialization.JsonIgnore]
        public string ControllerClass { get { return "Galmelio.CALBETRA.Providers.ActionProviders.SerialNumberScrappedActionProvider"; } }
        [System.Text.Json.Serialization.JsonIgnore]
        public string FormActionName { get { return "SerialNumber Scrapped"; } }

        [System.Text.Json.Serialization.JsonIgnore]
        public string Description { get { return "SerialNumber Scrapped"; } }
        /// <summary>
        /// Links this provider to the Actions.SerialNoScrapped key.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public Unibase.Platform.Keys.UniqueKey UniqueId { get { return Actions.SerialNoScrapped; } }

        [System.Text.Json.Serialization.JsonIgnore]
        public int ActionType { get { return 1; } }
        /// <summary>
        /// Returns an error response for the first failed check. If the serial number has no stock
        /// record, or the item query gives no row, nothing is updated, yet the success response is
        /// still returned.
        /// </summary>
        async public Task<Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExecuteAsync(Unibase.Platform.Data.ActionRequest request, Unibase.Platform.Forms.Providers.FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject Obj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long FormPKValue = providerObject.DefaultPKValue;
            // The ExpandoObject is viewed as a dictionary so that form fields can be tested and
            // read by name.
            IDictionary<string, dynamic> dictObj = Obj;

            IDcManager _dcManager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();
            Managers.IItemManager _itemManager = Unibase.Dependency.DependencyConfig.Resolve<Managers.IItemManager>();
            Unibase.Platform.Apps.Managers.IStageManager stageManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            // srequest is built once from the request and reused for every manager lookup below.
            Unibase.Platform.Data.SelectRequest srequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            // The form field stockid_serialno is required; without it the action fails at once.
            if (dictObj.ContainsKey("stockid_serialno"))
            {
                string SerialNo = dictObj["stockid_serialno"].ToString();
                // The two zeros are passed through as the method's remaining arguments.
                var SerialNoInfo = await _dcManager.GetStockbySerialNoAsync(srequest, SerialNo, 0, 0);
                if (SerialNoInfo.Result != null)
                {
                    // A serial number already in the Scrapped status is refused, so it cannot be
                    // scrapped twice.
                    if (SerialNoInfo.Result.StockStatusId == (int)Galmelio.Transact.Inventory.Enums.StockStatus.Scrapped)
                        return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", SerialNo + " Already Scrapped");
                    // Stock whose type is Transfer is refused as an invalid serial number.
                    if (SerialNoInfo.Result.StockTypeId == (int)Galmelio.Transact.Inventory.Enums.StockType.Transfer)
                        return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", "Invalid Serial No -" + SerialNo);
                    // Reads the item's itemvalidationsteps, the first selected column, which is
                    // later read as Rows[0][0].
                    var selectsql = @"select itemvalidationsteps ,itemid from galmeliotransact_items where itemid= @itemid";
                    var sql = new Unibase.Data.Sql.Select().FromQuery(selectsql).AllColumns();
                    List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                    Unibase.Platform.Data.IDbContext _dbContext = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                    parameters.Add(new Unibase.Data.Parameter("@itemid", SerialNoInfo.Result.ItemId));
                    // Stays 0 when the query returns null or no rows, and that skips all updates.
                    int ItemvalidationType = 0;
                    var infoList_TotalRecords1 = await _dbContext.GetTableAsync(GetConnectionAsync(request), sql.ToString(), Unibase.Data.Enums.InstructionType.Sql, parameters);
                    if (infoList_TotalRecords1 != null)
                    {
                        if (infoList_TotalRecords1.Rows.Count > 0)
                        {
                            // A stored value of 0 is treated as AllStages, so an item with no
                            // setting still goes through the stage check.
                            ItemvalidationType = Convert.ToInt32(infoList_TotalRecords1.Rows[0][0]);
                            if (ItemvalidationType == 0)
                            {
                                ItemvalidationType = (int)Galmelio.Transact.Inventory.Infos.Items.ItemCreationStageType.AllStages;
                            }
                        }
                    }
                    if (ItemvalidationType != 0)
                    {
                        // SpecificStages refuses stock whose status is 1, and AllStages refuses
                        // stock whose status is anything else. For example, with
                        // itemvalidationsteps 0 (so AllStages), a stock with status 1 goes on,
                        // while one with status 3 is refused with its StageName in the message.
                        // Any other setting skips both checks.
                        if (ItemvalidationType == (int)Galmelio.Transact.Inventory.Infos.Items.ItemCreationStageType.SpecificStages && SerialNoInfo.Result.StockStatusId == 1)
                        {
                            return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", SerialNo + " Serial Number which are in " + SerialNoInfo.Result.StageName + " ,can't be scrapped");
                        }
                        else if (ItemvalidationType == (int)Galmelio.Transact.Inventory.Infos.Items.ItemCreationStageType.AllStages && SerialNoInfo.Result.StockStatusId != 1)
                        {
                            return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", SerialNo + " Serial Number which are in " + SerialNoInfo.Result.StageName + " ,can't be scrapped");
                        }
                        var _Appmanager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                        Unibase.Data.ConnectionInfo connection = GetConnectionAsync(request);
                        // The serial numbers app must be installed, because its Scrapped stage
                        // gives the stage id written to the stock row.
                        var SerialNoAppInfo = await _Appmanager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SerialNumbers_App_SerialNumbers");
                        // Remains 0 when the app has no stage named Scrapped, and 0 is then
                        // written as the stage id.
                        long StageId = 0;
                        if (SerialNoAppInfo.Result != null)
                        {
                            var stageInfo = await stageManager.GetStageAsync(srequest, SerialNoAppInfo.Result.InstalledAppId, "Scrapped");
                            if (stageInfo.Result != null)
                            {
                                StageId = stageInfo.Result.StageId;
                            }

                            // The current user becomes the stock's current in-charge.
                            var updateParameters = new List<Unibase.Data.Parameter>();
                            updateParameters.Add(new Unibase.Data.Parameter("@stockstatusid", (int)Galmelio.Transact.Inventory.Enums.StockStatus.Scrapped));
                            updateParameters.Add(new Unibase.Data.Parameter("@currentinchargeid", request.Identity.UserId));
                            updateParameters.Add(new Unibase.Data.Parameter("@stageid", StageId));
                            updateParameters.Add(new Unibase.Data.Parameter("@stockid", SerialNoInfo.Result.StockId));
                            // Updates exactly the stock row found by serial number, with now()
                            // giving the database's own timestamp.
                            var updateitemsql = " update galmeliotransact_stocks set stockstatusid=@stockstatusid,lastupdateddate=now(),currentinchargeid=@currentinchargeid, stageid = @stageid where stockid=@stockid";
                            await _dbContext.ExecuteAsync(connection, updateitemsql, Unibase.Data.Enums.InstructionType.Sql, updateParameters);

                            // The coupon app is looked up only after the stock update has already
                            // run.
                            var CouponAppInfo = await _Appmanager.GetInstalledAppAsync(srequest, "Galmelio_Paybacks_Coupons_Coupons_App_Coupons");
                            if (CouponAppInfo.Result != null)
                            {
                                long couponstageid = 0;
                                string StageName = "Scrapped";
                                // Stage lookup by the same name Scrapped, but under the coupon
                                // app, so the id can differ from StageId.
                                var CouponStageInfo = await stageManager.GetStageAsync(srequest, CouponAppInfo.Result.InstalledAppId, "Scrapped");
                                if (CouponStageInfo.Result != null)
                                {
                                    couponstageid = CouponStageInfo.Result.StageId;
                                }
                                var Parameters = new List<Unibase.Data.Parameter>();
                                // The form must supply stockdate in a format DateTime.TryParse
                                // accepts. If it is missing or cannot be parsed, the stock row's
                                // update is rolled back and the scrap is refused.
                                if (!dictObj.ContainsKey("stockdate") || !DateTime.TryParse((string)dictObj["stockdate"]?.ToString(), out DateTime scrapdate))
                                {
                                    await request.RollbackTransactionAsync();
                                    return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", "Invalid Stock Date");
                                }
                                // scrapdate is assigned only on the successful TryParse path,
                                // which is why it is used only after that check.
                                Parameters.Add(new Unibase.Data.Parameter("@scrapdate", scrapdate));
                                Parameters.Add(new Unibase.Data.Parameter("@stageid", couponstageid));
                                Parameters.Add(new Unibase.Data.Parameter("@stagename", StageName));
                                Parameters.Add(new Unibase.Data.Parameter("@scrappedby", srequest.Identity.UserId));
                                Parameters.Add(new Unibase.Data.Parameter("@ref1", SerialNoInfo.Result.SerialNo));
                                // Matches coupons by ref1 equal to the stock's serial number, so
                                // zero, one or many coupon rows may change.
                                var updateCoupon = " update galmeliopaybacks_coupons set scrapdate = @scrapdate, lastupdateddate = now(), stageid = @stageid, stagename = @stagename, scrappedby = @scrappedby where ref1 = @ref1";
                                await _dbContext.ExecuteAsync(connection, updateCoupon, Unibase.Data.Enums.InstructionType.Sql, Parameters);
                            }
                            else
                            {
                                // Reached after the stock row update has executed; no rollback
                                // call is made on this path.
                                return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", "Coupon App Not Found");
                            }
                        }
                        else
                        {
                            // Reached before any update, so nothing has been written when this
                            // error returns.
                            return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", "Serial Number App Not Found");
                        }
                    }

                }

            }
            else
            {
                return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateErrorResponse("1", "SerialNo is Mandatory");
            }
            // The success response hands back the same form dictionary unchanged, together with
            // the form's default primary key value.
            Unibase.Platform.Forms.Providers.FormActionResponse returnresponse = new Unibase.Platform.Forms.Providers.FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = FormPKValue;

            return Unibase.Platform.Data.ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }
        /// <summary>
        /// Returns a new empty list on each read, so this provider names no applied apps.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                List<UniqueKey> appList = new List<UniqueKey>();
                return appList;
            }
        }
    }

}
