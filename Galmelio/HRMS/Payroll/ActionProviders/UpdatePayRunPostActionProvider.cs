/*
 * Replaces the stored salary component rows of one pay run employee with the earnings sent in a
 * form request. ExecuteAsync reads a nested RequestObj dictionary and parses its
 * updatepayrunearnings JSON array. It then deletes every existing component row for the
 * payrunemployeeid and inserts one new row per array item through the repository. The order
 * matters: delete first, then insert. Afterwards the incoming request object is returned with the
 * default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Text.Json;
using Unibase.Data;
using Unibase.Platform.Constants;
using Unibase.Platform.Managers;


namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// Registered under Actions.UpdatePayRun, which serves as both its unique id and its only
    /// applied app.
    /// </summary>
    class UpdatePayRunPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.UpdatePayrunPostActionProvider";
        public string FormActionName => "UpdatePayrunPostActionProvider";
        public string Description { get; } = "UpdatePayrunPostActionProvider";
        public UniqueKey UniqueId => Actions.UpdatePayRun;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.UpdatePayRun };

       

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj as System.Collections.Generic.IDictionary<string, object>;
            // The SelectRequest supplies the identity whose UserId, TenantId and DeviceId fill the
            // audit columns of every inserted row.
            SelectRequest srequest = (SelectRequest)SelectRequest.FromRequest(request);



            // The request object must hold a string-keyed dictionary under "RequestObj"; all later
            // fields are read from it.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as System.Collections.Generic.IDictionary<string, object>;
           
            // Each value is parsed from its string text and returned boxed as object. For example,
            // "12" gives 12L, and non-numeric text throws a FormatException.
            var employeeId = System.Convert.ChangeType(requestObj["employeeid"].ToString(), typeof(long));
            var payrunEmployeeId = System.Convert.ChangeType(requestObj["payrunemployeeid"].ToString(), typeof(long));
            var  payableDays = System.Convert.ChangeType(requestObj["payabledays"].ToString(), typeof(int));
            var lopDays = System.Convert.ChangeType(requestObj["lopdays"].ToString(), typeof(int));
            var actualPayableDays = System.Convert.ChangeType(requestObj["actualpayabledays"].ToString(), typeof(int));
            var netPay = System.Convert.ChangeType(requestObj["netpay"].ToString(), typeof(decimal));

            EntityOptions payRunEmployeeDetails = new EntityOptions();

             bool entity = true;
             bool Identity = true;

            // The key must already be present here and hold JSON array text. Each element becomes
            // an ExpandoObject whose values are JsonElements.
            var updatePayRunObj = requestObj["updatepayrunearnings"].ToString();
            List<ExpandoObject> deserializeupdatePayRunObj = JsonSerializer.Deserialize<List<ExpandoObject>>(updatePayRunObj);


            // Deleting before inserting makes the array a full replacement. An empty array leaves
            // the employee with no component rows.
            var delete_empdata = "delete from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid=" + payrunEmployeeId?.ToString();
            base.ExecuteJson(srequest, delete_empdata);


            if (requestObj.ContainsKey("updatepayrunearnings"))
            {
                for (int i = 0; i < deserializeupdatePayRunObj.Count; i++)
                {
                    ExpandoObject data = deserializeupdatePayRunObj[i];
                    IDictionary<string, object> updatePayRunData = data;


                     // Going through Convert.ToString reads each JsonElement's text, so both
                     // "500.00" and 500.00 parse to the same decimal.
                     int earningType = Convert.ToInt32(Convert.ToString(updatePayRunData["EarningType"]));
                    decimal earningAmount = Convert.ToDecimal(Convert.ToString(updatePayRunData["Amount"]));
                    var payrunId = Convert.ToInt64(Convert.ToString(updatePayRunData["PayRunId"]));
                    // PayRunId and this per-item PayRunEmployeeId are parsed, but the inserted row
                    // takes the top-level payrunEmployeeId.
                    var payrunemployeeid = Convert.ToInt64(Convert.ToString(updatePayRunData["PayRunEmployeeId"]));
                    var SalaryComponentId = Convert.ToInt64(Convert.ToString(updatePayRunData["SalaryComponentId"]));



                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    #region earningcomponents

                    // A fresh options object is built for each item. Id 0 together with
                    // IsNewEntity and IsIdentity makes the save an insert, with the key generated
                    // for payrunempsalarycomponentid.
                    EntityOptions options = new EntityOptions
                    {
                        IsIdentity = Identity,
                        IsNewEntity = entity,
                        TableName = "galmeliopayroll_payrunemployeesalarycomponents",
                        PkColumn = "payrunempsalarycomponentid",
                        IsExcludeFromAudit = false
                    };

                    options.Id = 0;
                    options.IsIdentity = true;
                    options.IsNewEntity = true;
                    dict.Add("earningtypeid", earningType);
                    dict.Add("earningamount", earningAmount);
                    dict.Add("statusid", 1);
                    dict.Add("payrunemployeeid", payrunEmployeeId);
                    // Each row gets its own version GUID. Created and last-updated values are set
                    // to the same user and a UTC time.
                    dict.Add("versionguid", Guid.NewGuid().ToString());
                    dict.Add("createddate", DateTime.UtcNow);
                    dict.Add("createdby", srequest.Identity.UserId);
                    dict.Add("lastupdateddate", DateTime.UtcNow);
                    dict.Add("lastupdatedby", srequest.Identity.UserId);
                    dict.Add("tenantid", srequest.Identity.TenantId);
                    dict.Add("deviceid", srequest.Identity.DeviceId);
                    dict.Add("salarycomponentid", SalaryComponentId);




                    // Each insert is awaited before the next item is read, so rows are saved in
                    // array order.
                    ActionResponse earningResult = await _repository.SaveAsync(request, options, dict);

                    #endregion
                }
            }

            // The response carries the whole incoming dictionary, not the saved rows, together
            // with the default primary key value.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }


    }
}
