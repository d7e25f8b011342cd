/*
 * Stops a coupon from moving to the scrapped stage once it has been redeemed. The form post-action
 * finds the coupons document in the request's DocParameters and works out the coupon's numeric
 * key. When the request object has a couponid field, it reads that coupon's row inside a
 * transaction. A redeemed coupon gives a 417 error response, after rolling back any transaction
 * this call started. Every other path returns success, sending back the request object and the
 * secure primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponScrappedPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponScrappedPostActionProvider";

        public string FormActionName => "Coupon Scrapped post Action";

        public string Description => "Coupon Scrapped post Action Provider";

        public UniqueKey UniqueId => Actions.CouponScrappedPostAction;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponScrappedPostAction };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var customerpkvalue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docparameters = providerObject.DocParametersList;
            var securePkValue = providerObject.DefaultPKValue;
            IDictionary<string, object> requestDictionary = requestObject;

            if (requestDictionary != null)
            {
                List<DocParameter> parameters = (dynamic)requestDictionary["DocParameters"];
                dynamic maindocparameter = new Dictionary<string, object>();
                string mpk = "";
                dynamic mpkValue = 0;
                dynamic couponId = 0;

                // The request must carry a galmeliopaybacks_coupons document; if none matches,
                // Find returns null and reading mdoc.Parameters on the next line throws.
                var mdoc = parameters.Find(x => x.DocType == "galmeliopaybacks_coupons");
                maindocparameter = mdoc.Parameters;
                mpk = mdoc.PrimaryKeyColumn;
                // The key value goes through its string form and is converted to the type named by
                // Pk_DatatypeUniqueKey, so "42" with System.Int64 becomes 42L. Type.GetType
                // returns null for a name it cannot resolve, and ChangeType then throws.
                mpkValue = Convert.ChangeType(((IDictionary<string, object>)mdoc.Parameters)[mpk].ToString(), Type.GetType(mdoc.Pk_DatatypeUniqueKey));
                dynamic pkId = Convert.ChangeType(maindocparameter["__Id"], Type.GetType(mdoc.Pk_DatatypeUniqueKey));
                // The key is normalised to Int64 so the zero check and the query parameter below
                // work on a long.
                couponId = Convert.ToInt64(mpkValue);
                dynamic targetstageid = Convert.ChangeType(maindocparameter["stageid"], typeof(long));

                var appManager = DependencyConfig.Resolve<IAppManager>();
                var stageManager = DependencyConfig.Resolve<IStageManager>();

                var expando = requestDictionary["RequestObj"] as IDictionary<string, object>;

                var data = new Dictionary<string, object>();

                if (expando != null)
                {

                    // The lookup runs only when the posted record has a couponid field; its value
                    // is not read, because couponId from the document is used instead.
                    if (expando.ContainsKey("couponid"))
                    {
                        using (var trans = await request.BeginTransactionAsync())
                        {
                            var selectRequest = SelectRequest.FromRequest(request);

                            // A zero key skips the lookup and falls through to success.
                            if (couponId != 0)
                            {
                                var select = new Select()
                                    .Columns(new[] {
                                        "couponid",
                                        "couponno",
                                        "stageId",
                                        "isredeemed"
                                    })
                                    .From(new[] { "galmeliopaybacks_coupons" })
                                    .Where("couponid", couponId);

                                var queryParameters = new List<Unibase.Data.Parameter>();
                                queryParameters.Add(new Unibase.Data.Parameter("@couponid", couponId));

                                // The @couponid parameter carries the same couponId that the Where
                                // clause filters on.
                                var dt = await GetDataTableAsync(selectRequest, select, queryParameters);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Convert.ToBoolean parses the text "True" or "False" in any
                                    // letter case, so a bit column's string form works. An empty
                                    // value, such as a database null, makes it throw
                                    // FormatException.
                                    if (Convert.ToBoolean(dt.Rows[0]["isredeemed"].ToString()) == true)
                                    {
                                        // A transaction started by an outer caller is left to that
                                        // caller, so this rollback runs only when this call
                                        // started it.
                                        if (trans.StartedLocal)
                                            await request.RollbackTransactionAsync();

                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", " This Coupon Number : " + dt.Rows[0]["couponno"].ToString() + " : already Redeemd Stage So not move to scrapped stage");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This point is reached when there is no request dictionary, no RequestObj, no
            // couponid key, a zero key, no matching row, or a coupon that is not redeemed.
            FormActionResponse response = new FormActionResponse();
            response.Obj = requestDictionary as ExpandoObject;
            response.PkValue = securePkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }
    }
}
