/*
 * Cancels a stored e-way bill through the integration service and marks the local record
 * cancelled. ExecuteAsync loads the e-way bill by the form's primary key and builds a
 * CancelEwayBill payload from its number, remark and reason code. A JSON round trip turns that
 * payload into an ExpandoObject. It then reads the GSTIN from the bill's branch address, looks up
 * the GSP username and password for that GSTIN, and sends them as headers with a fresh request id
 * to the cancel service code. The row in galmeliotransact_ewaybill gets the cancel date and
 * statusid 2 only when both the call and the service's success flag succeed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Integrations.EwayBill.Managers;
using Galmelio.Transact.Integrations.EwayBill.Requests;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Integrations.ActionProviders
{
    internal class AdaequareCancelEwayBillActionProvider : BaseFormActionProvider, IFormActionProvider, IDocPropertyActionProvider
    {
        #region "Properties"
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.AdaequareCancelEwayBillActionProvider"; }
        }

        public string FormActionName
        {
            get { return "Cancel E-Way Bill"; }
        }

        public string Description
        {
            get { return "Cancel E-Way Bill Post ActionProvider"; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.CancelEwayBill; }
        }

        /// <summary>
        /// The cancel action is offered on both the e-way bill and the invoice apps.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.EwayBill, Actions.Invoice }; }
        }
        #endregion

        /// <summary>
        /// Writes a successful cancellation onto the row with the matching ewaybillid: audit
        /// fields, the local cancellation time, the cancel date returned by the service, and
        /// statusid 2. It reads resultset.result, and ExecuteAsync calls it only after checking
        /// resultset.success.
        /// </summary>
        public static async Task<ActionResponse> UpdateEwayBillAsync(ActionRequest request, long EwayBillId, CancelResultSet resultset)
        {
            // lastupdateddate is in UTC but cancelleddate uses the server's local time, so the two
            // can differ by the server's offset. cancelled_date stores the service's cancelDate
            // string as it was received.
            var _values = new Dictionary<string, object>()
            {
                { "lastupdatedby", request.Identity.UserId },
                { "lastupdateddate", DateTime.UtcNow},

                { "cancelleddate",DateTime.Now},
                { "cancelled_date",resultset.result.cancelDate},
                { "statusid",2},

            };
            Update ewaybillUpdate = new Update("galmeliotransact_ewaybill")
                .Values(_values)
                .Where(Exp.Eq("ewaybillid", EwayBillId));

            // The repository response goes back unchanged, so the caller can check its Status.
            var res = await _repository.ExecuteAsync(request, ewaybillUpdate);
            return res;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The form's primary key is the e-way bill id and is cast to long for the lookup and
            // for the update.
            var pk = providerObject.DefaultPKValue;

            var selectRequest = SelectRequest.FromRequest(request);

            var ewaybillid = pk;

            IEwayBillManager _ewaybillmanager = DependencyConfig.Resolve<IEwayBillManager>();

            var waybill_info = await _ewaybillmanager.GetEwayBillAsync(selectRequest, (long)ewaybillid);

            var waybillinfo = waybill_info.Result;

            // If the record is missing, the method stops here before any external call.
            if (waybillinfo == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), "e-Way Bill data not Found");
            }

            var cancelEwayBill = new CancelEwayBill()
            {
                ewbNo = waybillinfo.ewaybillno,
                cancelRmrk = waybillinfo.CancelRmrk,
                cancelRsnCode = waybillinfo.CancelRsnCode
            };

            // Serialising and re-parsing gives the dynamic ExpandoObject that
            // ExecuteService.PayLoad is given. System.Text.Json keeps the names ewbNo, cancelRmrk
            // and cancelRsnCode as declared.
            string jsonstring = System.Text.Json.JsonSerializer.Serialize(cancelEwayBill);

            var expObj = JsonHelper.DeserializeJson(jsonstring, typeof(ExpandoObject)) as ExpandoObject;

            IIntegratorManager _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();

            executeService.PayLoad = expObj;

            // Each call appends a new GUID to the prefix, so every request id is distinct.
            string requestid = "GalmeLio_Cancel_e-WayBill-" + Guid.NewGuid().ToString();
            string ewbillgspusername = "";
            string ewbillgsppassword = "";
            var gstinid = "";

            IAddressManager _cntmanager = DependencyConfig.Resolve<IAddressManager>();
            // The credential GSTIN comes from the address of the bill's BranchId, not from the
            // bill's own fields.
            var fromcontaddress_details = await _cntmanager.GetAddressAsync(selectRequest, (long)waybillinfo.BranchId);
            var fromcontaddressdetails = fromcontaddress_details.Result;

            gstinid = fromcontaddressdetails.GSTNO;

            // The same GSTIN value is also passed as a parameter named gstinno alongside the
            // expression.
            Select sqlQuery = new Select("galmeliocrm_gstindetails")
                        .Columns(new[] { "gstinno", "ewbillgspusername", "ewbillgsppassword" })
                        .Where(Exp.Eq("gstinno", gstinid));
            var parameters = new List<Unibase.Data.Parameter>();
            parameters.Add(new Unibase.Data.Parameter("gstinno", gstinid));

            var dt = await GetDataTableAsync(selectRequest, sqlQuery, parameters);

            // A null table returns "No Data Found". An empty table leaves the username and
            // password as empty strings, and the request is still sent.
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

            // The service code selects the cancel endpoint. An Error status is returned with the
            // integration manager's message.
            var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request,"e-waybill_e-waybill_cancelewaybill", executeService);

            if (result.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), result.Message);
            }

            // The raw result is parsed into CancelResultSet. A false success flag returns the
            // service's message and leaves the local row untouched.
            CancelResultSet resultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(CancelResultSet)) as CancelResultSet;
            if (!resultset.success)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), resultset.message);
            }

            // An error from the database update is returned instead of success.
            var res = await UpdateEwayBillAsync(request, (long)ewaybillid, resultset);
            // A null response is treated like an error and uses a fixed message.
            if (res == null || res.Status == ResponseStatus.Error)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), res?.Message ?? "e-Way Bill update failed");
            }


            // Obj stays null, so the form only gets the key back.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = null;
            formAction_res.PkValue = pk;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);

        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }

        public Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
