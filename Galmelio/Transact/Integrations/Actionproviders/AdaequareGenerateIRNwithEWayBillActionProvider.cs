/*
 * Runs as a post action on invoice forms that requests an e-invoice, with or without an e-way
 * bill, for one invoice through an external service and stores what comes back. ExecuteAsync reads
 * the invoice id, GST invoice type and e-way bill flag from the form request and passes them to
 * GenerateIRNwithEwayBillAsync. That method builds the payload with the e-invoice manager, sends
 * it with the seller GSTIN's credentials under service code "e-invoice_generateeinvoice", and
 * parses the reply as one of three result shapes. IRN and acknowledgement data are written by
 * UpdateEInvoiceAsync to rows in the einvoice table, and e-way bill data by UpdateEwayBillAsync to
 * rows in the ewaybill table. A separate stage-change handler looks up the invoice when the new
 * stage has RefStatusId 3.
 */
using Galmelio.Transact.Integrations.Enums;
using Galmelio.Transact.Integrations.EInvoice.Requests;
using Galmelio.Transact.Integrations.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.EInvoice.Infos;
using System.Globalization;

namespace Galmelio.Transact.Integrations.Actionproviders
{
    internal class AdaequareGenerateIRNwithEWayBillActionProvider : BaseFormActionProvider, IFormActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.AdaequareGenerateIRNwithEWayBillActionProvider"; }
        }



        public string FormActionName
        {
            get { return "E-Invoice with E-WayBill"; }
        }

        public string Description
        {
            get { return "E-Invoice with E-WayBill Post ActionProvider"; }
        }
        public int ActionType
        {
            get { return (int)FormActionProviderType.PostAction; }
        }
        public UniqueKey UniqueId
        {
            get { return Actions.IRNwithEwaybill; }
        }
        /// <summary>
        /// The action is offered only on the Invoice app.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                    Actions.Invoice
                };
            }
        }

        /// <summary>
        /// Returns one journal item's share of its journal's overall discount. The journal total
        /// sums rowtotal over products with inventorytypeid 1 or 2, and the discount sums
        /// rowdiscount over products whose inventorytypeid is not 1, 2, 5 or 7. The share is
        /// rowtotal / total * discount, cast to two decimals. It is 0 when the discount is 0 or the
        /// item's rowtotal is not positive. Example: rowtotal 400, total 1000, discount 50 gives
        /// 20.00.
        /// </summary>
        private async Task<DataTable> GetAddldiscountAsync(SelectRequest selectRequest, long journalitemid)
        {
            var sql = "select galmeliotransact_journalentries.journalid, galmeliotransact_journalitems.journalitemid, galmeliotransact_journalitems.rowtotal,galmeliotransact_journalitems.quantity," +
               "tp.overaldiscountamount, case when (overaldiscountamount<>0 and galmeliotransact_journalitems.rowtotal>0) then cast(galmeliotransact_journalitems.rowtotal/tp.totatlamount*overaldiscountamount as decimal (18,2)) else 0 end as addldiscount " +
               "from galmeliotransact_invoiceitems " +
            "inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid " +
            "inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid " +
            "inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid " +
            "inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid " +
            "inner join (select galmeliotransact_journalentries.journalid , sum(case when galmeliotransact_products.inventorytypeid in (1,2) then (case when galmeliotransact_journalitems.rowtotal=0 then 0 else galmeliotransact_journalitems.rowtotal end) else 0 end) totatlamount, "
             + "sum(case when galmeliotransact_products.inventorytypeid not in (1,2,5,7) then galmeliotransact_journalitems.rowdiscount else 0 end) as overaldiscountamount from galmeliotransact_invoiceitems "
             + "inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid "
             + "inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid "
             + "inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid "
             + "inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid "
             + "group by galmeliotransact_journalentries.journalid ) tp on tp.journalid= galmeliotransact_journalentries.journalid "
             + "where galmeliotransact_journalitems.journalitemid=" + journalitemid.ToString();
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var parameters = new List<Unibase.Data.Parameter>();
            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sql, Unibase.Data.Enums.InstructionType.Text, parameters);
            return dt;
        }



        /// <summary>
        /// Reply shapes are tried in order: IRNResult, then IRNDupResult, then IRNEWBERRResult.
        /// Each later shape is reached only when parsing or using the earlier one throws.
        /// </summary>
        public async Task<ActionResponse> GenerateIRNwithEwayBillAsync(ActionRequest request, long InvoiceId, string GSTInvoiceTypeId, bool isewaybill)
        {
            var selectRequest = SelectRequest.FromRequest(request);
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            var einvmanager = DependencyConfig.Resolve<IEInvoiceManager>();
            var eInvoiceObj = await einvmanager.GenerateIRNwithEwayBillPayLoadAsync(selectRequest, InvoiceId);
            // A missing payload returns the manager's own code and message, and nothing is sent.
            if (eInvoiceObj.Result == null)
            {
                return ActionResponse.CreateErrorResponse(eInvoiceObj.Code.ToString(), eInvoiceObj.Message);
            }
            // Without an e-way bill, an empty EwbDtls object is sent in place of the generated
            // details.
            if (!isewaybill)
                eInvoiceObj.Result.EwbDtls = new EwbDtls();
            // Serializing and then deserializing into an ExpandoObject hands the integrator a
            // dynamic payload that carries the serialized property names.
            var jsonstring = JsonSerializer.Serialize(eInvoiceObj.Result);
            dynamic expObj = JsonHelper.DeserializeJson(jsonstring, typeof(ExpandoObject)) as dynamic;

            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            var executeService = new ExecuteService();
            executeService.PayLoad = expObj;
            // A new Guid gives each call its own request id.
            var requestid = "GalmeLio_e-Invoice-" + Guid.NewGuid().ToString();
            var invoiceprint_info = await manager.GetInvoicePrintAsync(selectRequest, InvoiceId);
            var invoiceprintinfo = invoiceprint_info.Result;
            // The call stops only when both username and password are empty. A single empty value
            // still goes through.
            if (string.IsNullOrEmpty(invoiceprintinfo.EInvGstUserName) && string.IsNullOrEmpty(invoiceprintinfo.EInvGstPassword))
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Username and Password details are not found for this GSTINO:" + invoiceprintinfo.BillFrom_Gstno);
            }
            var headers = new Dictionary<string, object>();
            headers.Add("user_name", invoiceprintinfo.EInvGstUserName);
            headers.Add("password", invoiceprintinfo.EInvGstPassword);
            headers.Add("gstin", invoiceprintinfo.BillFrom_Gstno);
            headers.Add("requestid", requestid);
            executeService.Headers = headers;
            var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-invoice_generateeinvoice", executeService);
            var resultset = new IRNResult();
            // Integrator errors are returned with the ExpectationFailed code and the integrator's
            // message.
            if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), result.Message);
            }
            try
            {
                // A parsed reply with a null result returns code "407" with the reply's message.
                // That return sits inside the try, so it does not fall through to the other
                // shapes.
                resultset  = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNResult)) as IRNResult;
                if (resultset.result != null)
                    await UpdateEInvoiceAsync(request, InvoiceId, resultset, GSTInvoiceTypeId);
                else
                    return ActionResponse.CreateErrorResponse("407", resultset.message);
            }
            catch (Exception e)
            {
                try
                {
                    // The second shape carries a list of info entries. Only the first entry's
                    // InfCd is checked.
                    var dupresultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNDupResult)) as IRNDupResult;
                    // Only a DUPIRN info code is handled here; other codes in this shape are
                    // returned as an error without an update.
                    if (dupresultset.result[0].InfCd.ToUpper()=="DUPIRN")
                    {
                        // The filter restricts the lookup to an invoice whose e-invoice status is
                        // 1, the same status that UpdateEInvoiceAsync requires.
                        Exp exp = Exp.Eq("einvoicestatusid", 1);
                        selectRequest.Filter(exp);
                        var inv_info = await manager.GetInvoiceAsync(selectRequest, InvoiceId);
                        if (inv_info.Result != null) {
                            var invinfo = inv_info.Result;
                            // The duplicate's IRN is stored only when the invoice has none yet.
                            // Only Irn, AckNo and AckDt are copied, and no signed invoice or QR
                            // code is set on reqobj.
                            if (string.IsNullOrEmpty(invinfo.IRN))
                            {
                                var reqobj = new IRNResult();
                                reqobj.result = new EInvoice.Requests.result();
                                reqobj.result.Irn = dupresultset.result[0].Desc.Irn;
                                reqobj.result.AckNo = dupresultset.result[0].Desc.AckNo;
                                reqobj.result.AckDt = dupresultset.result[0].Desc.AckDt;
                                await UpdateEInvoiceAsync(request, InvoiceId, reqobj, GSTInvoiceTypeId);
                            }
                        }
                       

                    }
                    else
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "E-Invoice not generated: " + dupresultset.result[0].InfCd);
                }
                catch (Exception ep)
                {
                    // The third shape holds a generated IRN together with an e-way bill error. The
                    // IRN, acknowledgement and signed data are stored. The first error message of
                    // the first info entry is then returned as a success response, so ExecuteAsync
                    // reports the action as successful.
                    var ewberr = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNEWBERRResult)) as IRNEWBERRResult;
                    var msg1 = ewberr.info.FirstOrDefault().Desc.FirstOrDefault().ErrorMessage.ToString();
                    var reqobj = new IRNResult();
                    reqobj.result = new EInvoice.Requests.result();
                    reqobj.result.Irn = ewberr.result.Irn;
                    reqobj.result.AckNo = ewberr.result.AckNo;
                    reqobj.result.AckDt = ewberr.result.AckDt;
                    reqobj.result.SignedQRCode = ewberr.result.SignedQRCode;
                    reqobj.result.SignedInvoice = ewberr.result.SignedInvoice;
                    await UpdateEInvoiceAsync(request, InvoiceId, reqobj, GSTInvoiceTypeId);
                    return ActionResponse.CreateSuccessResponse(ewberr.info.FirstOrDefault().Desc.FirstOrDefault().ErrorMessage.ToString(), HttpStatusCode.ExpectationFailed.ToString());
                }


            }

            if (!isewaybill)
            {
                // Reached only after a stored IRN, not after any early return. Without an e-way
                // bill, any ewaybill rows for this invoice are removed.
                var q = "delete from galmeliotransact_ewaybill where invoiceid='" + InvoiceId.ToString() + "'";
                await ExecuteAsync(selectRequest, q, null);
            }
            // The e-way bill row is updated only when the reply has a non-zero number, a date and
            // a validity.
            if (resultset.result  != null && resultset.result .EwbDt != null && resultset.result .EwbNo!=0 && resultset.result .EwbValidTill !=null)
            {
                await UpdateEwayBillAsync(request, resultset, InvoiceId, eInvoiceObj.Result);
            }

            return ActionResponse.CreateSuccessResponse("Success", result.Message);
        }
        /// <summary>
        /// Writes IRN, acknowledgement number and date, signed invoice, signed QR code and audit
        /// fields. Only rows matching the invoice id with einvoicestatusid 1 change, so rows in any
        /// other status are left as they are.
        /// </summary>
        public async Task<ActionResponse> UpdateEInvoiceAsync(ActionRequest request, long InvoiceId, IRNResult ResultSet, string GSTInvoiceTypeId)
        {
            // AckDt is parsed with the invariant culture so the result does not depend on the
            // server's locale settings.
            DateTime acdt = Convert.ToDateTime(ResultSet.result.AckDt, System.Globalization.CultureInfo.InvariantCulture);
            Exp e = Exp.Eq("invoiceid", InvoiceId);
            e = e & Exp.Eq("einvoicestatusid", 1);
            var dict = new Dictionary<string, object>()
            {
                {"irn", ResultSet.result.Irn},
                {"ackdt", acdt},
                {"ackno", ResultSet.result.AckNo},
                {"lastupdatedby", request.Identity.UserId},
                {"lastupdateddate",DateTime.UtcNow},
                {"signedinvoice",ResultSet.result.SignedInvoice},
                {"signedqrCode",ResultSet.result.SignedQRCode},

            };

            var p = new Update("galmeliotransact_einvoice")
                        .Values(dict)
                        .Where(e);
            // _repository comes from the base provider and runs the update in the caller's request
            // context.
            var res = await _repository.ExecuteAsync(request, p);
            return ActionResponse.CreateSuccessResponse(res.Message, res);
        }

        /// <summary>
        /// The request object must be a dictionary holding a "RequestObj" dictionary with
        /// invoiceid, gstinvoicetypeid and isewaybill. A missing key throws KeyNotFoundException.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;

            var dictObj = (IDictionary<string, object>)obj;
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var journalid = Convert.ToInt64(requestObj["invoiceid"].ToString());
            var gstinvoicetype = requestObj["gstinvoicetypeid"].ToString();
            // The flag goes through its string form, so Convert.ToBoolean accepts only "True" or
            // "False" in any letter case and throws FormatException otherwise.
            var isewaybill = Convert.ToBoolean(requestObj["isewaybill"].ToString());
            var result = await GenerateIRNwithEwayBillAsync(request, journalid, gstinvoicetype, isewaybill);
            // On success the form keeps its default primary key and gets no object back. Any
            // failure is reported with code "401" and the inner message.
            if (result.Status == ResponseStatus.Success)
            {
                var formAction_res = new FormActionResponse();
                formAction_res.Obj = null;
                formAction_res.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse(result.Message, formAction_res);

            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("401", result.Message);
            }
        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
        /// <summary>
        /// Loads the stage identified by obj.NewId. For RefStatusId 3 it looks up the invoice by
        /// obj.Versionguid and returns an error when none exists. Other stages return a success
        /// response.
        /// </summary>
        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {

            var Versionguid = obj.Versionguid;
            var NewId = obj.NewId;
            var _stagemamager = DependencyConfig.Resolve<IStageManager>();
            var sRequest = SelectRequest.FromRequest(request);
            var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            if (stageinfo.Result.RefStatusId == 3)
            {
                var invresult = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid);
                if (invresult.Result == null)
                {
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice Data Not found");
                }
                long invoiceId = invresult.Result.InvoiceId;
                return null;
            }
            return ActionResponse.CreateSuccessResponse(HttpStatusCode.ExpectationFailed.ToString(), "success");
        }

        /// <summary>
        /// Fills the e-way bill row from the reply and from the payload that was sent. Buyer and
        /// seller state codes are parsed with Convert.ToInt32, which throws on non-numeric text.
        /// The place fields take the trade names (TrdNm).
        /// </summary>
        public async Task<ActionResponse> UpdateEwayBillAsync(ActionRequest request, IRNResult ResultSet, long InvoiceId, EInvoiceJsonObject obj)
        {
            var dict = new Dictionary<string, object>();
            var invmanager = DependencyConfig.Resolve<IInvoiceManager>();
            var selectRequest = SelectRequest.FromRequest(request);
            var invoiceprint_info = await invmanager.GetInvoicePrintAsync(selectRequest, InvoiceId);
            // dcid, refid and branchid are set only when invoice print data is found. Otherwise
            // those columns are not part of the update.
            if (invoiceprint_info.Result != null)
            {
                dict.Add("dcid", invoiceprint_info.Result.DcId);
                dict.Add("refid", invoiceprint_info.Result.InvoiceId);
                dict.Add("branchid", invoiceprint_info.Result.BranchId);
            }

            dict.Add("tostatecode", Convert.ToInt32(obj.BuyerDtls.Stcd));
            dict.Add("toplace", obj.BuyerDtls.TrdNm);
            dict.Add("toaddr1", obj.BuyerDtls.Addr1);
            dict.Add("fromstatecode", Convert.ToInt32(obj.SellerDtls.Stcd));
            dict.Add("fromplace", obj.SellerDtls.TrdNm);
            dict.Add("fromaddr1", obj.SellerDtls.Addr1);
            Exp e = Exp.Eq("invoiceid", InvoiceId);
            dict.Add("ewaybilldate", ResultSet.result.EwbDt);
            dict.Add("validupto", ResultSet.result.EwbValidTill);
            dict.Add("ewaybillno", ResultSet.result.EwbNo);
            dict.Add("lastupdatedby", request.Identity.UserId);
            dict.Add("lastupdateddate", DateTime.UtcNow);
            // This is an update keyed on invoiceid. If no ewaybill row exists for the invoice,
            // nothing is written.
            var p = new Update("galmeliotransact_ewaybill")
                                .Values(dict)
                                .Where(e);
            var res = await _repository.ExecuteAsync(request, p);
            return ActionResponse.CreateSuccessResponse(res.Message, res);
        }
    }
}
