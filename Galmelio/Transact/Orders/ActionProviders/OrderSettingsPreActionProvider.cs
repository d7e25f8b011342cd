/*
 * Checks an order-settings form before it is saved. It rejects a branch that already holds a
 * conflicting record, and it gives new records a fresh update GUID. It reads the posted fields as
 * a dictionary and splits the pipe-separated branch list. Then it runs up to three independent
 * checks, chosen by which id field is present: branch setting, purchase plan lob setting and lob
 * ledger setting. Each check asks the order manager for an existing record per branch and stops at
 * the first conflict. If no check fails, the same field object, possibly with an added update
 * GUID, is returned as a success.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Companies;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Orders.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Security;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public partial class OrderSettingsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as OrderSettingsPreActionProvider.cs gives them (that file stays out:
        // it is written against another platform's query objects).
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.OrderSettingsPreActionProvider";
        public string FormActionName => "OrderSettingsPreAction";
        public string Description => "OrderSettingsPreActionProvider";
        public UniqueKey UniqueId => Actions.OrderSettingsPre;
        public int ActionType => 1;
        /// <summary>
        /// A new empty list is built on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        public async Task<ActionResponse<FormActionResponse>> ActionExecute(ProviderObject providerObject, Request request)
        {
            long IdValue = providerObject.IdValue;
            dynamic RequestObject = providerObject.RequestObject;
            List<dynamic> DocParametersList = providerObject.DocParametersList;
            long DefaultPKValue = providerObject.DefaultPKValue;

            // These parameters are passed unchanged to every manager lookup below.
            var requestParameters = SelectRequest.FromRequest(request);

            // Same reference as the request object, so the updateguid values written below appear
            // in the object returned at the end.
            IDictionary<string, dynamic> obj = RequestObject;


            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            // Both stay 0 when their keys are absent, and that 0 is still passed to the lookups.
            long lobId = 0, vendorId = 0;
            if (obj.ContainsKey("lobid"))
            {
                // Convert.ToInt64 turns a null string into 0 but throws on an empty or non-numeric
                // one.
                lobId = Convert.ToInt64(Convert.ToString(obj["lobid"]));
            }

            // All checks are nested here, so a form without branchids passes with no lookups and
            // no update GUID.
            if (obj.ContainsKey("branchids"))
            {
                // For example, "12|15" gives "12" and "15"; empty entries are kept, and only the
                // purchase plan loop maps them to 0.
                var branchIds = Convert.ToString(obj["branchids"]).Split('|');

                if (obj.ContainsKey("branchsettingid"))
                {
                    var settingName = "";
                    if (obj.ContainsKey("settingname"))
                    {
                        settingName = Convert.ToString(obj["settingname"]);
                    }

                    var branchSettingId = Convert.ToInt64(Convert.ToString(obj["branchsettingid"]));
                    // An id of 0 marks a new record. A later check that also finds id 0 overwrites
                    // this updateguid.
                    if (branchSettingId == 0)
                    {
                        obj["updateguid"] = Guid.NewGuid().ToString();
                    }

                    // These two inventory-type settings are keyed by the lob's version GUID. Every
                    // other setting name is looked up by lob id.
                    if (settingName == "Galmelio_Extension_Transact_Orders_Setting_SalesInventoryType" || settingName == "Galmelio_Extension_Transact_Orders_Setting_PurchaseInventoryType")
                    {
                        for (int index = 0; index < branchIds.Length; index++)
                        {
                            var branchIdItem = Convert.ToInt64(Convert.ToString(branchIds[index]));
                            var updateGuid = "";

                            var lobManager = DependencyConfig.Resolve<ILobManager>();
                            // The same lob is fetched on every pass. If it is not found, this
                            // branch gets no conflict check.
                            var lobResponse = await lobManager.GetLobAsync(requestParameters, lobId);

                            if (lobResponse.Result != null)
                            {
                                updateGuid = lobResponse.Result.VersionGuid;

                                var inventorySetting = await orderManager.GetInventorySettingsAsync(requestParameters, updateGuid, settingName, branchIdItem);
                                if (inventorySetting.Result != null)
                                {
                                    // A conflict is a record on the same branch with a different
                                    // setting id, so re-saving the record being edited passes. For
                                    // example, editing id 7 and finding branch 12 with id 7 is
                                    // fine; finding id 9 is an error.
                                    if (branchIdItem == inventorySetting.Result.BranchId && branchSettingId != inventorySetting.Result.BranchSettingId)
                                    {
                                        var companyManager = DependencyConfig.Resolve<ICompanyManager>();
                                        // Branch id 0 is reported as "All", as is any branch the
                                        // company lookup cannot find.
                                        var branchName = "All";
                                        if (branchIdItem != 0)
                                        {
                                            var branchResponse = await companyManager.GetBranchAsync(requestParameters, branchIdItem);
                                            if (branchResponse.Result != null)
                                            {
                                                branchName = branchResponse.Result.BranchName;
                                            }
                                        }
                                        // Returns on the first conflicting branch, so later
                                        // branches in the list are not checked.
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch '" + branchName + "' Already Exists");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int index = 0; index < branchIds.Length; index++)
                        {
                            var branchIdItem = Convert.ToInt64(Convert.ToString(branchIds[index]));
                            // Here the branch name for the message comes from the setting record
                            // itself, with no company lookup.
                            var existingSetting = await orderManager.GetSettingByLobIdAsync(requestParameters, settingName, lobId, branchIdItem);
                            if (existingSetting.Result != null)
                            {
                                if (branchIdItem == existingSetting.Result.BranchId && branchSettingId != existingSetting.Result.BranchSettingId)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch '" + existingSetting.Result.BranchName + "' Already Exists");
                                }
                            }
                        }
                    }
                }

                // Runs independently of the branch setting check, so a form carrying both ids is
                // checked twice.
                if (obj.ContainsKey("purplanlobsettingid"))
                {
                    if (obj.ContainsKey("vendorid"))
                    {
                        vendorId = Convert.ToInt64(Convert.ToString(obj["vendorid"]));
                    }

                    var purPlanLobSettingId = Convert.ToInt64(Convert.ToString(obj["purplanlobsettingid"]));
                    if (purPlanLobSettingId == 0)
                    {
                        obj["updateguid"] = Guid.NewGuid().ToString();
                    }

                    for (int index = 0; index < branchIds.Length; index++)
                    {
                        long branchIdItem = 0;
                        // An empty entry, such as from a trailing pipe, becomes branch 0 here
                        // instead of throwing.
                        if (!string.IsNullOrEmpty(Convert.ToString(branchIds[index])))
                        {
                            branchIdItem = Convert.ToInt64(Convert.ToString(branchIds[index]));
                        }

                        // The branch id is passed as text to this lookup.
                        var existingPurchasePlanLoB = await orderManager.GetPurPlanLoBSettingsAsync(requestParameters, lobId, branchIdItem.ToString(), vendorId);
                        if (existingPurchasePlanLoB.Result != null)
                        {
                            if (branchIdItem == existingPurchasePlanLoB.Result.BranchId && purPlanLobSettingId != existingPurchasePlanLoB.Result.PurPlanLobSettingId)
                            {
                                // The message names both the branch and the vendor from the
                                // existing record.
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch '" + existingPurchasePlanLoB.Result.BranchName + "' Already Exists for Organization '" + existingPurchasePlanLoB.Result.VendorName + "'");
                            }
                        }
                    }
                }

                if (obj.ContainsKey("lobledgerid"))
                {
                    // These five keys are read without ContainsKey, so each must be present or the
                    // dictionary indexer throws.
                    var discountSalesId = Convert.ToInt64(Convert.ToString(obj["discountsales_id"]));
                    var discountPurchaseId = Convert.ToInt64(Convert.ToString(obj["discountpurchase_id"]));
                    var expenseSalesId = Convert.ToInt64(Convert.ToString(obj["expensesales_id"]));
                    var expensePurchaseId = Convert.ToInt64(Convert.ToString(obj["expensepurchase_id"]));
                    var adjustmentId = Convert.ToInt64(Convert.ToString(obj["adjustment_id"]));

                    // At least one of the five ids must be nonzero. If all are 0, the form is
                    // rejected before any lookup.
                    if (discountSalesId == 0 && discountPurchaseId == 0 && expenseSalesId == 0 && expensePurchaseId == 0 && adjustmentId == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Select any one option");
                    }

                    var lobLedgerId = Convert.ToInt64(Convert.ToString(obj["lobledgerid"]));

                    if (lobLedgerId == 0)
                    {
                        // A ledger id of 0 marks a new record and overwrites any updateguid set by
                        // the earlier checks.
                        obj["updateguid"] = Guid.NewGuid().ToString();
                    }

                    for (int index = 0; index < branchIds.Length; index++)
                    {
                        var branchIdItem = Convert.ToInt64(Convert.ToString(branchIds[index]));

                        // The ledger lookup uses only the lob and branch, with no setting name.
                        var existingLoBLedger = await orderManager.GetLobLedgerSettingAsync(requestParameters, lobId, branchIdItem);
                        if (existingLoBLedger.Result != null)
                        {
                            // Same conflict rule as above: same branch, different ledger id.
                            if (branchIdItem == existingLoBLedger.Result.BranchId && lobLedgerId != existingLoBLedger.Result.LobLedgerId)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch '" + existingLoBLedger.Result.BranchName + "' Already Exists");
                            }
                        }
                    }
                }
            }

            FormActionResponse formActionResponse = new FormActionResponse();
            // The as cast yields null if the request object is not an ExpandoObject.
            formActionResponse.Obj = obj as ExpandoObject;

            // The key returned is the provider's default key, not any id read from the form.
            formActionResponse.PkValue = DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);

        }
    }
}
