/*
 * Converts stored Dc records into saved sales invoices. SaveSIPV1 queries Dc rows that are not
 * flagged as scheduler invoices, have a non-null Description and have a DcDate between FromDate
 * and ToDate, then loads the sales-invoice create form once. Each row's Description JSON is
 * reshaped into the form's field names and saved through the form manager. On a successful save,
 * the new invoice row is linked back to its Dc by writing dcid. Messages from successful saves are
 * returned in a success response, even when some or all rows fail.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Galmelio.Transact.Inventory.Managers
{
    partial class DcManager : Unibase.Platform.Managers.BaseManager_Ext, IDcManager
    {
        public async Task<ActionResponse<List<string>>> SaveSIPV1(ActionRequest request)
        {
            var sq = SelectRequest.FromRequest(request);
            List<string> responseMsg = new List<string>();
            // The caller's own filter is kept, and the conditions below are ANDed onto it, so they
            // can only narrow the result.
            var filter = sq.Filter();
            filter &= Exp.Eq(Dc.Property.IsSchedulerInvoice.ToString(), 0);
            filter &= !Exp.Null(Dc.Property.Description.ToString());
            filter &= Exp.Between(Dc.Property.DcDate.ToString(), FromDate, ToDate);
            // Sorting by dcid ascending means rows are converted in a stable order, oldest id
            // first.
            sq.SortBy(new SortList { new Sort("dcid", Unibase.Data.Enums.SortOrder.Ascending) });
            sq.Filter(filter);
            var res = await _repository.GetListAsync<Dc>(sq);
            var _formManager = DependencyConfig.Resolve<IFormManager>();

            if (res.Result != null && res.Result.Count > 0)
            {
                // The form is looked up once and reused for every row; if it is not found, no row
                // is saved and the list stays empty.
                var formResponse = await _formManager.GetFormAsync(sq, "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm");
                if (formResponse.Result != null)
                {
                    foreach (var item in res.Result)
                    {
                        // A Description of "0" is skipped the same way as an empty one.
                        if (!string.IsNullOrEmpty(item.Description) && item.Description != "0")
                        {
                            var dcId = Convert.ToInt64(item.DcId);
                            var json = Unibase.Core.Helpers.JsonHelper.DeserializeJson(item.Description, typeof(ExpandoObject), null);
                            // An ExpandoObject implements IDictionary, so dict, Props and json are
                            // one object, and keys added through any of them reach the saved
                            // payload.
                            IDictionary<string, object> dict = (IDictionary<string, object>)json;
                            dict.Add("invoiceid", "0");
                            IDictionary<string, dynamic> Props = json as IDictionary<string, dynamic>;
                            if (Props.ContainsKey("discountamount"))
                            {
                                var discPer = Props["discountamount"]?.ToString();
                                // The key is removed before re-adding because Add throws on an
                                // existing key. For example, "12.5" becomes 12.5m, while "", " "
                                // or "null" become 0m.
                                Props.Remove("discountamount");
                                if ((discPer != "") && (discPer != " ") && (discPer != "null") && (discPer != null))
                                {
                                    Props.Add("discountamount", Convert.ToDecimal(discPer));
                                }
                                else
                                {
                                    Props.Add("discountamount", Convert.ToDecimal(0));
                                }
                            }
                            Props.Add("isschedulerinvoice", true);
                            // Expando keys are case-sensitive. When ShipFrom exists, PascalCase
                            // DcDate and RefNo are read directly; otherwise each key falls back to
                            // its lowercase spelling on its own.
                            if (Props.ContainsKey("ShipFrom"))
                            {
                                dict.Add("InvoiceDate", Convert.ToDateTime(Props["DcDate"].ToString()));
                                dict.Add("PlantCode", Props["ShipFrom"].ToString());
                                dict.Add("InvoiceNo", Props["RefNo"].ToString());
                            }
                            else
                            {
                                if (Props.ContainsKey("DcDate"))
                                {
                                    dict.Add("InvoiceDate", Convert.ToDateTime(Props["DcDate"].ToString()));
                                }
                                else
                                {
                                    dict.Add("InvoiceDate", Convert.ToDateTime(Props["dcdate"].ToString()));
                                }

                                if (Props.ContainsKey("RefNo"))
                                {
                                    dict.Add("InvoiceNo", Props["RefNo"].ToString());
                                }
                                else
                                {
                                    dict.Add("InvoiceNo", Props["refno"].ToString());
                                }
                                // In this branch, PlantCode is always read from the lowercase
                                // shipfrom key.
                                dict.Add("PlantCode", Props["shipfrom"].ToString());
                            }

                            dynamic saveRes = await _formManager.SaveDynFormAsync(request, formResponse.Result.FormId, json as ExpandoObject);
                            if (saveRes.Status == ResponseStatus.Success)
                            {
                                // saveRes.Result is used as the new invoice's id to find the row
                                // that receives the dcid.
                                await _repository.ExecuteAsync(request, new Unibase.Data.Sql.Update("galmeliotransact_invoices").Value("dcid", dcId).Where(Exp.Eq("invoiceid", saveRes.Result)));
                                responseMsg.Add(saveRes.Message.ToString());
                                // A row whose save does not succeed adds no message and is not
                                // retried.
                                continue;
                            }

                        }
                    }
                }
            }
            // The response is a success even if nothing was saved; the list holds one message per
            // saved invoice.
            return ActionResponse<List<string>>.CreateSuccessResponse("Invoice saved Successfully", responseMsg);
        }
    }
}
