/*
 * Records an interviewer as a follower of a candidate, using the values submitted with a candidate
 * log form. ExecuteAsync takes the "DocParameters" list from the request object and finds the
 * galmeliohrms_candidatelogs entry. It converts that entry's candidateid to a long and passes
 * interviewerid as the contact ids to the follower manager. It then returns the request object and
 * the default primary key as a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Dependency;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM.Entities;
using Galmelio.HRMS.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class CandidateFollowers : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "CandidateFollowers";
        public string Description => "CandidateFollowers";
        public UniqueKey UniqueId => HRMS.Resources.Actions.CandidateFollowers;
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(Unibase.Platform.Data.ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            await Task.Delay(0);

            SelectRequest srequest = SelectRequest.FromRequest(request);
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();
            var _attendenceManager = DependencyConfig.Resolve<IAttendenceManager>();
            var dictObj = obj as IDictionary<string, object>;
            // The request dictionary must hold a "DocParameters" entry of type List<DocParameter>;
            // otherwise the lookup or the cast throws.
            List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            // Lowering the doc type makes the match case-insensitive, and the next line requires
            // that a match exists.
            var candidateInfo = docParameters.Find(x => x.DocType.ToLower() == $"galmeliohrms_candidatelogs");
            var parameters = candidateInfo.Parameters as IDictionary<string, object>;
            // The value goes through its string form, so "42" becomes the long 42, and a
            // non-numeric value throws FormatException.
            var candidateId = Convert.ChangeType(parameters["candidateid"].ToString(), System.Type.GetType("System.Int64"));
            var _interviewId = parameters["interviewerid"].ToString();

            IFollowerManager followerManager = DependencyConfig.Resolve<IFollowerManager>();
            Follower requestFollower = new Follower()
            {
                ContactIds = _interviewId,
                IsManager = false,
                IsSystemGenerated = false,
                FollowId = (long)Convert.ChangeType(candidateId, typeof(long))
            };
            // The save is awaited before the response is built, so if it throws, no success
            // response is returned.
            await followerManager.SaveFollowerAsync(request, requestFollower);
            var formAction_res = new FormActionResponse();
            // The cast gives null when the request object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }

        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
