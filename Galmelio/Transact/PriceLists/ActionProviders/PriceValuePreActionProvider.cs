/*
 * Handles the PriceValue form action. It reads the price list, item, mrp, price-value id and list
 * price from the submitted object, and rejects the save when there is no item. It then loads the
 * price-value rows of that price list and overwrites list price, mrp and audit fields on each row
 * for the item. The matched row's key is written back into the object, which is returned as a
 * success response. Only ExecuteAsync does this work.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;



namespace Galmelio.Transact.PriceLists.ActionProviders
{
    public class PriceValuePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass => "Unibase.Platform.Providers.ActionProviders.PriceValuePreActionProvider";

        public string FormActionName => "PriceValue";

        public string Description => "PriceValue ActionProvider";

        /// <summary>
        /// UniqueId and AppliedApps both point at Actions.PriceValue.
        /// </summary>
        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.PriceValue;

        public int ActionType => 1;



        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            // The synchronous entry point ignores its arguments and returns null.
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The lookup query below is run through this select request, which is derived from the
            // incoming action request.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();

            IDictionary<string, object> dictObj = (IDictionary<string, object>)obj;
            // Each field is turned into a string first, and a null or blank one counts as 0. A
            // missing key in the dictionary throws instead.
            var pricelistid = string.IsNullOrWhiteSpace(Convert.ToString(dictObj["pricelistid"])) ? 0 : Convert.ToInt64(Convert.ToString(dictObj["pricelistid"]));
            var ItemId = string.IsNullOrWhiteSpace(Convert.ToString(dictObj["itemid"])) ? 0 : Convert.ToInt64(Convert.ToString(dictObj["itemid"]));
            var mrpid = string.IsNullOrWhiteSpace(Convert.ToString(dictObj["mrpid"])) ? 0 : Convert.ToInt64(Convert.ToString(dictObj["mrpid"]));
            var pricevalueid = string.IsNullOrWhiteSpace(Convert.ToString(dictObj["pricevalueid"])) ? 0 : Convert.ToInt64(Convert.ToString(dictObj["pricevalueid"]));
            var listprice = string.IsNullOrWhiteSpace(Convert.ToString(dictObj["listprice"])) ? 0m : Convert.ToDecimal(Convert.ToString(dictObj["listprice"]));

            if (ItemId == 0)
            {
                // An item id of 0 comes from an empty or "0" value. The save stops before any
                // query runs.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Item Doesn't Exist");
            }

            Select select = new Select();
            List<Parameter> param = new List<Parameter>();
            // Only pricelistid filters the query, so every row of the price list comes back and
            // the item is matched in the loop. The four columns are passed as one comma-joined
            // string.
            select = (Select)new Select().Columns(new[] { "pv.pricelistid,pv.itemid,pv.mrpid,pv.pricevalueid" }).From("galmeliotransact_pricevalues pv").Where("pv.pricelistid", pricelistid);
            param.Add(new Parameter("@p.pricelistid", pricelistid));
            var pricevalue = await GetDataTableAsync(srequest, select, param);
            if (pricevalue != null)
            {
                if (pricevalue.Rows.Count != 0)
                {
                    for (int i = 0; i < pricevalue.Rows.Count; i++)
                    {
                        // Both ids must match the row. For example, if price list 5 holds rows for
                        // items 7 and 9, an ItemId of 9 updates only the item-9 row. If several
                        // rows match, each one is updated, and the object keeps the pricevalueid
                        // of the last match.
                        if ((Convert.ToInt64(pricevalue.Rows[i]["pricelistid"]) == pricelistid && Convert.ToInt64(pricevalue.Rows[i]["itemid"]) == ItemId))
                        {
                            Dictionary<string, object> _values = new Dictionary<string, object>();
                            _values.Add("lastupdatedby", request.Identity.UserId);
                            _values.Add("lastupdateddate", System.DateTime.UtcNow);
                            _values.Add("listprice", listprice);
                            _values.Add("mrpid", mrpid);

                            // The update is keyed on the row's own pricevalueid taken from the
                            // query result, not on the pricevalueid sent in the request.
                            Update result = new Update("galmeliotransact_pricevalues")
                                          .Values(_values).Where(Unibase.Data.Expressions.Exp.Eq("pricevalueid", pricevalue.Rows[i]["pricevalueid"]));
                            await _repository.ExecuteAsync(request, result);
                            // When no row matches, nothing is written and no row is inserted. The
                            // object keeps whatever pricevalueid it was submitted with.
                            dictObj["pricevalueid"] = pricevalue.Rows[i]["pricevalueid"];
                        }
                    }
                }
            }

            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = (ExpandoObject)dictObj;
            // PkValue passes the provider's default key through unchanged. It does not take the id
            // of the updated row.
            returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
        }



        /// <summary>
        /// Each read builds a new one-item list.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.PriceValue };

    }
}
