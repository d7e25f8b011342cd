/*
 * Runs as a form action before a manual leave balance is saved. It reads leavetypeid and userid
 * from the submitted object. It then queries galmeliohrms_userleaves twice: once for that pair in
 * the current year, and once for any row of that user. If the first query finds a row, its
 * userleaveid goes into the object. If not, the second query chooses between two 404-coded errors.
 * On success the same object comes back in a FormActionResponse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static Galmelio.HRMS.Resources;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Pre action provider to update the manual leave balance.
    /// </summary>
    class UpdateManualLeaveBalancePreActionProvider : BaseManager, IFormActionProvider
    {
        /// <summary>
        /// Provider's fully qualified type name as string.
        /// </summary>
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "Update Manual Leave Balance";

        public string Description => "Update Manual Leave Balance";

        public UniqueKey UniqueId => Actions.UpdateManualLeaveBalance;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

        /// <summary>
        /// Method which performs action, returns data and does operation to the do so action replies on request objects.
        /// </summary>
        /// <param name="request">Action Request object </param>
        /// <param name="providerObject">Action provider object</param>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var sRequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = providerObject.RequestObject;

            // Each value is converted through a string. A missing key throws KeyNotFoundException,
            // and a value that is not an integer string throws FormatException.
            long leavetypeId = Convert.ToInt64(Convert.ToString(dictObj["leavetypeid"]));
            long employeeId = Convert.ToInt64(Convert.ToString(dictObj["userid"]));

            var exp1 = Unibase.Data.Expressions.Exp.And(Unibase.Data.Expressions.Exp.Eq("leavetypeid", leavetypeId), Unibase.Data.Expressions.Exp.Eq("userid", employeeId));
            // The year comes from DateTime.Now, which is the server's local clock. Only rows whose
            // applicableyear equals it will match.
            exp1 &= Unibase.Data.Expressions.Exp.Eq("applicableyear", DateTime.Now.Year); //for current year
            var query = new Select("galmeliohrms_userleaves")
                      .AllColumns()
                      .Where(exp1);
            DataTable userleaveinfo = await base.GetDataTableAsync(sRequest, query, query.GetParameters(SqlDialect.Default()));

            // This query drops the leave type and year filters. It serves only to tell a user with
            // no user-leave rows at all from one who lacks this leave type this year.
            var exp2 = Unibase.Data.Expressions.Exp.Eq("userid", employeeId);
            var query2 = new Select("galmeliohrms_userleaves")
                      .AllColumns()
                      .Where(exp2);
            DataTable userinfo = await base.GetDataTableAsync(sRequest, query2, query2.GetParameters(SqlDialect.Default()));

            // With a match, the first row's userleaveid is used even if several rows match. The
            // key is overwritten only if the submitted object already has it, so it is never
            // added.
            if (userleaveinfo.Rows.Count > 0)
            {
                if (dictObj.ContainsKey("userleaveid"))
                {
                    dictObj["userleaveid"] = Convert.ToInt64(userleaveinfo.Rows[0]["userleaveid"].ToString());
                }
            }
            else if (userinfo.Rows.Count == 0)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "This Employee is not under any Policy.");
            else if (!(userleaveinfo.Rows.Count > 0))
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "This Leave Type is not applicable for This Employee.");


            var formAction_res = new FormActionResponse();
            // The as-cast gives null if RequestObject is not an ExpandoObject, and Obj is then
            // null.
            formAction_res.Obj = dictObj as System.Dynamic.ExpandoObject;
            formAction_res.PkValue = 0;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }
    }
}
