/*
 * Checks a posted form before plan items are added, and rejects it when an item already belongs to
 * the target offer. When "offerid" is present, each entry in the JSON "planitems" text is checked
 * against plans of that offer whose statusid is 1. Otherwise, when "planid" is present, the offer
 * manager loads the plan to find its offer, and the single "itemid" is checked against every plan
 * of that offer regardless of status. Both checks run the same joined select over plan items,
 * plans and offers, and any returned row produces an error response. If no conflict is found, the
 * posted object is returned unchanged as a success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;
using SelectRequest = Unibase.Platform.Data.SelectRequest;
using System.Text.Json;
using Galmelio.Transact.Offers.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class AddingPlanItemsPreActionProvider_Sprl : BaseFormActionProvider, IFormActionProvider
    {
        #region Implementation of IProvider

        public string ControllerClass
        {
            get
            {

                return "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.AddingPlanItemsPreActionProvider_Sprl";
            }
        }

        #endregion

        #region Implementation of IFormActionProvider

        public string FormActionName { get { return "AddingPlanItems_Sprl"; } }

        public string Description { get { return "Adding PlanItems PreActionProvider"; } }

        public UniqueKey UniqueId { get { return Actions.AddingPlanItems_Sprl; } }

        public int ActionType { get { return 1; } }

        /// <summary>
        /// A new list is built on each read, and it holds only this action's own key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                    Actions.AddingPlanItems_Sprl
                };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
             object currentControllerId= providerObject.IdValue;
            var postedObject = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var defaultPkValue = providerObject.DefaultPKValue;
         // The posted object is read as a key/value map so the code can test which keys were sent.
         IDictionary<string, dynamic> contrObj = postedObject;
          var sreq = SelectRequest.FromRequest(request);
                // "offerid" takes precedence, so the planid branch runs only when "offerid" is
                // absent. When "offerid" is present without "planitems", nothing is checked and
                // the request succeeds.
                if (contrObj.ContainsKey("offerid"))
                {
                    var offerid = contrObj["offerid"].ToString();
                if (contrObj.ContainsKey("planitems"))
                {
                    var planitems = contrObj["planitems"].ToString();
                    // "planitems" arrives as JSON text, so it is parsed into a list of dynamic
                    // objects; entries without "itemid" are skipped.
                    List<ExpandoObject> plicitem = (List<ExpandoObject>)Unibase.Core.Helpers.JsonHelper.DeserializeJson(planitems, typeof(List<ExpandoObject>));
                    foreach(IDictionary<string,object> pi in plicitem)
                    {
                        if (pi.ContainsKey("itemid"))
                        {
                            var itemid = pi["itemid"].ToString();
                            // Example: offerid "12" and itemid "7" look for rows with bp2.statusid
                            // = 1, bp2.offerid = 12 and bp.itemid = 7. A non-numeric id makes
                            // Convert.ToInt64 throw instead of returning an error response.
                            var c1 = Exp.Eq("bp2.statusid", 1);
                            c1 &= Exp.Eq("bp2.offerid", Convert.ToInt64(offerid));
                            c1 &= Exp.Eq("bp.itemid", Convert.ToInt64(itemid));
                            var sqlSelect = new Select().From("galmeliotransact_planitems bp").Columns("itemid,bo.offerid")
                    .InnerJoin("galmeliotransact_plans bp2", Exp.EqColumns("bp2.planid", "bp.planid"))
                    .InnerJoin("galmeliotransact_offers bo", Exp.EqColumns("bo.offerid", "bp2.offerid"))
                    .Where(c1);
                           
                            string sql = sqlSelect.ToString();
                            // The parameter values come from the same select object, so they match
                            // the placeholders in the SQL text.
                            List<Parameter> paras = sqlSelect.GetParameters(SqlDialect.Default());
                            var dataTb = await this.GetDataTableAsync(sreq, sql, paras);
							if(dataTb.Rows.Count>0) 
							{
								// The first duplicate ends the loop, and the remaining items are
								// not checked. Nothing has been written, so no rollback is needed.
								return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item  Already Added to the Offer");
							}

                        }
                    }
                }
                }
                else if(contrObj.ContainsKey("planid"))
                {
                    var offermanager = DependencyConfig.Resolve<IOfferManager>();
                    var planid = Convert.ToInt64(contrObj["planid"].ToString());
                    var response = await offermanager.GetPlanAsync(sreq, planid);
                    var plan = response.Result;
                    // If the plan is not found, no duplicate check runs and the request succeeds.
                    if (plan != null)
                    {
                        if (contrObj.ContainsKey("itemid"))
                        {
                            var itemid = contrObj["itemid"].ToString();
                            // This branch has no statusid condition, so plans of any status under
                            // the offer count as conflicts.
                            var online = Exp.Eq("bp2.offerid", plan.OfferId);
                            online &= Exp.Eq("bp.itemid", Convert.ToInt64(itemid));
                            var sqlSelect = new Select().From("galmeliotransact_planitems bp").Columns("itemid,bo.offerid")
                    .InnerJoin("galmeliotransact_plans bp2", Exp.EqColumns("bp2.planid", "bp.planid"))
                    .InnerJoin("galmeliotransact_offers bo", Exp.EqColumns("bo.offerid", "bp2.offerid"))
                    .Where(online);
                            var sql = sqlSelect.ToString();
                            var paras = sqlSelect.GetParameters(SqlDialect.Default());
                            var dataTb = await this.GetDataTableAsync(sreq, sql, paras);
                            if (dataTb.Rows.Count > 0)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item  Already Added to the Offer");
                            }
                        }
                    }
                }

            FormActionResponse formResponse = new FormActionResponse();
            // If the posted object is not an ExpandoObject, the `as` cast leaves Obj null.
            formResponse.Obj = contrObj as ExpandoObject;
            formResponse.PkValue = defaultPkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formResponse);
        }

        #endregion

    }
}
