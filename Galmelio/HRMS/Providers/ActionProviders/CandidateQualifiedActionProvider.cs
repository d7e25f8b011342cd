/*
 * Checks whether a candidate may be marked as qualified for a job offer. It reads the offer,
 * candidate, phase and qualified flag from the submitted form fields. It then looks up the
 * candidate's current hiring phase and that phase's position in the offer's ordered phase list. If
 * a phase with the next index exists and the form asks to qualify, the action fails with a
 * message. Otherwise it succeeds and echoes the form fields with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Expressions;
using static Galmelio.HRMS.Resources;
using Unibase.Platform.Data;
using System.Data;
using Unibase.Platform.Keys;
using Galmelio.HRMS.Managers;
using Galmelio.HRMS.Enums;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Unibase.Platform.Helpers;
using PlatformData = Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using CommonHelpers = Unibase.Platform.Helpers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal class CandidateQualifiedActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return this.GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "CandidateQualified ActionProvider"; } }
        public string Description { get { return "CandidateQualifiedActionProvider"; } }
        public UniqueKey UniqueId { get { return Resources.Actions.CandidateQualified; } }
        public int ActionType { get { return 1; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            ExpandoObject fieldsObj = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            // The attendance manager is resolved from the dependency container on every call, and
            // it supplies the candidate record used below.
            var attendenceMgr = Unibase.Dependency.DependencyConfig.Resolve<IAttendenceManager>();
            var orgRequest = PlatformData.SelectRequest.FromRequest(request);

            // The ExpandoObject is read as a name-to-value dictionary, so each of the four fields
            // below must be present and non-null or the lookup or ToString throws.
            var actual = fieldsObj as IDictionary<string, dynamic>;

            // Values pass through their string form, so "12" becomes a boxed Int64 12, while
            // non-numeric text throws a FormatException.
            var jobofferid = Convert.ChangeType(actual["jobofferid"].ToString(), typeof(Int64));
            var candidateid = Convert.ChangeType(actual["candidateid"].ToString(), typeof(Int64));
            var phaseid = Convert.ChangeType(actual["phaseid"].ToString(), typeof(Int64));
            // The text must read "True" or "False" in any letter case; any other text throws.
            bool isValid = Convert.ToBoolean(actual["isqualified"].ToString());
            // ph1 stays 0 when no candidate row is returned, so the phase lookup then searches for
            // phaseid 0.
            long ph1 = 0;
            var candidate = await attendenceMgr.GetCandidateById(orgRequest, candidateid);
            if (candidate.Result.Count > 0)
            {
                ph1 = Convert.ToInt64(candidate.Result[0]["phaseid"].ToString());
            }
            // This finds the candidate's current phase within this job offer, whose indexno gives
            // the phase's position in the offer's sequence.
            var qry1 = new Select().Top(1).AllColumns().From("galmeliohrms_hiringphases").Where(Exp.Eq("jobofferid", jobofferid) & Exp.Eq("phaseid", ph1));
            List<Parameter> parameters1 = new List<Parameter>();
            parameters1.Add(new Parameter("jobofferid", jobofferid));
            parameters1.Add(new Parameter("phaseid", phaseid));
            var phase = await GetDataTableAsync(orgRequest, qry1, parameters1);
            if (phase.Rows.Count > 0)
            {
                // For example, a current phase with indexno 2 leads to a lookup of indexno 3 for
                // the same offer.
                int indexno = Convert.ToInt16(phase.Rows[0]["indexno"]);
                var qry2 = new Select().Top(1).AllColumns().From("galmeliohrms_hiringphases").Where(Exp.Eq("jobofferid", jobofferid) & Exp.Eq("indexno", indexno + 1));
                List<Parameter> parameters2 = new List<Parameter>();
                parameters2.Add(new Parameter("jobofferid", jobofferid));
                parameters2.Add(new Parameter("indexno", indexno + 1));
                var nextPhase = await GetDataTableAsync(orgRequest, qry2, parameters2);

                // A following phase means hiring is unfinished, so qualifying is refused. The
                // check passes when isqualified is false, at the last phase, or when the current
                // phase was not found.
                if (nextPhase.Rows.Count > 0 && isValid)
                {

                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "The candidate cannot be moved to 'Qualified' status because some phases of the hiring process are still incomplete");

                }
                qry2 = null;
                parameters2 = null;
                nextPhase = null;
            }

            // On success the submitted fields come back unchanged together with the provider's
            // default primary key.
            var response = new FormActionResponse();
            response.Obj = actual as ExpandoObject;
            response.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is returned on each read.
                return new List<UniqueKey>();
            }
        }
    }
}
