/*
 * Generates an e-way bill through the integration service and stores the returned number and dates
 * on the local record. ExecuteAsync loads the prepared payload for the bill. When the form's
 * transportermode is 2, it sets vehicleType and transMode to empty strings. A JSON round trip then
 * turns the payload into an ExpandoObject. Next it loads the bill and its invoice to choose the
 * GSTIN whose GSP credentials go in the headers: toGstin for invoice type 2, otherwise fromGstin.
 * After the service reports success, UpdateEwayBillAsync writes the bill number, date, validity
 * and the dispatch and ship-to details back to galmeliotransact_ewaybill, and any earlier failure
 * returns an error response and skips the remaining steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.EwayBill.Infos;
using Galmelio.Transact.Integrations.EwayBill.Managers;
using Galmelio.Transact.Integrations.EwayBill.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Integrations.ActionProviders
{
    internal class AdaequareEwayBillActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region "Properties"
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.AdaequareEwayBillActionProvider"; }
        }

        public string FormActionName
        {
            get { return "E-Way Bill"; }
        }

        public string Description
        {
            get { return "E-Way Bill Post ActionProvider"; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.EwayBill; }
        }

        public List<UniqueKey> AppliedApps
        {
            // Unlike the cancel action, this action is offered only on the e-way bill app.
            get { return new List<UniqueKey>() { Actions.EwayBill }; }
        }
        #endregion

        /// <summary>
        /// Records a successful generation on the row with the given id. It writes audit fields;
        /// ewayBillNo, validUpto and ewayBillDate as strings from the service; and the
        /// dispatch-from and ship-to GSTIN and trade names from the payload that was sent. The
        /// column key shipTotradename is passed as written.
        /// </summary>
        public static async Task<ActionResponse> UpdateEwayBillAsync(ActionRequest request, long EwayBillId, ResultSet resultset, EwayBillingJsonRequest ewaybilllist)
        {
            var _values = new Dictionary<string, object>()
            {
                { "lastupdatedby", request.Identity.UserId },
                { "lastupdateddate", DateTime.UtcNow},

                { "ewaybillno",resultset.result.ewayBillNo},
                { "validupto",resultset.result.validUpto},
                { "ewaybilldate",resultset.result.ewayBillDate},

                { "dispatchfromgstin",ewaybilllist.dispatchFromGSTIN},
                { "dispatchfromtradename",ewaybilllist.dispatchFromTradeName},
                { "shiptogstin",ewaybilllist.shipToGSTIN}, 
                { "shipTotradename",ewaybilllist.shipToTradeName} 
            };
            Update ewaybillUpdate = new Update("galmeliotransact_ewaybill")
                .Values(_values)
                .Where(Exp.Eq("ewaybillid", EwayBillId));

            var res = await _repository.ExecuteAsync(request, ewaybillUpdate);
            return res;
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // RequestObject is the form's posted data and must hold a RequestObj entry, because
            // the dictionary lookup below reads it by key.
            var obj = providerObject.RequestObject;
            var pk = providerObject.DefaultPKValue;

            var selectRequest = SelectRequest.FromRequest(request);

            IInvoiceManager _invmanager = DependencyConfig.Resolve<IInvoiceManager>();

            IEwayBillManager _ewaybillmanager = DependencyConfig.Resolve<IEwayBillManager>();
            var ewaybillid = pk;

            // The payload comes ready-built from the manager. A null result returns the manager's
            // own message.
            var ewaybilllist = await _ewaybillmanager.GetEwayBillPayLoadAsync(selectRequest, (long)ewaybillid);

            if (ewaybilllist.Result == null) 
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), ewaybilllist.Message);
            }

            IDictionary<string, dynamic> dictObj = obj;
            ExpandoObject requestObj = dictObj["RequestObj"];
            // If RequestObj is null, the transport adjustment is skipped and the payload is sent
            // as loaded.
            if (requestObj != null)
            {
                IDictionary<string, dynamic> requestObjDict = requestObj;
                // transportermode is read as text and converted, so it must be present and
                // numeric. For example, "2" clears vehicleType and transMode to empty strings,
                // while "1" leaves them as loaded.
                var transporttypeid = Convert.ToInt64(requestObjDict["transportermode"].ToString());

                if (transporttypeid == 2)
                {
                    ewaybilllist.Result.vehicleType = "";
                    ewaybilllist.Result.transMode = "";
                }
            }

            // The edits above must come before this serialisation, because the ExpandoObject is
            // parsed from the JSON string and later changes to the typed payload do not reach it.
            string jsonstring = System.Text.Json.JsonSerializer.Serialize(ewaybilllist.Result);

            var expObj = JsonHelper.DeserializeJson(jsonstring, typeof(ExpandoObject)) as ExpandoObject;

            IIntegratorManager _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();

            executeService.PayLoad = expObj;

            string requestid = "GalmeLio_e-WayBill-" + Guid.NewGuid().ToString();
            string ewbillgspusername = "";
            string ewbillgsppassword = "";

            // The bill record is loaded here only to get its InvoiceId.
            var ewaybillinfo = await _ewaybillmanager.GetEwayBillAsync(selectRequest, ewaybillid);
            if (ewaybillinfo.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), ewaybillinfo.Message);
            }

            var invoiceinfo = await _invmanager.GetInvoiceAsync(selectRequest, ewaybillinfo.Result.InvoiceId);

            if (invoiceinfo.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), invoiceinfo.Message);
            }

            var gstinid = "";

            // Invoice type 2 uses toGstin and any other type uses fromGstin. The chosen GSTIN
            // selects the credentials and also goes in the gstin header.
            if (invoiceinfo.Result.InvoiceTypeId == 2)
            {
                gstinid = ewaybilllist.Result.toGstin;
            }
            else
            {
                gstinid = ewaybilllist.Result.fromGstin;
            }

            Select sqlQuery = new Select("galmeliocrm_gstindetails")
                        .Columns(new[] { "gstinno", "ewbillgspusername", "ewbillgsppassword" })
                        .Where(Exp.Eq("gstinno", gstinid));
            var parameters = new List<Unibase.Data.Parameter>();
            parameters.Add(new Unibase.Data.Parameter("gstinno", gstinid));

            var dt = await GetDataTableAsync(selectRequest, sqlQuery, parameters);

            // A null table returns "No Data Found". An empty table sends the request with empty
            // username and password strings.
            if (dt != null)
            {
                if (dt.Rows.Count != 0)
                {
                    ewbillgspusername = dt.Rows[0]["ewbillgspusername"].ToString();
                    ewbillgsppassword = dt.Rows[0]["ewbillgsppassword"].ToString();
                }
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), "No Data Found");
            }

            Dictionary<string, object> headers = new Dictionary<string, object>();
            headers.Add("username", ewbillgspusername);
            headers.Add("password", ewbillgsppassword);
            headers.Add("gstin", gstinid);
            headers.Add("requestid", requestid);

            executeService.Headers = headers;

            // Uses the generate service code. An Error status is returned with the integration
            // manager's message.
            var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-waybill_generateewaybill", executeService);

            if (result.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), result.Message);
            }

            // A false success flag returns the service message, and no local update is made.
            ResultSet resultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(ResultSet)) as ResultSet;
            if (!resultset.success)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), resultset.message);
            }
            
            // Passing the sent payload makes the stored dispatch and ship-to values match what the
            // service received.
            var res = await UpdateEwayBillAsync(request, (long)ewaybillid, resultset, ewaybilllist.Result);
            if (res.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), res.Message);
            }

            // Obj stays null, so the form only gets the key back.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = null;
            formAction_res.PkValue = pk;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);
        }
    }
}
