/*
 * Supplies a coupon number for a new coupon form record (CouponId of 0) whose submitted CouponNo
 * is blank or "0", then returns the record as the form action result. A branch-scoped coupon
 * setting picks the method: value "1" takes the next code from the first series by SeriesId, and
 * value "2" builds a random number. A missing setting, a missing series or a failed series
 * generation returns an error response instead of the record. Records that already exist, or that
 * arrive with a number, pass through unchanged.
 */
using System;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using System.Security.Cryptography;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;
using Galmelio.Transact.Coupons.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Infos;

namespace Galmelio.Transact.Coupons.ActionProviders
{
    internal class CouponActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.CouponActionProvider";

        public string FormActionName => "Coupons";

        public string Description => "Coupon ActionProvider";

        public UniqueKey UniqueId => Actions.Coupons;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Coupons };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            var dictObj = obj as IDictionary<string, object>;
            // The dictionary indexer throws KeyNotFoundException if the submitted object lacks
            // CouponId or CouponNo.
            var pkValue = ((dynamic)dictObj["CouponId"]).ToString();
            dynamic CouponNo = Convert.ChangeType(((dynamic)dictObj["CouponNo"]).ToString(), typeof(System.String));
            var _couponManager = DependencyConfig.Resolve<ICouponManager>();
            var IsNewEntity = false;
            // A CouponId of zero marks an unsaved record, and only such records get a generated
            // number; Convert.ToInt64 throws on non-numeric text.
            if (Convert.ToInt64(pkValue) == 0)
            {
                IsNewEntity = true;
            }
            // The setting lookup below is filtered by this branch id, taken from the caller's
            // identity settings.
            var branchid =long.Parse(request.Identity.GetSetting("branchid").ToString());
            if (string.IsNullOrEmpty(CouponNo) || CouponNo == "0")
            {
                if (IsNewEntity)
                {
                    //Setting Call 
                    var settingInfo = await _couponManager.GetCouponSettingAsync(srequest, branchid, 0, "Galmelio_Extension_Transact_Coupons_Setting_CouponNoSeries", 0);
                    // The setting data is JSON text holding an array of rows. The first row's
                    // settingvalue selects the numbering mode, and any other value leaves CouponNo
                    // as submitted.
                    var jsonRes = Unibase.Core.Helpers.JsonHelper.DeserializeJson(settingInfo.Result.Data, typeof(IDictionary<string, object>[])) as IDictionary<string, object>[];
                    if (jsonRes.Length == 0) return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Configure Coupon number format in Coupon settings.");
                    if (settingInfo != null)
                    {
                        if (jsonRes[0]["settingvalue"].ToString() == "1")
                        {
                            var SeriesManager = DependencyConfig.Resolve<ISeriesManager>();
                            // Sorting ascending by SeriesId makes Result[0] the lowest-numbered
                            // series, so that one is used when several exist.
                            srequest.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("SeriesId", Unibase.Data.Enums.SortOrder.Ascending) });
                            var seriesInfo = await SeriesManager.GetSeriesAsync(srequest, "");
                            if(seriesInfo.Result.Count==0)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "please create coupon series.");
                            }
                            var _generateReq = new GenerateSeries()
                            {
                                SeriesId = seriesInfo.Result[0].SeriesId,
                                TransactionDate = DateTime.Now,
                                TableName = "Galmeliopaybacks_coupons",
                                SeriesColumnName = "CouponNo"
                            };
                            // The request names the coupons table, its CouponNo column and the
                            // current time for the series manager to produce the code.
                            var SeriesCodeInfo = await SeriesManager.GenerateSeriesCodeAsync(request, _generateReq);
                            if (SeriesCodeInfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", SeriesCodeInfo.Message);
                            }
                            CouponNo = SeriesCodeInfo.Result.SeriesCode;
                            
                        }
                        
                        else if (jsonRes[0]["settingvalue"].ToString() == "2") 
                        {
                            // GetInt32 excludes its upper bound, so nextNumber runs from 1 to
                            // 999,999,998 and fits in nine digits.
                            int nextNumber = RandomNumberGenerator.GetInt32(1, 999999999);

                            int nextNumber1 = RandomNumberGenerator.GetInt32(1, 9999999);

                            // nextNumber1's digits plus nine zeros form a custom numeric format
                            // for nextNumber, in which each 0 is a digit placeholder and other
                            // digits print literally. For example, 42 and 123 give the format
                            // "42000000000" and the value "42000000123". In effect the result is
                            // nextNumber1 followed by nextNumber zero-padded to nine digits.
                            CouponNo = nextNumber.ToString(nextNumber1.ToString() + "000000000");


                        }
                        
                    }
                 

                }
            }
           
            // Writes the generated number, or the value as submitted, back into the record.
            if (dictObj.ContainsKey("CouponNo")) dictObj["CouponNo"] =CouponNo;
            FormActionResponse formAction_res = new FormActionResponse();
            // The as cast yields null when the request object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            // PkValue comes from the provider object's default key, not from CouponId.
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }
    }


}
