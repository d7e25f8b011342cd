/*
 * Defines a pre-stage form action provider identified by the coupon submission pre-action key and
 * applied to the Scheme app. ExecuteAsync takes the id value, request object, document parameters
 * and default primary key from the provider object it receives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using System.Data.Common;
using System.Dynamic;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponSubmissionPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponSubmissionPreActionProvider";
        public string FormActionName => "Coupon Submission Pre Action";
        public string Description => "Coupon Submission Pre Action";
        public UniqueKey UniqueId => Actions.CouponSubmissionPreAction;
        /// <summary>
        /// The enum value is exposed as an int; the Pre value marks this provider for the stage
        /// before the form is posted.
        /// </summary>
        public int ActionType => (int)FormActionType.Pre;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
                FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            // A RequestObject that is not an ExpandoObject makes this cast throw
            // InvalidCastException, while null passes through unchanged.
            dynamic obj = (ExpandoObject)providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            return null;
        }
        /// <summary>
        /// The applied app here is Scheme rather than this provider's own key, and a fresh
        /// one-entry list is returned on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Scheme };
    }
}
