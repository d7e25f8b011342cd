/*
 * Turns a delivery note, given as a JSON string, into a saved sales invoice. The method looks up
 * the invoice create form, fills in invoice fields such as date, number and plant from the note's
 * own fields, and saves the result through the form manager. If the save fails, the method writes
 * an "Auto Invoice" entry to the data API log and returns an error. If it succeeds, it writes the
 * delivery note id onto the new invoice row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Managers;
using Unibase.Platform.DataSources.Requests;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager: BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// Maps a delivery note's JSON onto the sales invoice create form, saves it, logs a failed
        /// save to the API log and answers its error, else links the invoice to the delivery note
        /// and reports success.
        /// </summary>
        public async Task<ActionResponse<string>> AutoSave(ActionRequest request, string Description, int DcId, int DataApiLogId)
        {
            
            var statusRequest = SelectRequest.FromRequest(request);
            var dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            // The form is looked up before the description is checked, so the lookup runs even
            // when no save follows.
            var form = await formManager.GetFormAsync(statusRequest, "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm");
            // An empty description or "0" skips all work; a missing form is refused.
            if (form.Result != null && !string.IsNullOrEmpty(Description) && Description != "0")
            {
                dynamic obj = JsonHelper.DeserializeJson(Description, typeof(System.Dynamic.ExpandoObject));
                IDictionary<string, object> dict = (IDictionary<string, object>)obj;
                // The dictionary view of the ExpandoObject is the same object as obj, so keys
                // added here are saved too; Add throws if the JSON already holds "invoiceid".
                dict.Add("invoiceid", "0");

                if ((obj as IDictionary<string, object>).ContainsKey("discountamount"))
                {
                    // The amount is re-added as a decimal whatever type the JSON gave it; for
                    // example "12.50" becomes 12.50m.
                    var discountamount = (obj as IDictionary<string, object>)["discountamount"]?.ToString();
                    (obj as IDictionary<string, object>).Remove("discountamount");
                    // Blank, single-space or "null" text becomes 0m; any other non-numeric text
                    // makes Convert.ToDecimal throw.
                    if (discountamount != null && discountamount != "" && discountamount != " " && discountamount != "null")
                        (obj as IDictionary<string, object>).Add("discountamount", Convert.ToDecimal(discountamount));
                    else
                        (obj as IDictionary<string, object>).Add("discountamount", 0m);
                    discountamount = null;
                }


                (obj as IDictionary<string, object>).Add("isschedulerinvoice", true);
                // ExpandoObject keys are case-sensitive, so "ShipFrom" marks PascalCase input, and
                // that branch also needs "DcDate" and "RefNo" or the lookups throw.
                if ((obj as IDictionary<string, object>).ContainsKey("ShipFrom"))
                {
                    dict.Add("InvoiceDate", Convert.ToDateTime(dict["DcDate"].ToString()));
                    dict.Add("PlantCode", dict["ShipFrom"].ToString());
                    dict.Add("InvoiceNo", dict["RefNo"].ToString());
                }
                else
                {
                    // In lowercase input, date and number each fall back separately between cases.
                    if((obj as IDictionary<string, object>).ContainsKey("DcDate"))
                        dict.Add("InvoiceDate", Convert.ToDateTime(dict["DcDate"].ToString()));
                    else
                        dict.Add("InvoiceDate", Convert.ToDateTime(dict["dcdate"].ToString()));
                    if ((obj as IDictionary<string, object>).ContainsKey("RefNo"))
                        dict.Add("InvoiceNo", dict["RefNo"].ToString());
                    else
                        dict.Add("InvoiceNo", dict["refno"].ToString());
                    // Only "shipfrom" is read here; it has no PascalCase fallback.
                    dict.Add("PlantCode", dict["shipfrom"].ToString());
                }

                // On success, Result is taken as the new invoice id and used in the update below.
                dynamic polResponse = await formManager.SaveDynFormAsync(request, form.Result.FormId, obj as System.Dynamic.ExpandoObject);
                if (polResponse.Status== ResponseStatus.Failure)
                {
                    var Dto = new DataApiLog();
                    Dto.TenantName = "";
                    Dto.StackTrace = "";
                    Dto.InnerException = "";
                    Dto.StatusCode = 2;
                    Dto.ResponseObject = polResponse.Message.ToString();
                    // The entry reuses the caller's log id, with a fresh reference GUID.
                    Dto.DataApiLogId = DataApiLogId;
                    Dto.RefGuid = Guid.NewGuid().ToString();
                    Dto.RefId = 0;
                    Dto.ApiName = "Auto Invoice";
                    Dto.ExceptionMessage = "";
                    Dto.ApiTypeId = 3;
                    Dto.RefColumnName1 = "TenantId";
                    Dto.RefColumnValue1 = request.Identity.TenantId.ToString();
                    Dto.RefColumnName2 = "Tenant Name";
                    Dto.RefColumnValue2 = request.Identity.Name;
                    Dto.ErrorCount = 0;
                    Dto.TenantName = "";
                    await dataApiManager.SaveApiLogItemAsync(request, Dto);
                    Dto = null;
                    return ActionResponse<string>.CreateErrorResponse("1", polResponse.Message.ToString());
                }

                // Links only the invoice row whose invoiceid equals the saved id.
                var updateQuery = new Update("galmeliotransact_invoices").Value("dcid", DcId).Where(Exp.Eq("invoiceid", polResponse.Result));
                await _repository.ExecuteAsync(request, updateQuery);
            }
            else if (form.Result == null)
            {
                return ActionResponse<string>.CreateErrorResponse("1", "Invoice Form Not Found");
            }
            // Also reached when the description was empty or "0", so success is reported even
            // though nothing was saved.
            return ActionResponse<string>.CreateSuccessResponse("Invoice saved Successfully");

        }

       
    }
}
