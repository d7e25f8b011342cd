/*
 * Replaces a pay-run employee's salary component rows with the earnings list sent in the form
 * request. It reads the employee and pay-run employee ids from the request object and deletes
 * every component row stored for that pay-run employee. It then loads the employee's configured
 * salary components through the payroll manager. Each entry of the JSON earnings array is inserted
 * as a new row, and the unchanged request object is returned in a success response.
 */
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    public class UpdatePayRunPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        #region Specific and Required by Interface
        public string ControllerClass { get { return "Galmelio.Hrms.ActionProviders.UpdatePayrunPreActionProvider"; } }

        public string FormActionName { get { return "UpdatePayrunPreActionProvider"; } }

        public string Description { get { return "UpdatePayrunPreActionProvider"; } }

        /// <summary>
        /// The same UpdatePayRun key is returned as this provider's id and as its only applied app.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.UpdatePayRun; } }

        public int ActionType { get { return 1; } }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.UpdatePayRun };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest((Request)request);
            // Both ids are parsed from their string form, so a missing key or a non-numeric value
            // throws before anything is deleted.
            var employeeId = (long)Convert.ChangeType(dictObj["employeeid"].ToString(), typeof(long));
            var payrunEmployeeId = (long)Convert.ChangeType(dictObj["payrunemployeeid"].ToString(), typeof(long));
            var payRunEmployeeDetails = new EntityOptions();
            var entity = true;
            var Identity = true;
            var updatePayRunObj = dictObj["updatepayrunearnings"].ToString();
            // The earnings value must be a JSON array of objects, each carrying Amount, PayRunId,
            // SalaryComponentId and IsAdded.
            var deserializeupdatePayRunObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(updatePayRunObj);
            string delete_empdata = "delete from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid=" + payrunEmployeeId.ToString();
            // The delete runs before the inserts, so the stored rows end up matching the submitted
            // array; an empty array leaves the pay-run employee with no component rows.
            int res = await ExecuteAsync(srequest, delete_empdata, null);
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            // Loaded once and shared by every loop iteration to look up each component's
            // configured monthly amount.
            var infoList = await payrollManager.GetEmployeeSalaryComponentDetailsByEmployeeIdAsync(srequest, employeeId);
            if (dictObj.ContainsKey("updatepayrunearnings"))
            {
                for (int i = 0; i < deserializeupdatePayRunObj.Count; i++)
                {
                    var updatePayRunData = deserializeupdatePayRunObj[i] as IDictionary<string, object>;
                    var earningAmount = Convert.ToDecimal(updatePayRunData["Amount"].ToString());
                    var payrunId = Convert.ToInt64(updatePayRunData["PayRunId"].ToString());
                    var SalaryComponentId = Convert.ToInt64(updatePayRunData["SalaryComponentId"].ToString());
                    var isActive = Convert.ToBoolean(updatePayRunData["IsAdded"].ToString());
                    IDictionary<string, object> dict = new Dictionary<string, object>();
                    decimal baseamount = default(decimal);
                    // Base amount starts at zero and takes the configured monthly amount when the
                    // component is found. For example, with component 7 configured at 5000 and an
                    // entry of Amount 5200 with IsAdded false, the row stores amount 5200 and base
                    // amount 5000.
                    if (infoList.Result != null && infoList.Result.Count() > 0)
                    {
                        var info = infoList.Result;
                        var empinfo = info.Where(x => x.SalaryComponentId == SalaryComponentId).FirstOrDefault();
                        if (empinfo != null)
                        {
                            baseamount = empinfo.AmountMonthly;
                        }

                    }
                    // With IsAdded true, that same entry stores 5200 as both amount and base
                    // amount, replacing any configured value.
                    if (isActive == true)
                    {
                        baseamount = earningAmount;
                    }

                    // A fresh options object is built per entry, with Id 0 and the new-entity and
                    // identity flags set, so each entry is saved as a separate row in the pay-run
                    // component table.
                    var options = new EntityOptions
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
                    dict.Add("amount", earningAmount);
                    dict.Add("baseamount", baseamount);
                    dict.Add("statusid", 1);
                    dict.Add("payrunemployeeid", payrunEmployeeId);
                    // Each row gets its own version guid, and identical UTC created and updated
                    // stamps taken from the current request user.
                    dict.Add("versionguid", Guid.NewGuid().ToString());
                    dict.Add("createddate", DateTime.UtcNow);
                    dict.Add("createdby", srequest.Identity.UserId);
                    dict.Add("lastupdateddate", DateTime.UtcNow);
                    dict.Add("lastupdatedby", srequest.Identity.UserId);
                    dict.Add("tenantid", srequest.Identity.TenantId);
                    dict.Add("deviceid", srequest.Identity.DeviceId);
                    dict.Add("salarycomponentid", SalaryComponentId);
                    dict.Add("isadded", isActive);
                    // Saves are awaited one at a time in array order.
                    var earningResult = await _repository.SaveAsync(request, options, dict);
                }
            }

            // The response echoes the incoming request object and the default primary key value
            // rather than any saved row id.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = obj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
        #endregion

    }


}
