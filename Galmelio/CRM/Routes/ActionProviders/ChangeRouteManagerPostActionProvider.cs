 /*
  * Handles the post step of a route manager change form. It first checks the two DSR ids in the
  * definition's document parameters, then brings the galmeliocrm_changeroutemanager rows for this
  * definition into line with the routes sent in the request. The work runs in a mark-and-sweep
  * order. Every existing row for the definition is set to status 3. Each submitted route is
  * checked for a date-range conflict and then inserted or updated with status 1. Rows still at
  * status 3 are deleted. On success the request object is returned with the definition's primary
  * key.
  */
 using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Routes.Managers;
using Galmelio.CRM.Routes.Requests;
using Unibase.Data;
using Unibase.Core.Helpers;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Convert = System.Convert;

namespace Galmelio.CRM.Routes.ActionProviders
{
    public class ChangeRouteManagerPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Public Properties

        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.ChangeRouteManagerPostActionProvider";

        public string FormActionName => "ChangeRouteManagerPost";

        public string Description => "Change Route Manager Post";

        public UniqueKey UniqueId => Actions.SaveChangeRouteManager;

        public int ActionType => 2;

        #endregion Public Properties

        #region Public Methods



        /// <summary>
        /// Requires RequestObj and DocParameters entries in the request object; a missing key makes
        /// the dictionary indexer throw before any database work.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object Id = providerObject.IdValue;
            ExpandoObject dynoRequest = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            var PkValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictRequestObj = dynoRequest;
            ExpandoObject requestObject = dictRequestObj["RequestObj"];
            IDictionary<string, dynamic> requestExpObj = requestObject;
            var extspecificParam = "";
            IRouteManager _routeManager = DependencyConfig.Resolve<IRouteManager>();

            List<DocParameter> specificDocParameters = dictRequestObj["DocParameters"];
            // Find returns null when no parameter set has this doc type, and the reads below would
            // then throw, so the definition's parameters must be present.
            var lst = specificDocParameters.Find(x => x.DocType == "galmeliocrm_changeroutemanagerdefinition");
            // A null value converts to 0 here, so two absent ids compare equal and are rejected by
            // the check below.
            long fromWeek = Convert.ToInt64(((IDictionary<string, object>)lst.Parameters)["newdsrid"]);
            long toWeek = Convert.ToInt64(((IDictionary<string, object>)lst.Parameters)["olddsrid"]);
            var frmdate = Convert.ToDateTime(((IDictionary<string, object>)lst.Parameters)["fromdate"]);
            var todate = Convert.ToDateTime(((IDictionary<string, object>)lst.Parameters)["todate"]);

            // Runs before any update, so a rejected request leaves the stored rows untouched.
            if (toWeek == fromWeek)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Route DSR, Alternate DSR cannot be same");
            }


            // Without a ChangeRouteManager entry no rows are changed, and the action still reports
            // success.
            if (requestExpObj.ContainsKey("ChangeRouteManager"))
            {

                extspecificParam = requestExpObj["ChangeRouteManager"].ToString();

                var changeRouteManagerdata = new List<ChangeRouteManager>();
                changeRouteManagerdata = extspecificParam.DeserializeJson<List<ChangeRouteManager>>();

                // An empty list is refused before the marking step, so it can never sweep away
                // every row of the definition.
                if (changeRouteManagerdata.Count == 0)
                {
                    return  ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Atleast one Route is Mandatory");
                }

                var updatedataset = new Dictionary<string, object>();
                // Status 3 marks every current row as a delete candidate; rows re-saved in the
                // loop go back to status 1.
                updatedataset.Add("statusid", 3);
                Update changeroutemanagerstatusupadteQuery = new Update("galmeliocrm_changeroutemanager").Values(updatedataset)
                              .Where(Exp.Eq("routemanagerdefinitionid", PkValue));
                var resstatus = await _repository.ExecuteAsync(request, changeroutemanagerstatusupadteQuery);
                // A failed mark stops the action before any per-route work.
                if (resstatus.Status == ResponseStatus.Failure)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", resstatus.Message);
                }

                foreach (var item in changeRouteManagerdata)
                {
                    bool isNew = true;
                    var rid = item.RouteId;
                    var routename = item.RouteName;
                    long routemanagerid = 0;

                    // The function gets the current definition id as well as the route and dates;
                    // a true result stops the whole action.
                    var checkroutemanager = @"select fn_getroutemanager_routeids as isroutemanagerexists from fn_getroutemanager_routeids(@p_routeid, @p_fromdate, @p_todate, @p_routemanagerdefinitionid)";

                    var dparameters = new List<Parameter>();
                    dparameters.Add(new Parameter("p_routeid", rid));
                    // Only the date parts are sent, so times of day on the form do not affect the
                    // conflict check.
                    dparameters.Add(new Parameter("p_fromdate",frmdate.Date ));
                    dparameters.Add(new Parameter("p_todate", todate.Date));
                    dparameters.Add(new Parameter("p_routemanagerdefinitionid", PkValue));

                    var result = await _dbContext.ExecuteScalarAsync<bool>(GetConnection(selectRequest), checkroutemanager, InstructionType.Text, dparameters);
                    if (result)
                    {

                        // Returning here skips the delete step, so routes saved earlier in this
                        // loop keep status 1 and unprocessed rows keep status 3.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Alternate DSR is already assigned to route '{routename}' for the selected date range.");
                    }
                    else
                    {
                        // Looks up the existing row for this route under the same definition; the
                        // code treats a 0 result as no row.
                        var existingCmdQuery = new Select().From("galmeliocrm_changeroutemanager").Where("routeid",rid).Where("routemanagerdefinitionid", PkValue).Columns("routemanagerid");

                        routemanagerid = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(selectRequest), existingCmdQuery.ToString(),InstructionType.Text, existingCmdQuery.GetParameters(SqlDialect.Default()));
                        // A found id turns the save into an update of that row instead of an
                        // insert.
                        if (routemanagerid != 0)
                        {
                            isNew = false;

                        }

                        dynamic ObjChangeRouteManager = new Dictionary<string, object>();
                        ObjChangeRouteManager.Add("routeid", rid);
                        ObjChangeRouteManager.Add("routemanagerdefinitionid", PkValue);
                        // For new rows this is 0, and IsIdentity leaves the key to the database.
                        ObjChangeRouteManager.Add("routemanagerid", routemanagerid);
                        // Status 1 takes the row out of the sweep below.
                        ObjChangeRouteManager.Add("statusid", 1);
                        var options = new EntityOptions()
                        {
                            IsIdentity = true,
                            IsNewEntity = isNew,
                            TableName = "galmeliocrm_changeroutemanager",
                            PkColumn = "routemanagerid",
                            IsExcludeFromAudit = false,
                            Id = routemanagerid
                        };
                        var addORupdateCheckListmasterttemResponse = await _repository.SaveAsync(request, options, ObjChangeRouteManager);
                        if (addORupdateCheckListmasterttemResponse.Status == ResponseStatus.Failure)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1",
                                addORupdateCheckListmasterttemResponse.Message);
                        }
                    }
                }
                // Removes routes dropped from the list. Example: stored routes A and B, submitted
                // A and C. Both are marked 3, A is updated to 1, C is inserted with 1, and B stays
                // at 3 and is deleted.
                var deletechangeroutemanageritemQuery = @"delete from galmeliocrm_changeroutemanager where statusid = 3 and routemanagerdefinitionid = @p_routemanagerdefinitionid";

                var deleteparameters = new List<Parameter>();
                deleteparameters.Add(new Parameter("p_routemanagerdefinitionid", PkValue));

                await _dbContext.ExecuteAsync(GetConnectionAsync(request), deletechangeroutemanageritemQuery, InstructionType.Text, deleteparameters);
            }
            FormActionResponse response = new FormActionResponse();

            // Echoes the incoming request dictionary so the form receives its own data back.
            response.Obj = dictRequestObj as ExpandoObject;
            response.PkValue = PkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }

        /// <summary>
        /// A new single-entry list is built on each read, so callers may change it without
        /// affecting later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {

                     Actions.ChangeSchedulerType
                };
            }
        }
        #endregion Public Methods
    }
}
