/*
 * Runs after a coupon form is posted. It reads the saved coupon's key and number from the document
 * parameters and, when the posted request carries a couponno field, inserts one row into the
 * active coupons table built from that coupon plus reference and value fields taken from the
 * request. The insert goes through the inherited _repository, and an error from it ends the action
 * with a 417 error response. Otherwise the posted object is returned as given, with the provider's
 * default primary key value.
 */
using Galmelio.Paybacks.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class ActiveCouponPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Paybacks.Providers.ActionProviders.ActiveCouponPostActionProvider"; } }

        public string FormActionName { get { return "Active Coupon post Action"; } }

        public string Description { get { return "Active Coupon post Action Provider"; } }

        public UniqueKey UniqueId { get { return Actions.ActiveCouponPostActionProvider; } }

        public int ActionType => (int)FormActionTypes.Post;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest sRequest = SelectRequest.FromRequest(request);

            // The request object is read as a string-keyed dictionary; when it is null, every step
            // below is skipped and a success response with a null Obj is still returned.
            IDictionary<string, object> dictObj = obj;
            if (dictObj != null)
            {
                // Requires a "DocParameters" entry holding a List<DocParameter>; a missing key or
                // another type throws here.
                List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
                dynamic cpnParameters = new Dictionary<string, object>();
                string pkColumn = "";
                dynamic pkid = 0;
                dynamic couponId = 0;
                dynamic ActivecouponId = 0;
                string CouponNo = "";
                // Requires an entry for the coupons doc type, because its Parameters and key
                // metadata are read straight away below.
                DocParameter couponinfo = docParameters.Find(x => x.DocType == "galmeliopaybacks_coupons");
                cpnParameters = (IDictionary<string, object>)couponinfo.Parameters;
                pkColumn = couponinfo.PrimaryKeyColumn;
                pkid = Convert.ChangeType(((IDictionary<string, object>)couponinfo.Parameters)[pkColumn].ToString(), Type.GetType(couponinfo.Pk_DatatypeUniqueKey));
                dynamic pkValue = Convert.ChangeType(cpnParameters["__Id"], Type.GetType(couponinfo.Pk_DatatypeUniqueKey));
                couponId = Convert.ToInt64(pkid);
                // The coupon number stored later comes from the saved coupon's parameters, not
                // from the posted request.
                CouponNo = Convert.ChangeType(cpnParameters["couponno"], typeof(string));

                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();



                // Only a dictionary-shaped RequestObj can trigger the insert; any other value
                // skips straight to the success response.
                if (dictObj["RequestObj"] is IDictionary<string, object> requestObj)
                {
                    // The presence of couponno in the request only gates the insert; its value
                    // there is not used.
                    if (requestObj.ContainsKey("couponno"))
                    {

                        // Id 0 with IsNewEntity true and IsIdentity false asks the repository for
                        // an insert keyed on activecouponid; the __IsNewEntity and __Id entries
                        // repeat this inside the row data.
                        EntityOptions couponOptions = new EntityOptions();
                        Dictionary<string, object> couponDict = new Dictionary<string, object>();
                        couponOptions.Id = 0;
                        couponOptions.IsNewEntity = true;
                        couponDict.Add("__IsNewEntity", true);
                        couponDict.Add("__Id", 0);
                        couponOptions.IsIdentity = false;
                        couponOptions.PkColumn = "activecouponid";
                        couponOptions.TableName = "galmeliopaybacks_coupons_active";
                        couponDict.Add("statusid", 1);
                        couponDict.Add("couponid", (object)couponId);
                        couponDict.Add("couponno", CouponNo.ToString());
                        // Each numeric field is converted to text and then parsed, so "12" becomes
                        // 12L; a missing key or non-numeric text throws instead of returning an
                        // error response.
                        couponDict.Add("refid3", Convert.ToInt64((requestObj["refid3"]).ToString()));
                        couponDict.Add("couponname", requestObj["couponname"].ToString());
                        couponDict.Add("ref1", requestObj["ref1"].ToString());
                        couponDict.Add("ref2", requestObj["ref2"].ToString());
                        couponDict.Add("ref3", requestObj["ref3"].ToString());
                        couponDict.Add("refid1", Convert.ToInt64((requestObj["refid1"]).ToString()));
                        couponDict.Add("refid2", Convert.ToInt64((requestObj["refid2"]).ToString()));
                        // A new active coupon starts unscanned at stage 0 with status 1, and its
                        // analysis status is stored both as the enum name and as its integer
                        // value.
                        couponDict.Add("isscannedcoupon", false);
                        couponDict.Add("couponvalue", Convert.ToDecimal((requestObj["couponvalue"]).ToString()));
                        couponDict.Add("stageid", 0);
                        couponDict.Add("analysisstatus__c", CouponAnalysisStatus.authenticnew.ToString());
                        couponDict.Add("analysisstatusid__c", (int)CouponAnalysisStatus.authenticnew);
                        var ActivecouponResult = await _repository.SaveAsync(request, couponOptions, (IDictionary<string, object>)couponDict);
                        // Only an Error status stops the action; any other repository result falls
                        // through to success.
                        if (ActivecouponResult.Status == ResponseStatus.Error)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", ActivecouponResult.Message);

                    }
                }
            }


            var returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.ActiveCouponPostActionProvider };


    }
}
