/*
 * SaveDcAsync inserts or updates one row of galmeliotransact_dcs by filling a parameter dictionary
 * and passing it to the repository. A record with DcId 0 is new: its app, branch and number series
 * are chosen from DcTypeId, and a document number and template are resolved before any header
 * fields are added. An existing record instead keeps the TemplateId, SeriesId and DcNo already
 * stored for it. Both paths then add the shared header fields, the installed app and its first
 * stage, and the contact columns. After the save, the method reloads the record and may
 * recalculate delivered quantities on the linked order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Unibase.Platform.Forms.Managers;
using Galmelio.Transact.Orders.Managers;
using Unibase.Dependency;
using Galmelio.Transact.Automation.Managers;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Series.Requests;
using Dc = Galmelio.Transact.Inventory.Infos.Dc;
namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Returns an error response with code "1" if number generation fails, if no series can be
        /// found, or if the repository save fails; otherwise it returns the record as reloaded
        /// after the save.
        /// </summary>
        public async Task<ActionResponse<Dc>> SaveDcAsync(ActionRequest request, Galmelio.Transact.Inventory.Requests.Dc obj)
        {
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
            bool isNew = true;
            var selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            string dcNo = "";
            long OrganizationId = 0;
            // Keys are added with Dictionary.Add, which throws on a duplicate key, so each key
            // must be added exactly once on whichever path runs.
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            int status = 1;
            parameter.Add("statusid", status);
            // A placeholder is added here and overwritten by the indexer further down; calling Add
            // again for this key would throw.
            parameter.Add("OrganizationId", OrganizationId);
            parameter.Add("DcTypeId", obj.DcTypeId);
            string DcTypeName = "DC";
            // DcTypeName is only used as the prefix of the error message returned when no series
            // is available.
            if (obj.DcTypeId == 1) DcTypeName = "GRN";
            if (obj.DcId == 0)
            {
                parameter.Add("__IsNewEntity", true);
                parameter.Add("__Id", 0);
                string templateSettingName = "";
                string AppUniqueName = null;
                long BranchId = 0;
                // A GRN (type 1) uses the ship-to address as its branch and a DC (type 2) uses the
                // ship-from address; any other type leaves AppUniqueName null and BranchId 0.
                if (obj.DcTypeId == 1)
                {
                    AppUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
                    BranchId = obj.ShipToAddressId;
                }
                else if (obj.DcTypeId == 2)
                {
                    AppUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    BranchId = obj.ShipFromAddressId;
                }

                var _appManager = DependencyConfig.Resolve<IAppManager>();
                var installedappInfo = await _appManager.GetInstalledAppAsync(selectRequest, AppUniqueName);

                // This branch runs only for new records, so any DcNo sent by the caller is
                // discarded and the empty-number check below takes the series path.
                if (obj.DcId == 0)
                    obj.DcNo = "";
                var seriesManager = DependencyConfig.Resolve<ISeriesManager>();

                if (string.IsNullOrEmpty(obj.DcNo))
                {
                    // The series is chosen in this order: the SeriesId the caller passed, then the
                    // first series setting for the LOB, branch and app, then the first active
                    // series of the app.
                    if (obj.SeriesId != 0)
                    {
                        var seriesInfo = await seriesManager.GetSeriesAsync(selectRequest, obj.SeriesId);

                        // If the requested series is not found, dcNo stays "" and an empty DcNo is
                        // saved with the caller's SeriesId.
                        if (seriesInfo.Result != null)
                        { 

                            // The generator is given the table and column that hold the number,
                            // along with the current time as the transaction date.
                            Unibase.Platform.Series.Requests.GenerateSeries _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries()
                            {
                                SeriesId = seriesInfo.Result.SeriesId,
                                TransactionDate = DateTime.Now,
                                TableName = "galmeliotransact_dcs",
                                SeriesColumnName = "dcno",
                            };
                            var SeriesCodeInfo = await seriesManager.GenerateSeriesCodeAsync(request, _generateReq);

                            // Returning here stops the save before any row is written, so no
                            // record is created without a number.
                            if (SeriesCodeInfo.Status == ResponseStatus.Failed)
                            {
                                return ActionResponse<Dc>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                            }
                            dcNo = SeriesCodeInfo.Result.SeriesCode;
                        }

                        parameter.Add("DcNo", dcNo);
                        parameter.Add("SeriesId", obj.SeriesId);
                    }
                    else if (obj.SeriesId == 0)
                    {
                        var settingManager = DependencyConfig.Resolve<IRuleManager>();
                        // Series settings are looked up by LobId, the branch chosen above and the
                        // installed app; only the first entry is used.
                        var seriessettinginfo = await settingManager.GetSeriesSettingsAsync(selectRequest, obj.LobId, BranchId, installedappInfo.Result.InstalledAppId);

                        if (seriessettinginfo.Result.Count > 0)
                        {

                            Unibase.Platform.Series.Requests.GenerateSeries _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries()
                            {
                                SeriesId = seriessettinginfo.Result[0].SeriesId,
                                TransactionDate = DateTime.Now,
                                TableName = "galmeliotransact_dcs",
                                SeriesColumnName = "dcno",
                            };

                            var SeriesCodeInfo = await seriesManager.GenerateSeriesCodeAsync(request, _generateReq);

                            if (SeriesCodeInfo.Status == ResponseStatus.Failed)
                            {
                                return ActionResponse<Dc>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                            }
                            dcNo = SeriesCodeInfo.Result.SeriesCode;

                            parameter.Add("DcNo", dcNo);
                            parameter.Add("SeriesId", seriessettinginfo.Result[0].SeriesId);
                        }
                        else
                        {
                            // When no setting exists, the first active series of the installed app
                            // is used instead.
                            var _SeriesInfo = await seriesManager.GetActiveSeriesListAsync(selectRequest, 0, installedappInfo.Result.InstalledAppId);

                            if (_SeriesInfo.Result != null && _SeriesInfo.Result.Count > 0)
                            { 
                                Unibase.Platform.Series.Requests.GenerateSeries _generateReq = new Unibase.Platform.Series.Requests.GenerateSeries()
                                {
                                    SeriesId = _SeriesInfo.Result[0].SeriesId,
                                    TransactionDate = DateTime.Now,
                                    TableName = "galmeliotransact_dcs",
                                    SeriesColumnName = "dcno",
                                };

                                var SeriesCodeInfo = await seriesManager.GenerateSeriesCodeAsync(request, _generateReq);

                                if (SeriesCodeInfo.Status == ResponseStatus.Failed)
                                {
                                    return ActionResponse<Dc>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                                }
                                dcNo = SeriesCodeInfo.Result.SeriesCode;
                                parameter.Add("DcNo", dcNo);
                                parameter.Add("SeriesId", _SeriesInfo.Result[0].SeriesId);
                            }
                            else
                            {
                                // A new record with no setting and no active series is rejected
                                // before saving.
                                return ActionResponse<Dc>.CreateErrorResponse("1", DcTypeName + " Series Found");
                            }
                        }
                    }
                }
                else
                {
                    parameter.Add("SeriesId", obj.SeriesId);
                    parameter.Add("DcNo", obj.DcNo);
                }

                var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                List<string> settingString = new List<string>();
                settingString.Add(templateSettingName);
                var _templateManager = DependencyConfig.Resolve<ITemplateManager>();
                // The template setting is looked up with the same LOB, branch and app keys as the
                // series setting; a TemplateId of 0 is saved when none is found.
                var Templatesettinginfo = await _templateManager.GetTemplateSettingAsync(selectRequest, obj.LobId, BranchId, installedappInfo.Result.InstalledAppId);
                if (Templatesettinginfo.Result != null)
                {
                    parameter.Add("TemplateId", Templatesettinginfo.Result.TemplateId);
                }
                else
                {
                    parameter.Add("TemplateId", 0);
                }

            }
            else
            {
                // For an update, the template, series and number come from the stored record
                // rather than from obj, so an edit cannot change them.
                var dcifo = await GetDcAsync(selectRequest, obj.DcId);
                parameter.Add("__IsNewEntity", false);
                parameter.Add("__Id", obj.DcId);
                parameter.Add("TemplateId", dcifo.Result.TemplateId);
                parameter.Add("SeriesId", dcifo.Result.SeriesId);
                parameter.Add("DcNo", dcifo.Result.DcNo);
                isNew = false;
            }

            parameter.Add("DcDate", obj.DcDate);
            parameter.Add("LRNo", obj.LRNo);
            parameter.Add("LRDate", obj.DcDate);
            parameter.Add("OrderId", obj.OrderId);
            parameter.Add("ShipFromAddressId", obj.ShipFromAddressId);
            parameter.Add("ShipToAddressId", obj.ShipToAddressId);
            parameter.Add("DcStatusId", obj.DcStatusId);
            parameter.Add("RefNo", obj.RefNo);
            parameter.Add("LobId", obj.LobId);            
            parameter.Add("OrgContactId", obj.OrgContactId);
            // The indexer is used here because the key was already added at the start with 0.
            parameter["OrganizationId"] = obj.OrganizationId;
            parameter.Add("SalesPersonId", obj.SalesPersonId);
            parameter.Add("BillFromAddressId", obj.BillFromAddressId);
            parameter.Add("BillToAddressId", obj.BillToAddressId);
            parameter.Add("CompanyId", obj.CompanyId);
            // TransporterId and IsCustomerPaid are written as fixed values, whatever obj holds.
            parameter.Add("TransporterId", 0);
            parameter.Add("ShipperId", obj.ShipperId);
            parameter.Add("ShipmentDueDate", obj.ShipmentDueDate);
            parameter.Add("ShipmentDate", obj.ShipmentDate);
            parameter.Add("RefDate", obj.RefDate);
            parameter.Add("IsCustomerPaid", false);
            parameter.Add("PortabilityRefId", obj.PortabilityRefId);
            parameter.Add("IsSystemLock", obj.IsSystemLock);
            parameter.Add("ShipBranchId", obj.ShipBranchId);
            parameter.Add("ShipAddressId", obj.ShipAddressId);

            string appUniqueName = "";
            // This lookup also covers types 3 and 4, which map to the same two apps as types 1 and
            // 2; any other type queries with an empty name and skips InstalledAppId and StageId.
            if (obj.DcTypeId == 1 || obj.DcTypeId == 3)
            {
                appUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
            }
            else if (obj.DcTypeId == 2 || obj.DcTypeId == 4)
            {
                appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
            }

            var appManager = DependencyConfig.Resolve<IAppManager>();
            var InstalledAppInfo = await appManager.GetInstalledAppAsync(selectRequest, appUniqueName);
            if (InstalledAppInfo.Result != null)
            {
                parameter.Add("InstalledAppId", InstalledAppInfo.Result.InstalledAppId);

                var stageManager = DependencyConfig.Resolve<IStageManager>();
                // The first stage for this app and the DcStatusId is stored; if there is no such
                // stage, StageId is not added.
                var stageInfo = await stageManager.GetFirstStageAsync(selectRequest, InstalledAppInfo.Result.InstalledAppId, obj.DcStatusId);
                if (stageInfo.Result != null)
                {
                    parameter.Add("StageId", stageInfo.Result.StageId);
                }

            }

            List<string> usercolumns = new List<string>();
            var doctypeinfo = await docTypeManager.GetDocTypeByTableAsync(selectRequest, "galmeliotransact_dcs");
            // If no doc type is registered for the table, id 0 is passed to the property lookup.
            var docpropertiesinfo = await docTypeManager.GetDocPropertyByDocTypeIdAsync(selectRequest, doctypeinfo.Result == null ? 0 : doctypeinfo.Result.DocTypeId);
            // The names of doc properties flagged IsContact become the entity's UserColumns.
            var contactdocprops = docpropertiesinfo.Result.FindAll(s => s.IsContact).ToList();

            if (contactdocprops != null)
            {

                foreach (var docprop in contactdocprops)
                {
                    usercolumns.Add(docprop.DocPropertyName);
                }

            }

            // Id is 0 for a new record; IsIdentity lets the database assign the key, which is read
            // back from the save result below.
            EntityOptions options = new EntityOptions
            {

                Id = obj.DcId,
                IsIdentity = true,
                IsNewEntity = isNew,
                TableName = "galmeliotransact_dcs",
                PkColumn = "dcid",
                IsExcludeFromAudit = false,
                UserColumns = usercolumns,
            };

            var response = await _repository.SaveAsync(request, options, parameter);
            if (response.Status == ResponseStatus.Failed)
            {
                return ActionResponse<Dc>.CreateErrorResponse("1", response.Message);
            }
            // The repository result is expected to be a dictionary; for inserts it carries the new
            // key under "_Id".
            var data = response.Result as Dictionary<string, object>;
           
            long pkValue = obj.DcId;
            if (isNew)
            {
                // For a new record, pkValue is replaced with the generated key. For example,
                // saving DcId 0 that the database stores as 57 makes pkValue 57, and the reload
                // below fetches row 57.
                pkValue = Convert.ToInt64(data["_Id"]);
            }

            // Reloading returns the record as stored, including any values the database filled in,
            // rather than echoing obj.
            var deliveryChallanInfo = await GetDcAsync(selectRequest, pkValue);
            // Delivered quantities on the order are recalculated only when the record is not a
            // split DC and is linked to an order (OrderId not 0).
            if (!obj.IsSplitDc && obj.OrderId!=0)
            {
                await orderManager.Update_DeliveredQtyAsync(request, obj.OrderId);
            }

            string resultmessage = "";
            // Only type 1 gets the GRN message; types 2, 3 and 4 and any other type get the DC
            // message.
            if (obj.DcTypeId == 1)
            {
                resultmessage = "GRN saved Successfully";
            }
            else
            {
                resultmessage = "DC saved Successfully";
            }
            Dc deliveryinfo = deliveryChallanInfo.Result;
            return ActionResponse<Dc>.CreateSuccessResponse(resultmessage, deliveryinfo);
        }
    }
}
