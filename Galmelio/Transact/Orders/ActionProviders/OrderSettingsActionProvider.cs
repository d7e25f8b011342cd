/*
 * Saves one order setting for a set of branches and keeps the orders-settings table in line with
 * the request. ExecuteAsync reads the setting fields and a pipe-delimited branch list from the
 * request's RequestObj. It finds the branch-settings document parameter and, for a new record,
 * stamps that row with a fresh updateguid. Orders-settings rows that carry that guid but belong to
 * branches no longer in the list are deleted. For each listed branch, the setting is then
 * inserted, or updated if a row already matches on branch, line of business, setting name and
 * order type.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Enums;
using System.Collections;
using System.Linq;
using Unibase.Platform.Forms.Requests;
using Unibase.Data.Expressions;
using Galmelio.Transact.Orders.Constants;

namespace Galmelio.Transact.Orders.ActionProviders
{
    /// <summary>
    /// Form action provider behind the OrderSettings action. The descriptive properties identify it
    /// to the form framework, and ExecuteAsync does the work.
    /// </summary>
    public class OrderSettingsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region FormActionProvider Methods

        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Orders.OrderSettingsActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "OrderSettings";
            }
        }

        public string Description
        {
            get
            {
                return "OrderSettings ActionProvider";
            }
        }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                return Actions.OrderSettings;
            }
        }
        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets its inputs from providerObject.RequestObject, which must hold a "DocParameters"
        /// list and a "RequestObj" expando. Every database call goes through the connection for the
        /// incoming request.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            dynamic custom = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            long keyValue = providerObject.DefaultPKValue;
            var _db = DependencyConfig.Resolve<IDbContext>();
            var selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> request_dict = custom;
            // Precondition: a document parameter of type galmeliotransact_branchsettings must be
            // present, because orderPageParam is dereferenced without a null check.
            var orderPageParam = ((List<DocParameter>)request_dict["DocParameters"]).Find(x => (x.DocType == "galmeliotransact_branchsettings"));
            IDictionary<string, dynamic> requestObj = (ExpandoObject)request_dict["RequestObj"];
            long parameterId = 0;
            bool isNewEntity = true;
            bool calculateTax = false;
            string composite = "";
            // The guid on the branch-settings row groups every orders-settings row written from
            // it. It is replaced below when the record is new.
            var uniqueId = orderPageParam.Parameters["updateguid"].ToString();
            // A missing required key throws KeyNotFoundException. A value that cannot convert,
            // such as non-numeric text for an Int64, throws from Convert.ChangeType.
            var branchsettingid = Convert.ChangeType(requestObj["branchsettingid"].ToString(), Type.GetType("System.Int64"));
            var branchIds = Convert.ChangeType(requestObj["branchids"].ToString(), Type.GetType("System.String"));
            var LOBId = Convert.ChangeType(requestObj["lobid"].ToString(), Type.GetType("System.Int64"));
            var OrderTypeId = Convert.ChangeType(requestObj["ordertypeid"].ToString(), Type.GetType("System.Int32"));
            var settingName = Convert.ChangeType(requestObj["settingname"].ToString(), Type.GetType("System.String"));
            var settingValue = Convert.ChangeType(requestObj["settingvalue"].ToString(), Type.GetType("System.String"));
            var DCType = Convert.ChangeType(requestObj["dctype"].ToString(), Type.GetType("System.Int32"));
            var deviationQuantity = Convert.ChangeType(requestObj["deviationquantity"].ToString(), Type.GetType("System.Decimal"));
            var autoCreate = Convert.ChangeType(requestObj["autocreate"].ToString(), Type.GetType("System.Boolean"));
            // Only these two keys are optional. If absent, composite stays "" and calculateTax
            // stays false.
            if (requestObj.ContainsKey("compositepricetype")) composite = Convert.ChangeType(requestObj["compositepricetype"].ToString(), Type.GetType("System.String"));
            if (requestObj.ContainsKey("calculatetax")) calculateTax = Convert.ChangeType(requestObj["calculatetax"].ToString(), Type.GetType("System.Boolean"));
            // For example, "|3|7|" becomes "3|7", then "3,7", then ["3","7"]. An input such as
            // "3||7" gives ["3","","7"], and the empty entry is skipped by the loops below.
            branchIds = branchIds.TrimStart('|').TrimEnd('|').Replace('|', ',').Split(',');
            // A branchsettingid of 0 marks a new branch-settings record. It gets a new guid, which
            // is written back to its row by primary key before any orders-settings rows are read
            // or saved.
            if (branchsettingid == 0)
            {
                uniqueId = Guid.NewGuid().ToString();
                string pkColumn = "";
                dynamic pkValue = 0;
                dynamic updateValues = new Dictionary<string, object>();
                var update = new Update(orderPageParam.DocType);
                pkColumn = orderPageParam.PrimaryKeyColumn;
                // The primary key value is converted to the type named by the parameter's
                // Pk_DatatypeUniqueKey, so the Where clause compares like types.
                pkValue = Convert.ChangeType(orderPageParam.Parameters[pkColumn].ToString(), Type.GetType(orderPageParam.Pk_DatatypeUniqueKey));
                updateValues.Add("updateguid", uniqueId);
                update.Values(updateValues).Where(Exp.Eq(pkColumn, pkValue));
                _ = await BaseManager._repository.ExecuteAsync(request, update);
            }
            //Retriving order master
            var sqlSettings = new Select().AllColumns().From("galmeliotransact_orderssettings");
            var parameters = new List<Parameter>();
            Exp exp = selectRequest.Filter();
            // Combines any filter already on the request with "branch not in the submitted list"
            // and "same updateguid". The query therefore returns only rows for branches dropped
            // from this record.
            exp = exp & !Exp.In("branchid", branchIds);
            exp = exp & Exp.Eq("updateguid", uniqueId);
            selectRequest.Filter(exp);
            var expression = selectRequest.GetSettings().Filter;
            string orderTable = sqlSettings.Where(expression).ToString();
            //Deleting records
            for (int i = 0; i < branchIds.Length; i++)
            {
                // A parameter is added for each non-empty branch id and for the guid, and these
                // are passed with the generated SQL text.
                if (branchIds[i].ToString() != "")
                {
                    parameters.Add(new Parameter("@branchid_" + i, Convert.ToInt64(branchIds[i])));
                }
            }
            parameters.Add(new Parameter("@updateguid", uniqueId));
            var orderData = await _db.GetTableAsync(GetConnectionAsync(request), orderTable, InstructionType.SqlText, parameters);
            var json = JsonHelper.ToJson(orderData);
            // Each stale row is deleted one at a time by its ordersettingid, using a fresh
            // parameter list for each statement.
            for (int j = 0; j < json.Count; j++)
            {
                var tableName = "galmeliotransact_orderssettings";
                var primaryKey = "ordersettingid";
                var sql = "DELETE FROM " + tableName + " WHERE " + primaryKey + "=@PkId";
                parameters = new List<Parameter>
                {
                    new Parameter("@PkId",json[j]["ordersettingid"])
                };
                var DeletedCount = await _db.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.SqlText, parameters);
            }
            //Post New Data
            for (int z = 0; z < branchIds.Length; z++)
            {
                // Empty entries from the split list are skipped, so stray pipes create no rows.
                if (branchIds[z].ToString() != "")
                {
                    parameters = new List<Parameter>();

                    selectRequest = new SelectRequest(null);
                    exp = selectRequest.Filter();
                    // This reassignment discards the filter from the line above. The lookup
                    // therefore matches only on branch, lobid, settingname and ordertypeid, not on
                    // updateguid.
                    exp = Exp.Eq("branchid", Convert.ToInt64(branchIds[z]));
                    parameters.Add(new Parameter("@branchid", Convert.ToInt64(branchIds[z])));
                    exp = exp & Exp.Eq("lobid", LOBId);
                    parameters.Add(new Parameter("@lobid", LOBId));
                    exp = exp & Exp.Eq("settingname", settingName);
                    parameters.Add(new Parameter("@settingname", settingName));
                    exp = exp & Exp.Eq("ordertypeid", OrderTypeId);
                    parameters.Add(new Parameter("@ordertypeid", OrderTypeId));
                    selectRequest.Filter(exp);
                    expression = selectRequest.GetSettings().Filter;

                    sqlSettings = new Select().AllColumns().From("galmeliotransact_orderssettings");
                    string createdSetting = sqlSettings.Where(expression).ToString();
                    var settingData = await _db.GetTableAsync(GetConnectionAsync(request), createdSetting, InstructionType.SqlText, parameters);
                    var settingDataJson = JsonHelper.ToJson(settingData);
                    // If a row already matches, its first ordersettingid is reused and the save
                    // becomes an update. Otherwise parameterId 0 with isNewEntity true makes
                    // SaveAsync insert a new identity row.
                    if (settingDataJson.Count > 0)
                    {
                        parameterId = Convert.ToInt64(settingDataJson[0]["ordersettingid"]);
                        isNewEntity = false;
                    }
                    else
                    {
                        parameterId = 0;
                        isNewEntity = true;
                    }
                    // IsNewEntity and Id here are the same values passed as __IsNewEntity and __Id
                    // in the values dictionary. Both must agree for the save to target the right
                    // row.
                    var optionsViewModel = new EntityOptions
                    {
                        IsIdentity = true,
                        IsNewEntity = isNewEntity,
                        TableName = "galmeliotransact_orderssettings",
                        PkColumn = "ordersettingid",
                        IsExcludeFromAudit = false,
                        Id = parameterId
                    };
                    dynamic values = new Dictionary<string, object>();
                    values.Add("lobid", LOBId);
                    values.Add("branchid", Convert.ToInt64(branchIds[z]));
                    values.Add("ordertypeid", OrderTypeId);
                    values.Add("settingname", settingName);
                    values.Add("settingvalue", settingValue);
                    values.Add("dctype", DCType);
                    values.Add("updateguid", uniqueId);
                    values.Add("deviationquantity", deviationQuantity);
                    values.Add("autocreate", autoCreate);
                    values.Add("calculatetax", calculateTax);
                    values.Add("compositepricetype", composite);
                    values.Add("__Id", parameterId);
                    values.Add("__IsNewEntity", isNewEntity);
                    // Every saved row, whether inserted or updated, is written with statusid 0 and
                    // the current guid, which ties it to this branch-settings record for later
                    // cleanup.
                    values.Add("statusid", 0);
                    _ = await BaseManager._repository.SaveAsync(request, optionsViewModel, values);
                }
            }
            // The response echoes the original request dictionary unchanged and reports
            // DefaultPKValue, not any of the orders-settings ids just saved.
            var response = new FormActionResponse();
            response.Obj = (ExpandoObject)request_dict;
            response.PkValue = keyValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("OrdersSettings Saved Successfully", response); ;
        }
        /// <summary>
        /// Returns a new empty list on each access, so this provider names no applied apps.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey>();
        #endregion
    }
}
