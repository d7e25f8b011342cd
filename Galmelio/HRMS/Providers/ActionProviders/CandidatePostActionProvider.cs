/*
 * Writes a candidate's phase to a log table as a form action. ExecuteAsync takes the candidate
 * information document parameter from the dynamic request object and reads its candidate and phase
 * ids. When the phase is non-zero, it inserts one row into galmeliohrms_candidatelogs through the
 * base class's repository. A failed save becomes an error response. Otherwise the request object
 * and the default primary key are returned as a success, with no changes made to either.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Galmelio.HRMS.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class CandidatePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region implementation

        /// <summary>
        /// This is the assembly-qualified name of the runtime type, so a subclass reports its own
        /// name.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "CandidatePostActionProvider";
        public string Description => "CandidatePostActionProvider";

        #endregion

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(
            ActionRequest request, FormActionProviderObject providerObject)
        {

            var idValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var DefaultPKValue = providerObject.DefaultPKValue;
            await Task.Delay(millisecondsDelay: 0);
            var srequest = SelectRequest.FromRequest(request);
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();

            IDictionary<string, object> dictObj = obj;
            // The request object must contain both a "DocParameters" key and a "RequestObj" key;
            // the cast fails unless the value is a List of DocParameter.
            List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // Only the doc parameter whose DocType matches "galmeliohrms_candidateinformation" in
            // any letter case is used; if none is present, Find returns null and the next line
            // throws.
            DocParameter candidateInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_candidateinformation");
            dynamic parameters = (IDictionary<string, object>)candidateInfo.Parameters;
            // The value is converted through its string form, so a number or a numeric string both
            // work; for example, "42" gives a boxed 42L, while "4.5" throws.
            object candidateId = Convert.ChangeType(parameters["candidateid"].ToString(), Type.GetType("System.Int64"));
            long phaseId = 0;
            // The "phaseid" key must exist, but a null value leaves phaseId at 0.
            if (parameters["phaseid"] != null)
            {
                phaseId = (long)Convert.ChangeType(parameters["phaseid"].ToString(), Type.GetType("System.Int64"));
            }
            // With a phase of 0, no log row is written and the action still succeeds.
            if (phaseId != 0)
            {
                EntityOptions options = new EntityOptions();
                Dictionary<string, object> Dict = new Dictionary<string, object>();
                {
                    // Id 0 and IsIdentity let the table assign candidatelogid to the new row.
                    options = new EntityOptions
                    {
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "galmeliohrms_candidatelogs",
                        PkColumn = "candidatelogid",
                        IsExcludeFromAudit = true,
                        Id = 0
                    };

                    // These entries repeat the new-entity settings from options inside the column
                    // data passed to SaveAsync.
                    Dict.Add("__IsNewEntity", true);
                    Dict.Add("__Id", 0);
                    Dict.Add("statusid", 1);
                }
                Dict.Add("candidateid", candidateId);
                Dict.Add("phaseid", phaseId);
                var response = await _repository.SaveAsync(
                    request,
                    options,
                    Dict);

                if (response.Status == ResponseStatus.Error)
                {
                    // Every repository error is reported with code "404", and the repository's
                    // message is passed through.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);
                }
            }
            FormActionResponse formAction_res = new FormActionResponse();
            // Obj is null when the request object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            // This returns the incoming default key, not the id of the new log row.
            formAction_res.PkValue = DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        public UniqueKey UniqueId => Resources.Actions.CandidatePostActionProvider;

        public int ActionType => 2;
    }
}
