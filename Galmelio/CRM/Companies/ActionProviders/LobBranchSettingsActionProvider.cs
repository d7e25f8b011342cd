/*
 * Saves per-branch ledger account settings for one line of business as a form action. The posted
 * form values and the lob-ledgers document parameter are read first. If the lob ledger is new, a
 * fresh update guid is generated and written back to its row. Existing
 * GalmelioTransact_LobLedgerSettings rows matching the request filter, the lob and that guid are
 * deleted. Seven setting rows are then inserted for each listed branch, and the incoming request
 * data is returned in a success response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Data;
using System.Linq;
using System.Linq.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Companies.ActionProviders
{
    /// <summary>
    /// Registered as a form action under Actions.LobBranchSettings, and ExecuteAsync does all of
    /// the work in one pass.
    /// </summary>
    public class LobBranchSettingsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.LobBranchSettingsActionProvider";
        public string FormActionName => "LobBranchSettings";
        public string Description => "LobBranchSettings ActionProvider";
        public UniqueKey UniqueId => Actions.LobBranchSettings;
        public int ActionType => (int)ActionProviderType.FormAction;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic idValue = providerObject.IdValue;
            ExpandoObject requestObject = providerObject.RequestObject;
            List<DocParameter> docParameterList = providerObject.DocParametersList;
            long pkValue = providerObject.DefaultPKValue;
            var context = DependencyConfig.Resolve<IDbContext>();
            var selectRequest = (SelectRequest)SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> requestData = requestObject;
            // The request object must carry both "RequestObj" (the form field values) and
            // "DocParameters", and a missing key makes the dictionary indexer throw.
            ExpandoObject newObject = requestData["RequestObj"];
            IDictionary<string, dynamic> requestParam = newObject;
            List<DocParameter> docParametersList = requestData["DocParameters"];
            // Find returns null when no parameter has this doc type, and the lookup of
            // "updateguid" below then fails.
            var docParameterDocType = docParametersList.Find(x => x.DocType == "galmeliotransact_lobledgers");
            // Neither value is changed later, so every row saved in the loop is inserted as a new
            // identity row.
            long id = 0;
            bool isNewEntity = true;

            // Index-aligned with settingValues1 and settingValues2, so entry j of each array
            // describes the same setting row and the order must stay in step.
            string[] settingNames = new string[] {"Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountSales",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_DiscountPurchase",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ExpenseSales",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ExpensePurchase",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_Adjustment",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ItemRecCredit",
                                                  "Galmelio_Extension_Transact_Ledger_LedgerSettingName_ItemRecDebit"};

            // The guid ties together all setting rows written by one save of this lob ledger.
            string updateguid = ((IDictionary<string, object>)docParameterDocType.Parameters)["updateguid"].ToString();
            // Each field is parsed from its string form: a non-numeric id throws FormatException.
            // A boolean setting must read "True" or "False" in any case, so "1" also throws.
            var lobLedgerId = Convert.ChangeType(requestParam["lobledgerid"].ToString(), Type.GetType("System.Int64"));
            var branchIds = Convert.ChangeType(requestParam["branchids"].ToString(), Type.GetType("System.String"));
            var lobId = Convert.ChangeType(requestParam["lobid"].ToString(), Type.GetType("System.Int64"));
            var discountsalesSetting = Convert.ChangeType(requestParam["discountsales_setting"].ToString(), Type.GetType("System.Boolean"));
            var discountpurchaseSetting = Convert.ChangeType(requestParam["discountpurchase_setting"].ToString(), Type.GetType("System.Boolean"));
            var discountsalesId = Convert.ChangeType(requestParam["discountsales_id"].ToString(), Type.GetType("System.Int64"));
            var discountpurchaseId = Convert.ChangeType(requestParam["discountpurchase_id"].ToString(), Type.GetType("System.Int64"));
            var expensesalesId = Convert.ChangeType(requestParam["expensesales_id"].ToString(), Type.GetType("System.Int64"));
            var expensepurchaseId = Convert.ChangeType(requestParam["expensepurchase_id"].ToString(), Type.GetType("System.Int64"));
            var adjustmentId = Convert.ChangeType(requestParam["adjustment_id"].ToString(), Type.GetType("System.Int64"));
            var itemreconcilcreditaccountid = Convert.ChangeType(requestParam["itemreconcilcreditaccountid"].ToString(), Type.GetType("System.Int64"));
            var itemreconcildebitaccountid = Convert.ChangeType(requestParam["itemreconcildebitaccountid"].ToString(), Type.GetType("System.Int64"));

            // The casts unbox the Int64 values produced by Convert.ChangeType.
            long[] settingValues1 = new long[] { (long)discountsalesId,
                                                 (long)discountpurchaseId,
                                                 (long)expensesalesId,
                                                 (long)expensepurchaseId,
                                                 (long)adjustmentId,
                                                 (long)itemreconcilcreditaccountid,
                                                 (long)itemreconcildebitaccountid};

            // Only the two discount settings carry a flag in settingvalue2, and the other five
            // store an empty string.
            string[] settingValues2 = new string[] { discountsalesSetting.ToString(), discountpurchaseSetting.ToString(), "", "", "", "", "" };

            // Strips the outer pipes and splits on pipes or commas, so "|3|7|" becomes ["3","7"],
            // while an empty or "||" value becomes [""], which the loop skips.
            branchIds = branchIds.TrimStart('|').TrimEnd('|').Replace('|', ',').Split(',');

            // A zero id marks a lob ledger not yet linked to settings, so it gets a new guid
            // before any rows are written.
            if (lobLedgerId == 0)
            {
                updateguid = Guid.NewGuid().ToString();

                string primaryKeyColumn = "";
                dynamic primaryKeyId = 0;
                dynamic dctParams = new Dictionary<string, object>();

                var updateQuery = new Update(docParameterDocType.DocType);
                primaryKeyColumn = docParameterDocType.PrimaryKeyColumn;
                // The key value is read from the document parameters and converted to the type
                // named by Pk_DatatypeUniqueKey so the Where clause compares like types.
                primaryKeyId = Convert.ChangeType(((IDictionary<string, object>)docParameterDocType.Parameters)[primaryKeyColumn].ToString(), Type.GetType(docParameterDocType.Pk_DatatypeUniqueKey.ToString()));
                dctParams.Add("updateguid", @updateguid);
                updateQuery.Values(dctParams).Where(Exp.Eq(primaryKeyColumn, primaryKeyId));
                var editResult = await BaseManager._repository.ExecuteAsync(@request, updateQuery);
            }

            var selectQuery = new Select()
                        .AllColumns()
                        .From("GalmelioTransact_LobLedgerSettings");
            var pparams = new List<Parameter>();
            // Starts from whatever filter the incoming request already carries, then narrows it to
            // this lob and guid.
            Exp exp = selectRequest.Filter();
            exp = exp & Exp.Eq("lobid", lobId);
            exp = exp & Exp.Eq("updateguid", @updateguid);

            selectRequest.Filter(exp);
            var filter = selectRequest.GetSettings().Filter;
            var sql = selectQuery.Where(filter).ToString();
            // Parameters are supplied by these names alongside the SQL rendered from the filter.
            pparams.Add(new Parameter("@lobid", lobId));
            pparams.Add(new Parameter("@updateguid", @updateguid));
            var ldtTemp = await context.GetTableAsync(GetConnection(@request), sql, InstructionType.Text, pparams);
            var ldt = ldtTemp;
            List<Dictionary<string, dynamic>> jsonResult = JsonHelper.ToJson(ldt);

            // Prior rows are deleted one by one by primary key, so saving again replaces the
            // settings instead of duplicating them. For a new lob ledger the fresh guid usually
            // matches nothing.
            for (int i = 0; i < jsonResult.Count; i++)
            {
                string tbName = "GalmelioTransact_LobLedgerSettings";
                string pkColName = "LobLedgerSettingId";
                string sqlQuery = $"DELETE FROM {tbName} WHERE {pkColName}=@PkId";
                pparams = new List<Parameter>();
                // JsonHelper output is read with the lower-case column name as the key.
                pparams.Add(new Parameter("@PkId", jsonResult[i]["lobledgersettingid"]));
                int impactedRecords = await context.ExecuteAsync(GetConnection(@request), sqlQuery, InstructionType.Text, pparams);
            }

            // Each non-empty branch gets one row per setting, so the branches "3" and "7" produce
            // 14 inserted rows.
            for (int i = 0; i < branchIds.Length; i++)
            {
                var branchId = branchIds[i];

                if (branchId.ToString() != "")
                {
                    for (int j = 0; j < settingNames.Length; j++)
                    {
                        EntityOptions entityOptions = new EntityOptions
                        {
                            IsIdentity = true,
                            IsNewEntity = isNewEntity,
                            TableName = "GalmelioTransact_LobLedgerSettings",
                            PkColumn = "LobLedgerSettingId",
                            IsExcludeFromAudit = false,
                            Id = id
                        };


                        dynamic entityObj = new Dictionary<string, dynamic>();
                        entityObj.Add("settingname", @settingNames[j]);
                        // A branch id that is not numeric throws here, after earlier rows for this
                        // save may already be written.
                        entityObj.Add("branchid", Convert.ToInt64(branchId));
                        entityObj.Add("lobid", lobId);
                        entityObj.Add("settingvalue1", settingValues1[j]);
                        // Boolean text is lower-cased, so "True" is stored as "true".
                        entityObj.Add("settingvalue2", string.IsNullOrEmpty(settingValues2[j]) ? "" : settingValues2[j].ToString().ToLower());
                        entityObj.Add("updateguid", @updateguid);
                        // These entries repeat the id and new-entity flag from entityOptions
                        // inside the saved object.
                        entityObj.Add("__Id", id);
                        entityObj.Add("__IsNewEntity", isNewEntity);
                        entityObj.Add("statusid", 0);

                        var entity = await BaseManager._repository.SaveAsync(request, entityOptions, entityObj);
                    }
                }
            }

            // The response echoes the request data and default primary key rather than the rows
            // just written.
            var response = new FormActionResponse();

            response.Obj = requestData as ExpandoObject;
            response.PkValue = pkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("LobBranchSettings Saved Successfully", response);
        }

        /// <summary>
        /// No apps are listed for this provider.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
