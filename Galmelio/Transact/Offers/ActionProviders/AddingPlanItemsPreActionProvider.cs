/*
 * Checks an AddingPlanItems form request before it is saved and either rejects it with an error
 * response or passes it through. When the request carries an offerid, the submitted planitems JSON
 * array is scanned for repeated item ids. Otherwise, when it carries a planid, the plan is loaded
 * through the offer manager and a joined SQL query tests whether the item is already on that plan
 * within its offer. A request that clears these checks, or carries neither key, returns success
 * with the request object and the provider's default primary key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Offers.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Dynamic;
using Unibase.Data.Sql;
using System.Data;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class AddingPlanItemsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.AddingPlanItemsPreActionProvider";
        public string FormActionName => "AddingPlanItems";
        public string Description => "Adding PlanItems PreActionProvider";
        public UniqueKey UniqueId => Actions.AddingPlanItems;
        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.AddingPlanItems
        };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var originalRequestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPk = providerObject.DefaultPKValue;

            var offermanager = DependencyConfig.Resolve<IOfferManager>();
            IDictionary<string, dynamic> requestObject = originalRequestObject;

            var selectRequest = SelectRequest.FromRequest(request);

            // offerid wins when both keys are present, so a request with both offerid and planid
            // never reaches the database check below.
            if (requestObject.ContainsKey("offerid"))
            {
                if (requestObject.ContainsKey("planitems"))
                {
                    var planitms = requestObject["planitems"].ToString();
                    // planitems arrives as a JSON string, and deserialising it into ExpandoObjects
                    // lets each entry be read as a key/value dictionary.
                    var PlanItems = (List<ExpandoObject>)JsonHelper.DeserializeJson(planitms, typeof(List<ExpandoObject>));

                    var ItemIds = new List<long>();
                    for (int i = 0; i < PlanItems.Count; i++)
                    {
                        IDictionary<string, dynamic> obj = PlanItems[i];
                        // Entries without an itemid are skipped rather than rejected.
                        if (obj.ContainsKey("itemid"))
                        {
                            // A non-numeric itemid makes Convert.ToInt64 throw instead of
                            // producing an error response.
                            var ItemId = Convert.ToInt64(obj["itemid"].ToString());
                            // The first repeat ends the scan: for item ids 5, 7, 5, the third
                            // entry returns the error without looking further.
                            if (ItemIds.Contains(ItemId))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Same Item  Added to the List");
                            }
                            else
                            {
                                ItemIds.Add(ItemId);

                            }

                        }
                    }
                }

            }
            else if (requestObject.ContainsKey("planid"))
            {

                // As with itemid above, a non-numeric planid throws here.
                var Planid = Convert.ToInt64(requestObject["planid"].ToString());


                var plandata = await offermanager.GetPlanAsync(selectRequest, Planid);


                var reuslt = plandata.Result; // value of data

                // If the plan is not found and Result is null, no item check is made and the
                // request succeeds.
                if (reuslt != null)
                {
                    if (requestObject.ContainsKey("itemid"))
                    {
                        var ItemId = requestObject["itemid"].ToString();

                        // The filter combines the plan's own offer, the requested item and the
                        // plan id, so only a row for this item on this plan counts as already
                        // added.
                        var exp = Exp.Eq("bp2.offerid", reuslt.OfferId);
                        exp &= Exp.Eq("bp.itemid", Convert.ToInt64(ItemId));
                        exp &= Exp.Eq("bp2.planid", Planid);

                        // planitems is joined to plans and offers so that the filter can refer to
                        // the plan's offerid.
                        var queryObject = new Select().From("galmeliotransact_planitems bp")
                         .Columns("itemid,bo.offerid")
                        .InnerJoin("galmeliotransact_plans bp2", Exp.EqColumns("bp2.planid", "bp.planid"))
                        .InnerJoin("galmeliotransact_offers bo", Exp.EqColumns("bo.offerid", "bp2.offerid"))
                        .Where(exp).AllColumns();

                        var queryString = queryObject.ToString();

                        // The filter values are gathered as parameters for the default SQL dialect
                        // and passed alongside the query text.
                        var parameters = queryObject.GetParameters(SqlDialect.Default());

                        var datatable = await GetDataTableAsync(selectRequest, queryString, parameters);

                        if (datatable.Rows.Count > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item  Already Added to the Offer");
                        }

                    }

                }
            }

            // On success the request object goes back to the form pipeline with the default
            // primary key, so later steps see the same data that was checked here.
            var response = new FormActionResponse();
            response.Obj = requestObject as ExpandoObject;
            response.PkValue = defaultPk;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);

        }

       
    }
}
