using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.PM.Providers.ActionProviders
{
    class ProjectActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Public Methods

        public string ControllerClass => "Galmelio.PM.Objects.Providers.ActionProviders.ProjectActionProvider";

        /// <summary>
        /// Gets the Form Action name
        /// </summary>
        public string FormActionName => "Project";

        /// <summary>
        /// Gets the Form Action description
        /// </summary>
        public string Description => "Project ActionProvider";

        /// <summary>
        /// Gets the list of apps that this Form Action is applied to
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Resources.Actions.Project };

        /// <summary>
        /// Gets the Action Id
        /// </summary>
        public UniqueKey UniqueId => Resources.Actions.Project;

        /// <summary>
        /// Gets the Action Type
        /// </summary>
        public int ActionType => 1;
        /// <summary>
        /// Executes the actions
        /// </summary>
        /// <param name="request">The action request</param>
        /// <param name="IdValue">Current Record Id</param>
        /// <param name="obj">The request body</param>
        /// <param name="docParametersList">A list of DocParameters which specify file uploads</param>
        /// <param name="defaultPKValue">Default PK value</param>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
         object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;
            // All three keys must be in the body: a missing key makes the indexer throw
            // KeyNotFoundException before any check runs.
            var startdate = dictObj["startdate"].ToString();
            var enddate = dictObj["enddate"].ToString();
            var isEndDateUndefined = dictObj["isenddateundefined"].ToString();
            dynamic ProjectEndDate;
            // Convert.ToBoolean on a string accepts only "true" or "false" in any letter case; any
            // other text, including an empty string, throws FormatException.
            if (Convert.ToBoolean(isEndDateUndefined) == false) { ProjectEndDate = enddate; }
            else
            {
                // "0001-01-01" stands in for "no end date", and the same text is written back into
                // enddate below, so this check and line 68 must use the same literal.
                ProjectEndDate = "0001-01-01";
            }
            // The date order is only checked when a start date is given and the end date is in
            // use; an empty start date skips the check.
            if (startdate != "" && ProjectEndDate != "0001-01-01")
            {

                // Both strings are parsed with the current culture, and text that cannot be parsed
                // throws FormatException. Equal dates pass; only an end date earlier than the
                // start date is rejected.
                if (Convert.ToDateTime(startdate) > Convert.ToDateTime(enddate))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("", "End Date cannot be lesser than Start Date");
                }
            }

            // The body is changed in place, so the returned Obj carries the stored end date.
            if (dictObj.ContainsKey("enddate")) dictObj["enddate"] = ProjectEndDate;
            await Task.Delay(0);
            var Returnresponse = new FormActionResponse
            {
                Obj = dictObj as ExpandoObject,
                PkValue = defaultPKValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }


        /// <summary>
        /// Unpacks the provider object and hands its fields to the main overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        #endregion
    }
}
