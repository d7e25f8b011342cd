/*
 * Runs as a form action that may reset the valid-to date of a GSTIN detail record, then returns
 * the incoming request object as a success. ExecuteAsync reads the record id from the nested
 * RequestObj. It reads the istodateundefined flag from the parameters of the
 * galmeliocrm_gstindetails entry in DocParameters. Only when that flag is true does it run a
 * database update. The response carries the provider object's default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class GstUpdateActioProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "GstUpdate";

        public string Description => "GstUpdate FormAction";

        public UniqueKey UniqueId => Actions.GstUpdate;

        public int ActionType => 2;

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

            IDictionary<string, object> requestobj = obj;
            var selectRequest = SelectRequest.FromRequest(request);
            var gstindetails = new ActionResponse<ExpandoObject>();

            // RequestObj must contain gstindetailid, or the dictionary indexer throws
            // KeyNotFoundException.
            var rqobj = requestobj["RequestObj"] as IDictionary<string, object>;

            var gstindetailsdocParam = (List<DocParameter>)requestobj["DocParameters"];

            // Find returns null when no entry has this DocType, and the Parameters read below then
            // throws.
            var gstindetailsparameters = gstindetailsdocParam.Find(x => x.DocType == "galmeliocrm_gstindetails");

            var pkValue = 0L;

            var gstindetailid = Convert.ToInt64(Convert.ToString(rqobj["gstindetailid"]));

            var parameters = (IDictionary<string, object>)gstindetailsparameters.Parameters;

            // Both date keys must be present, or the indexer throws.
            var gstvaldfrmdate = Convert.ToDateTime(parameters["gstvalidfromdate"]);
            var gstvaldtodate = Convert.ToDateTime(parameters["gstvalidtodate"]);

            // A missing flag key leaves this false, so no update runs.
            var istodateundefined = false;
            if (parameters.ContainsKey("istodateundefined"))
            {
                istodateundefined = Convert.ToBoolean(parameters["istodateundefined"]);
            }

            if (istodateundefined)
            {
                // The update sets gstvalidtodate to DateTime.MinValue, formatted with the current
                // culture's ToString, on the row matching the id read above. The query is sent as
                // plain text with no parameters.
                var instructions = DependencyConfig.Resolve<IDbContext>();
                var currentDate = DateTime.MinValue;
                var datequery = "update galmeliocrm_gstindetails set gstvalidtodate ='"+ currentDate.ToString() + "' where gstindetailid =" + gstindetailid;
                var currentdatetime = await instructions.ExecuteAsync(GetConnectionAsync(request), datequery, Unibase.Data.Enums.InstructionType.Text, null);
            }

            var formObj = new FormActionResponse();
            // Obj is the same request object that came in, so earlier changes to it pass through
            // unchanged.
            formObj.Obj = requestobj as ExpandoObject;
            formObj.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formObj);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each read of AppliedApps builds a new empty list.
                List<UniqueKey> appliedApps = new List<UniqueKey>();
                return appliedApps;
            }
        }
    }
}
