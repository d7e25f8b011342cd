/*
 * Handles the EmployeeBankDetails form action by checking whether the employee in the submitted
 * form data already has a row in galmeliocrm_employeebankdetails. When a row exists, its
 * employeebankdetailid is written into the form data. The form data is then returned in a success
 * response together with the provider's default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class EmployeeBankDetailsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return this.GetType().AssemblyQualifiedName;
            }
        }
        public string FormActionName
        {
            get { return "EmployeeBankDetails"; }
        }
        public string Description
        {
            get { return "EmployeeBankDetails PreActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.EmployeeBankDetails; }
        }
        public int ActionType { get { return 1; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync
                                            (ActionRequest request, FormActionProviderObject providerObject)

        {
            object requestObject = (object)providerObject.IdValue;
            SelectRequest dbRequest = SelectRequest.FromRequest((Request)request);
            ExpandoObject expandoObject = providerObject.RequestObject;
            FormActionResponse formActionResponse = new FormActionResponse();
            IDictionary<string, dynamic> expando = expandoObject;
            long pkValue = providerObject.DefaultPKValue;
            // The expando indexer throws if bank_employeeid is absent, and Convert.ToInt64 throws
            // on non-numeric text; a value of "42" becomes 42.
            var employeeId = Convert.ToInt64(expando["bank_employeeid"].ToString());
            // The employeeid value used by the filter is also passed in the parameters list built
            // next.
            var FrstNameKfScheema = new Select().AllColumns().From("galmeliocrm_employeebankdetails").Where("employeeid", employeeId);
            var parameters = new List<Parameter>() {
                    new Parameter("employeeid", employeeId)
                };
            await Task.Delay(0);
            var rslt = await this.GetDataTableAsync(dbRequest, FrstNameKfScheema, parameters);
            // With several matches only the first row's id is used, and with none the form data is
            // left unchanged.
            if (rslt.Rows.Count > 0)
            {
                expando["employeebankdetailid"] = rslt.Rows[0]["employeebankdetailid"];
            }
            // The same expando received in the request is returned, carrying any id added above.
            formActionResponse.Obj = (object)expando as ExpandoObject;
            formActionResponse.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is built on each read.
                return new List<UniqueKey>();
            }
        }
    }
}
