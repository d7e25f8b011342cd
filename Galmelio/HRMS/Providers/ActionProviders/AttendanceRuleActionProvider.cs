/*
 * Prepares a submitted attendance-rule form record before it is saved. ExecuteAsync reads the rule
 * id and four flags from the request object and blanks the value tied to each disabled option.
 * When the absent flag is set, it also clears the leave deduction and removes any existing
 * attendanceruletypes rows for that rule. The edited object and the default primary key are then
 * returned as a success response.
 */
namespace Galmelio.HRMS.Providers.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Sql;
    using Unibase.Dependency;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Managers;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Platform.Keys;
    using System.Linq;
    using Galmelio.HRMS.Managers;
    using System.Data;

    internal class AttendanceRuleActionProvider : BaseFormActionProvider, IFormActionProvider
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
            get
            {
                return "AttendanceRule";
            }
        }

        public string Description
        {
            get
            {
                return "Attendance Rule ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.AttendanceRule;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            long pk = providerObject.DefaultPKValue;
            var selreq = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            var formManager = DependencyConfig.Resolve<IAppManager>();
            var attenenceManager = DependencyConfig.Resolve<IAttendenceManager>();

            // The request object is edited through its dictionary view, so the changes below land
            // on the same object that is returned at the end; a missing key in any lookup below
            // throws KeyNotFoundException.
            IDictionary<string, object> newUser = obj;
            
            // The id is converted through its string form, so "12" becomes the long 12;
            // non-numeric text throws.
            dynamic IdValue = Convert.ChangeType(newUser["attendanceruleid"].ToString(), Type.GetType("System.Int64"));

            // Convert.ToBoolean on a string accepts only "True" or "False" in any letter case;
            // other text such as "1" throws FormatException.
            var attendancecreate = Convert.ToBoolean(newUser["absent"].ToString());
            bool enablefcilateby = Convert.ToBoolean(newUser["enablefcilateby"].ToString());
            bool enablelcoearlyby = Convert.ToBoolean(newUser["enablelcoearlyby"].ToString());
            bool enablewhlessby = Convert.ToBoolean(newUser["enablewhlessby"].ToString());

            // Each disabled option resets its paired value, so a value left in the form while its
            // option is off does not reach the record; the working-hours value is reset to
            // DateTime.MinValue rather than 0.
            if (enablefcilateby == false)
            {
                newUser["fcilatebytime"] = 0;
            }

            if (enablelcoearlyby == false)
            {
                newUser["lcoearlybytime"] = 0;
            }

            if (enablewhlessby == false)
            {
                newUser["whlessby"] = DateTime.MinValue;
            }
            // When absent is true, leave deduction is forced to 0 and this rule's type rows are
            // queried first, so the delete runs only when at least one row exists.
            if (attendancecreate)
            {
                newUser["deductleaves"] = 0;
                var SelectById = new Select()
                .AllColumns()
                .From("galmeliohrms_attendanceruletypes")
                .Where("attendanceruleid", IdValue);
                                    var GetRecordId = await this.GetDataTableAsync(selreq, SelectById, SelectById.GetParameters(SqlDialect.Default()));
           
                if (GetRecordId.Rows.Count > 0)
                {
                    var deleteQuery = "delete from galmeliohrms_attendanceruletypes where attendanceruleid =" + IdValue;
                    var dcre = await Unibase.Platform.Managers.BaseManager._dbContext
                        .ExecuteAsync(this.GetConnection(request), deleteQuery, InstructionType.SQL, null);
                }



            }
            var actionResult = new FormActionResponse();
            // If the request object is not an ExpandoObject, the as-cast leaves Obj null.
            actionResult.Obj = newUser as ExpandoObject;
            actionResult.PkValue = pk;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", actionResult);

        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }

    }
}
