/*
 * Runs after a coupon form save to write an active coupon's number onto the
 * galmeliopaybacks_coupons row with the same id. ExecuteAsync finds the
 * galmeliopaybacks_activecoupons entry in the request object's DocParameters list, converts its
 * primary key to the declared key type and reads its couponno. It then issues an Update through
 * the inherited _repository, but only when the submitted RequestObj carries a couponno key. It
 * returns a success response echoing the request object and DefaultPKValue whether or not an
 * update ran.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using System.Collections.Generic;
using System.Data.Common;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Managers;

using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Linq.Expressions;
using Galmelio.CRM;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    /// <summary>
    /// Action provider for Actions.CouponPostAction that copies the coupon number from a saved
    /// active coupon onto the galmeliopaybacks_coupons row with the same id.
    /// </summary>
    public class CouponPostActionProvider : BaseFormActionProvider,IFormActionProvider
    { 
        public string ControllerClass
        {
            get { return "Galmelio.Paybacks.Providers.ActionProviders.CouponPostActionProvider"; }
        }

        public string FormActionName
        {
            get { return "Coupon Post Action Provider"; }
        }

        public string Description
        {
            get { return "Coupon Post Action Provider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.CouponPostAction; }
        }

        public int ActionType {
            // Action type 2, where the coupon incentive and package providers return 1.
            get { return 2; }
        }
        
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {                      
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            var dictObj = obj as IDictionary<string, object>;
            // A request object that is not a dictionary skips all lookups and the update, and
            // still gets a success response.
            if(dictObj != null)
            {
                // A missing DocParameters key throws KeyNotFoundException, and a value that is not
                // a List<DocParameter> fails the dynamic conversion at run time.
                List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
                dynamic cpnParameters = new Dictionary<string, object>();
                string pkColumn = "";
                dynamic pkid = 0;
                dynamic couponId = 0;
                dynamic ActivecouponId = 0;
                string CouponNo = "";
                // Expects exactly the galmeliopaybacks_activecoupons entry to exist. If Find
                // returns null, the next line throws.
                DocParameter couponinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_activecoupons");
                cpnParameters = (IDictionary<string, object>)couponinfo.Parameters;
                pkColumn = couponinfo.PrimaryKeyColumn;
                // The key value is turned into a string and converted to the type named by
                // Pk_DatatypeUniqueKey; for example, a value 42 with the name System.Int64 becomes
                // the long 42, which Convert.ToInt64 below keeps as 42. A name that Type.GetType
                // cannot resolve gives null, and ChangeType then throws.
                pkid = Convert.ChangeType(((IDictionary<string, object>)couponinfo.Parameters)[pkColumn].ToString(), Type.GetType(couponinfo.Pk_DatatypeUniqueKey));
                var pkValue = Convert.ChangeType(cpnParameters["__Id"], Type.GetType(couponinfo.Pk_DatatypeUniqueKey));
                    
                // The active coupon's own primary key is used as the couponid to match in
                // galmeliopaybacks_coupons.
                couponId = Convert.ToInt64(pkid);
                var stageId = Convert.ChangeType(cpnParameters["stageid"], typeof(long));
                // Convert.ChangeType returns null for a null couponno, and the ToString call in
                // the update would then throw.
                CouponNo = Convert.ChangeType(cpnParameters["couponno"], typeof(string));                    
                
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var stageManager = DependencyConfig.Resolve<IStageManager>();
                
                var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                if(requestObj != null)
                {
                    // The couponno key only gates the update; the value written comes from the
                    // active coupon's parameters, not from RequestObj.
                    if(requestObj.ContainsKey("couponno"))
                    {
                        Update couponUpdate = new Update("galmeliopaybacks_coupons");
                        parameters = new Dictionary<string, object>();
                        parameters.Add("couponno",CouponNo.ToString());
                        // The filter matches on couponid alone, so every row with that id is
                        // updated, and none if no row matches.
                        couponUpdate.Values(parameters).Where(Exp.Eq("couponid",couponId));
                        ActionResponse cpnUpdateResponse = await _repository.ExecuteAsync(request,couponUpdate);
                        
                    }
                }
            }
            FormActionResponse returnresponse = new FormActionResponse();
            // Obj is set only when the request object is itself an ExpandoObject; otherwise it is
            // null.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }

        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.CouponPostAction }; }
        }        
    }
}
