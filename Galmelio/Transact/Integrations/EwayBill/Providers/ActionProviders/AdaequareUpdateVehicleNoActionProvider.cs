/*
 * Sends a vehicle number update for an existing e-way bill to an external integration service and,
 * if that succeeds, updates the local e-way bill row. ExecuteAsync loads the e-way bill by the
 * form's primary key and builds the update payload from it. It finds the branch address to get a
 * GSTIN, reads the GSP credentials stored for that GSTIN, and posts through the integrator manager
 * under a fixed service code. An integrator error, or a parsed ResultSet with success false,
 * returns an error response before the database is touched.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json.Serialization;
using System.Linq;
using System.Text.Json;
using System.Net;
using System.Threading.Tasks;
using System.Globalization;

using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Galmelio.Transact.Integrations.EwayBill.Managers;
using Galmelio.Transact.Integrations.EwayBill.Infos;
using Galmelio.Transact.Integrations.EwayBill.Requests;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;

namespace Galmelio.Transact.Integrations.EwayBill.Providers.ActionProviders
{
    internal class AdaequareUpdateVehicleNoActionProvider : BaseFormActionProvider, IFormActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.AdaequareUpdateVehicleNoActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "E-Way Bill VehicleNo Update";
            }
        }

        public string Description
        {
            get
            {
                return "E-Way Bill VehicleNo Update Post ActionProvider";
            }
        }

        public int ActionType
        {
            get
            {
                return (int)ActionTypeEnum.PostAdd;
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UpdateVehicleNo;
            }
        }
        /// <summary>
        /// Builds a new list on each access; the action applies to both the e-way bill and invoice
        /// apps.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.EwayBill,Actions.Invoice };
            }
        }
        /// <summary>
        /// Sets lastupdatedby, lastupdateddate (UTC) and ewaybillid on the
        /// galmeliotransact_ewaybill row matching EwayBillId. Because ewaybillid is set to its own
        /// match value, only the audit columns change. Returns the repository's response as is.
        /// </summary>
        public async static Task<ActionResponse> UpdateEwayBillVehicleNoAsync(ActionRequest request, long EwayBillId)
        {
            var _values = new Dictionary<string, object>()
            {
				{ "lastupdatedby", request.Identity.UserId },
				{ "lastupdateddate", DateTime.UtcNow },
				{ "ewaybillid",EwayBillId }
            };

            Update ewaybillUpdate = new Update("galmeliotransact_ewaybill").Values(_values).Where(Exp.Eq("ewaybillid", EwayBillId));
            var res = await BaseManager._repository.ExecuteAsync(request, ewaybillUpdate);
            return res;
        }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
          

            // The form's primary key is the e-way bill id; it is also echoed back as PkValue in
            // the success response.
            long defaultPKValue = providerObject.DefaultPKValue;
            // One SelectRequest, built from the incoming request, is reused for every read below.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);

           

           
            //Get EWayBillId
            var ewaybillid = defaultPKValue;

           
             //Get EWayBill Info
            var _ewaybillmanager = DependencyConfig.Resolve<IEwayBillManager>();
            var waybill_info = await _ewaybillmanager.GetEwayBillAsync(selectRequest, ewaybillid);
            var waybillinfo = waybill_info.Result;

            // Stops before any payload, credential or remote work if the e-way bill cannot be
            // loaded.
            if (waybillinfo == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "e-Way Bill data not Found");
            }
            

                // Maps the stored e-way bill onto the update request. TransMode and ReasonCode
                // become strings through ToString, and the document date becomes text.
                UpdateEwayBillDetails updatevehicle = new UpdateEwayBillDetails()
                {
                    EwbNo = waybillinfo.ewaybillno,
                    VehicleNo = waybillinfo.VehicleNo,
                    TransMode = waybillinfo.TransMode.ToString(),
                    TransDocDate = waybillinfo.TransporterDocDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    TransDocNo = waybillinfo.TransporterDocNo,
                    ReasonRem = waybillinfo.ReasonRem,
                    ReasonCode = waybillinfo.ReasonCode.ToString(),
                    FromPlace=waybillinfo.FromPlace,
                    FromState=waybillinfo.FromStateCode
                };

                var jsonstring = JsonSerializer.Serialize(updatevehicle);
                // Serializing and then reading back as an ExpandoObject turns the typed request
                // into the dynamic payload that ExecuteService carries, with keys as
                // UpdateEwayBillDetails serializes them.
                var expObj = JsonHelper.DeserializeJson(jsonstring, typeof(ExpandoObject)) as ExpandoObject;


            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();
            executeService.PayLoad = expObj;

            // A new GUID makes the request id different on each call.
            string requestid = "GalmeLio__" + "e-WayBill-UpdatevehicleNo_" + Guid.NewGuid().ToString();

            string ewbillgspusername = "";
            string ewbillgsppassword = "";

            var _cntmanager = DependencyConfig.Resolve<IAddressManager>();
            // The branch address supplies the GSTIN used both to look up credentials and as the
            // gstin header.
            var fromcontaddress_details = await _cntmanager.GetAddressAsync(selectRequest, waybillinfo.BranchId);
            var fromcontaddressdetails = fromcontaddress_details.Result;

            // Reads the GSP username and password stored against the branch GSTIN.
            var sqlQuery = new Select("galmeliocrm_gstindetails");
            sqlQuery.Columns("gstinno", "ewbillgspusername", "ewbillgsppassword");
            sqlQuery.Where(Exp.Eq("gstinno", fromcontaddressdetails.GSTNO));

            List<Parameter> parameters = new List<Parameter>();

            parameters.Add(new Parameter("gstinno", fromcontaddressdetails.GSTNO));


            //Get GSP USERNAME,PASSWORD
            var dt = await GetDataTableAsync(selectRequest, sqlQuery, parameters);
            // A null table returns an error. A table with no rows keeps both credentials as empty
            // strings, and the call still goes ahead.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    // Only the first matching row is used if the GSTIN appears more than once.
                    ewbillgspusername = dt.Rows[0]["ewbillgspusername"].ToString();
                    ewbillgsppassword = dt.Rows[0]["ewbillgsppassword"].ToString();
                }
            }
            else
                return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "No Data Found");

            // The integration service receives the credentials, GSTIN and request id as headers,
            // not in the payload.
            Dictionary<string, object> headers = new();
            headers.Add("username", ewbillgspusername);
            headers.Add("password", ewbillgsppassword);
            headers.Add("gstin", fromcontaddressdetails.GSTNO);
            headers.Add("requestid", requestid);

            executeService.Headers = headers;

            // The service code selects the configured endpoint for the vehicle number update.
            var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-waybill_ewaybillvehiclenoupdate", executeService);

            if (result.Status == ResponseStatus.Error)
            {

                return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), result.Message);
            }



            // The integrator result is read as JSON text and shaped into the success, message and
            // result envelope.
            var resultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(ResultSet)) as ResultSet;

            if (resultset.success == false)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), resultset.message);
            }






            //Update EwayBill Vehicle No

            await UpdateEwayBillVehicleNoAsync(request, ewaybillid);





            var formAction_res = new FormActionResponse();

            // No object is returned to the form, only the e-way bill id.
            formAction_res.Obj = null;

            formAction_res.PkValue = defaultPKValue;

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
