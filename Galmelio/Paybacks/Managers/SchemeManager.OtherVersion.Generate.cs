/*
 * Creates a coupon generation form entry from an existing coupon generation record, and posts
 * loyalty point adjustments for a contact. Generate reads the generation record and looks up a
 * create form by name. It copies the record's fields, plus the caller's partition and branch, into
 * a dynamic entity and saves it through the form manager. It returns null when the record or the
 * form is missing. AdjustLoyaltyPointsAsync reads the contact's current points and builds a
 * transaction of type 8, flagged as debt when the balance is below the requested amount. It
 * records the transaction through the paybacks manager.
 */
using Galmelio.Paybacks.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Infos;
using Unibase.Dependency;
using IManager = Unibase.Platform.Managers.IManager;

namespace Galmelio.Paybacks.Managers
{
    internal partial class SchemeManager : BaseManager, ISchemeManager, IManager
    {
        public async Task<ActionResponse> Generate(ActionRequest request, long CouponGeneratonId)
        {
            var srequest = SelectRequest.FromRequest(request);
            var coupongeneration = GetCouponGenerationAsync(srequest, CouponGeneratonId);
            // Nothing is saved unless the coupon generation was found; the form lookup below adds
            // a second condition.
            if (coupongeneration.Result?.Result != null)
            {
                var formmanager = DependencyConfig.Resolve<IFormManager>();
                var form = await formmanager.GetFormAsync(srequest, "Galmelio_Paybacks_Coupons_CouponGenerations_App_CouponGenerations_CreateForm");
                if (form.Result != null)
                {
                    // The ExpandoObject is filled through its dictionary view, so each lowercase
                    // key becomes a field name in the entity passed to the form save.
                    dynamic entity = new System.Dynamic.ExpandoObject();
                    var dict = entity as IDictionary<string, object>;

                    dict.Add("couponrequestid", coupongeneration.Result.Result.CouponRequestId);
                    dict.Add("coupongenerationid", coupongeneration.Result.Result.CouponGenerationId);
                    dict.Add("stageid", coupongeneration.Result.Result.StageId);
                    dict.Add("refpartitionid", request.Identity.PartitionId);
                    // The generating branch comes from the caller's identity settings rather than
                    // from the coupon generation record.
                    dict.Add("genbranchid", Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue));
                    dict.Add("generationno", coupongeneration.Result.Result.GenerationNo);
                    dict.Add("generatedquantity", coupongeneration.Result.Result.GeneratedQuantity);
                    dict.Add("seriesid", coupongeneration.Result.Result.SeriesId);
                    dict.Add("quantityreceived", coupongeneration.Result.Result.QuantityReceived);
                    dict.Add("description", coupongeneration.Result.Result.Description);
                   
                    var response = await formmanager.SaveDynFormAsync(request, form.Result.FormId, entity);
                    // Any status other than Error is reported as success with the save message.
                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("417", response.Message.ToString());
                    }
                    else
                    {
                        return ActionResponse.CreateSuccessResponse(response.Message.ToString());
                    }
                }
            }
            // Reached when either the coupon generation or the form is missing, so callers receive
            // null instead of an error response.
            return null;
        }

        public async Task<ActionResponse<LoyaltyPoints>> AdjustLoyaltyPointsAsync(ActionRequest arequest, long ContactId, decimal Points)
        {
            var request = SelectRequest.FromRequest(arequest);
            var result = await GetLoyaltyPointsAsync(request, ContactId);
            if (result?.Result == null)
            {
                return ActionResponse<LoyaltyPoints>.CreateErrorResponse("417", "Loyalty points not found");
            }

            EntityOptions options = new EntityOptions();
            bool? isdebt = null;
            // Example: a balance of 50 with Points 80 sets isdebt to true. A balance of 80 with
            // Points 50 leaves the options empty, so isdebt is not set at all rather than set to
            // false.
            if (result.Result.LoyaltyPoints < Points)
            {
                isdebt = true;
                options["isdebt"] = isdebt;
            }

            PaybackPointsTransactionOptions txnoptions = new PaybackPointsTransactionOptions(options);
            txnoptions.FromPartitionId = result.Result.RefPartitionId;
            txnoptions.ContactId = ContactId;
            txnoptions.TxnTypeId = 8;
            txnoptions.ConvRate = 1;
            txnoptions.Channel = 0;
            txnoptions.ReferenceNumber = Convert.ToString(result.Result.ContactId);

            // Math.Abs drops the sign, so Points of -30 and 30 both post a transaction of 30
            // points.
            txnoptions.SetPoints(points: Math.Abs(Points), isactual: true);

            await DependencyConfig.Resolve<IPaybacksManager>().AddOrUpdateTransactionAsync(arequest, txnoptions);

            // The returned record is the one read before the transaction, so its points show the
            // balance prior to this adjustment.
            return request.CreateSuccessResponse<LoyaltyPoints>(result.Result, "Points adjusted successfully.");
        }  
    }
}
