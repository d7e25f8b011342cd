/*
 * Runs before an item is saved: it turns the JSON held in the item's HSN field into a saved HSN
 * record and writes that record's id back onto the item request. Only the first entry of the list
 * is used. Its code is matched to an existing HSN id, its tax slab name to a tax slab id, and that
 * pair to an existing tax slab link row. These ids, or zero where nothing matched, are saved
 * through the HSN create form, and the id that save returns becomes the item's hsnid. A missing or
 * inactive slab, a missing form or a failed save ends the action with an error response instead.
 */
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.Transact.Providers.Inventory.ActionProviders
{
    public class ItemHSNPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get => "Galmelio.Transact.Providers.Inventory.ActionProviders.ItemHSNPreActionProvider"; }

        public string FormActionName { get => "ItemHSNPreAction"; }

        public string Description => "Item HSN Pre Action";
        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.ItemHSNPreAction;
        public int ActionType => 1;
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey> {
            Actions.Items
        };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var iDValue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;
            var requestDict = requestObject as IDictionary<string, object>;
            var context = DependencyConfig.Resolve<IDbContext>();
            var itemManager = DependencyConfig.Resolve<IItemManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            var taxManager = DependencyConfig.Resolve<ITaxManager>();
            var req = SelectRequest.FromRequest(request);
            var connInfo = GetConnectionAsync(request);
            // The HSN field holds JSON array text, not a plain code, so it is deserialized into a
            // list of Hsn objects.
            var name = requestDict["HSN"].ToString();
            var hsnLists = JsonHelper.DeserializeJson<List<Hsn>>(name);
            // With an empty array nothing is looked up or saved, and the request goes back
            // unchanged as a success.
            if (hsnLists.Count > 0)
            {
                var hSNCode = hsnLists[0].HSNCode;
                var effectiveDate = hsnLists[0].EffectiveDate;
                var taxSlabName = hsnLists[0].TaxSlabName;
                var description = hsnLists[0].Description;
                // Zero marks an id that no lookup found; these zeros are passed on to the form
                // save as they are.
                long hsnId = 0;
                var taxSlabId = 0L;
                long taxSlabsHsnId = 0;
                // Copies the chosen code onto the request under the lowercase key hsncode, next to
                // the original HSN field.
                requestDict["hsncode"] = hSNCode;
                var hsnResponse = await itemManager.GetHsnAsync(req, hSNCode);
                if (hsnResponse.Result != null)
                {
                    hsnId = hsnResponse.Result.HsnId;
                }
                if (!string.IsNullOrEmpty(taxSlabName))
                {
                    var taxSlabResponse = await taxManager.GetTaxeSlabByNameAsync(req, taxSlabName);
                    if (taxSlabResponse.Result != null)
                    {
                        taxSlabId = taxSlabResponse.Result.TaxSlabsId;
                        // A slab with StatusId 2 is rejected as inactive, even though its id was
                        // already found.
                        if (taxSlabResponse.Result.StatusId == 2)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", taxSlabName + " " + "TaxSlab Is InActive..");
                        }
                        // The link lookup runs only when both the HSN and the slab were found;
                        // otherwise taxSlabsHsnId stays 0.
                        if (hsnId != 0 && taxSlabId != 0)
                        {
                            var query = new Select()
                                .From("galmeliotransact_taxslabhsns")
                                .Where("taxslabid", taxSlabId)
                                .Where("hsnid", hsnId)
                                .Columns("taxslabhsnid");
                            // Reads the taxslabhsnid of the row that joins this slab id with this
                            // HSN id.
                            taxSlabsHsnId = await context.ExecuteScalarAsync<long>(connInfo, query.ToString(), InstructionType.Text, query.GetParameters(SqlDialect.Default()));

                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Tax Slab - '" + taxSlabName + "' not found. Please Contact Support Team");
                    }
                }
                else
                {
                    // Reached when the entry has no tax slab name, so the message shows an empty
                    // name in quotes.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Tax Slab - '" + taxSlabName + "' not found");
                }

                var formName = "Galmelio_Extension_Transact_HSN_App_HSN_CreateForm";
                long hsnFormId = 0;
                var hsnFormResponse = await formManager.GetFormAsync(req, formName);
                if (hsnFormResponse.Result != null)
                {
                    hsnFormId = hsnFormResponse.Result.FormId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "HSN Form Not Found");
                }

                // The save always sends the looked-up ids plus fixed "0" strings for the series,
                // code and parent fields. hsnId is sent under both hsnid and taxslab_hsnid.
                dynamic hsnFormObject = new ExpandoObject();
                hsnFormObject.taxslabid_taxslabsname = taxSlabName;
                hsnFormObject.seriesid_Name = "0";
                hsnFormObject.taxslabhsnid = taxSlabsHsnId;
                hsnFormObject.code = "0";
                hsnFormObject.hsnid = hsnId;
                hsnFormObject.hsnparentid = "0";
                hsnFormObject.taxslab_hsnid = hsnId;
                hsnFormObject.taxslab_hsnparentid = "0";
                hsnFormObject.hsncode = hSNCode;
                hsnFormObject.taxslabid = taxSlabId;
                hsnFormObject.effectivedate = effectiveDate;
                hsnFormObject.description = description;

                var formResponse = await formManager.SaveDynFormAsync(request, hsnFormId, hsnFormObject);
                // An error from the form save is passed on with the save's own message.
                if (formResponse.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", formResponse.Message);
                }
                else
                {
                    // The save result is read as text and parsed. If it is not a number, TryParse
                    // sets hsnId to 0, and that 0 is stored as the item's hsnid.
                    long.TryParse(formResponse.Result.ToString(), out hsnId);
                    requestDict["hsnid"] = hsnId;
                }
            }
            var obj = new FormActionResponse();
            // Returns the request dictionary, including any hsncode and hsnid written above, with
            // the default primary key value.
            obj.Obj = requestDict as ExpandoObject;
            obj.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", obj);
        }
    }
}
