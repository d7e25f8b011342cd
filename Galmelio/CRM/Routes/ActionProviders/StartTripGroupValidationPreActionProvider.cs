/*
 * Rejects the action when the current user already has a trip group with status 1 whose start date
 * is today or later in UTC, and otherwise passes the request object and default primary key back
 * unchanged.
 */
namespace Galmelio.CRM.Routes.ActionProviders
{
    using static Unibase.Dependency.DependencyConfig;
    using System.Threading.Tasks;
    using Galmelio.CRM.Routes.Managers;
    using Galmelio.CRM.Routes.Requests;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Managers;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Managers;
    using Unibase.Platform.Forms.Infos;
    using System.Linq;
    using Galmelio.CRM.Routes.Infos;
    using Unibase.Data.Expressions;
    using Unibase.Data.Sql;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using Unibase.Data.Enums;

    public class StartTripGroupValidationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.CRM.Providers.ActionProviders.StartTripGroupValidationPreActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "StartTripGroupValidation";
            }
        }

        public string Description
        {
            get
            {
                return "Start TripGroup Validation";
            }
        }

        public UniqueKey UniqueId => Actions.StartTripGroupValidation;

        public int ActionType => 1;

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object idValue, ExpandoObject obj, List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            dynamic dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var createdBy = srequest.Identity.UserId;

            var today = DateTime.UtcNow.Date;

            // Matches groups by creator, status 1 and a start date from today's UTC midnight
            // onward, so groups begun on earlier days do not block; only the trip group id column
            // is selected.
            var select = new Select()
                           .From("galmeliogpstracking_tripgroups")
                           .Where("createdby", createdBy)
                           .Where("tripgroupstatusid", 1)
                           .Where(Exp.Ge("startdate", today))
                           .Columns("tripgroupid");
            // The scalar is the first matching trip group id; a nonzero value is taken to mean
            // such a group exists.
            var tripGroupId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(srequest), select.ToString(), InstructionType.Sql, select.GetParameters(SqlDialect.Default()));

            if (tripGroupId != 0)
            {
                FormActionResponse Returnresponse1 = new FormActionResponse();
                Returnresponse1.Obj = dictObj;
                Returnresponse1.PkValue = defaultPKValue;

                // The error response carries only the message, not the object and key prepared
                // above.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Trip Group Already Started");
            }

            // Success returns the incoming object and default key unchanged so later steps of the
            // form action receive them.
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj;
            Returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
           Actions.DuplicateRoute
        };
    }
}
