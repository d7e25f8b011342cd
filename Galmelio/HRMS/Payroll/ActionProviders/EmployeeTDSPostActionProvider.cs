/*
 * Runs as a form action that reads an employee id and annual CTC from the submitted form, asks the
 * resolved payroll manager to calculate TDS for them, and turns the outcome into the action
 * response. A calculation error or an empty result becomes an error response. Otherwise the
 * incoming object and the caller's default primary key are handed back as a success.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    internal class EmployeeTDSPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.EmployeeTDSPostActionProvider";
        public string FormActionName => "Employee TDS Post Action";
        public string Description => "Employee TDS Post Action";
        public UniqueKey UniqueId => Actions.EmployeeTDSPostAction;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.EmployeeTDSPostAction };

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue) { return null; }

        /// <summary>
        /// Execute EmployeeTDSPostAction Action
        /// </summary>
        /// <param name="request">Request such as user, pagesize etc.</param>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region Input Initialization
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            // The submitted form fields sit in a nested dictionary under the "RequestObj" key; a
            // missing key makes the ExpandoObject indexer throw KeyNotFoundException.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;

            #endregion

            SelectRequest sRequest = SelectRequest.FromRequest(request);
            long employeeId = Convert.ToInt64(requestObj["employeeid"].ToString());
            // Values are converted through their string form, so "1200000" and "1200000.50" both
            // parse, while a null field fails on ToString before any conversion.
            decimal annualCTC = Convert.ToDecimal(requestObj["annualctc"].ToString());

            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            SelectResponse<Hrms.Payroll.Infos.TDS.TdsRegime> tdsDt = await payrollManager.CalculateTDSAsync(sRequest, employeeId, false, annualCTC);
            // Error status is checked before the null result, so the manager's own message takes
            // precedence over the generic one.
            if (tdsDt.Status == ResponseStatus.Error) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", tdsDt.Message); }
            if (tdsDt.Result == null) { return ActionResponse<FormActionResponse>.CreateErrorResponse("0", "Failed to caluclate TDS"); }

            FormActionResponse formAction_res = new FormActionResponse();
            // The success response carries back the same request object and the caller-supplied
            // primary key; the calculated TDS is not added to it.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        } //Execute

    }
}
