/*
 * Handles the LeadGroupingInfo pre-action by giving a set of leads one shared organization name
 * before the form is saved. The public ExecuteAsync unpacks the provider object and passes its
 * parts to the private overload. That overload parses the pipe-separated lead ids and writes the
 * chosen name to every listed row in GALMELIOCRM_LEADS through the inherited repository. It then
 * returns the submitted object with the default primary key.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadGroupingPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "LeadGroupingInfo";

        public string Description => "LeadGroupingInfo PreAction Provider";

        public UniqueKey UniqueId => Actions.LeadGroupingInfo;

        public int ActionType => (int)UniqueEventType.PreActionProvider;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            // Strips the outer pipes and turns the inner ones into commas so one Split yields the
            // ids; for example "|12|15|" becomes "12,15" and then the pieces 12 and 15.
            var ids = dictObj["leadids"].ToString().TrimStart('|').TrimEnd('|');
            var LeadIds = ids.Replace("|", ",");
            string[] splt = LeadIds.Split(",");
            long[] Lead = new long[splt.Length];
            for (int records = 0; records < splt.Length; records++)
            {
                // Each piece must be numeric. An empty leadids value splits into a single empty
                // string, and Convert.ToInt64 then throws FormatException.
                Lead[records] = Convert.ToInt64(splt[records]);
            }
            string Leadname = dictObj["mergeid_organizationname"].ToString();
            string Leadid = dictObj["leadid"].ToString();
            // A leadid of "0" returns an error before the update is built, so no rows change in
            // that case.
            if (Leadid != "0")
            {
                Dictionary<string, object> leadparameter = new Dictionary<string, object>();
                leadparameter.Add("organizationname", Leadname);
                // Sets only organizationname, using the value from mergeid_organizationname, on
                // every lead whose id is in the parsed list, e.g. WHERE leadid IN (12, 15).
                var UpdateLeadGroupingData = new Update("GALMELIOCRM_LEADS").Values(leadparameter).Where(Exp.In("leadid", Lead));
                await _repository.ExecuteAsync(request, UpdateLeadGroupingData);
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "data not saved");
            }
            var Returnresponse = new FormActionResponse();
            // The submitted values are returned as they came in, so the form save continues with
            // them.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}
