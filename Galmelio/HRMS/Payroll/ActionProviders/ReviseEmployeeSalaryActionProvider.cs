/*
 * Handles the ReviseSalary form action. ExecuteAsync takes the submitted form object, sets its
 * employeesalarydetailid field to the string "0", and returns that same object in a success
 * response. The response also carries the provider's default primary key value unchanged. The
 * synchronous Execute does no work and returns null.
 */
namespace Galmelio.Hrms.Payroll.ActionProviders
{
    using Unibase.Platform.Apps;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms;
    using Unibase.Platform.Forms.Managers;
    using Unibase.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Platform.Keys;
    using System.Collections.Generic;
    using System.Dynamic;
    using Unibase.Dependency;
    using System.Threading.Tasks;

    public class ReviseEmployeeSalaryActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get; } = "Galmelio.Hrms.ActionProviders.ReviseSalary";
        public string FormActionName { get; } = "ReviseSalary";
        public string Description { get; } = "ReviseSalary";
        public UniqueKey UniqueId { get; } = Actions.ReviseSalary;
        public int ActionType { get; } = 1;

        public List<UniqueKey> AppliedApps => new() { Actions.ReviseSalary };

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // ExpandoObject implements IDictionary<string, object>, so dictObj is the same
            // instance as the request object. The write below therefore changes the caller's
            // object in place.
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The field is set to the string "0", not a number. It is added if absent and
            // overwritten if present.
            dictObj["employeesalarydetailid"] = "0";
            var formAction_res = new FormActionResponse();            
            // The cast yields the original ExpandoObject, so Obj is the modified request object
            // itself.
            formAction_res.Obj = dictObj as ExpandoObject;
            // The key is passed through from the provider object untouched.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
