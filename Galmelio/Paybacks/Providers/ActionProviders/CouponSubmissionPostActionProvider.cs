/*
 * Defines a post-stage form action provider tied to the coupon submission key. Its identification
 * properties describe it, and it uses that same key as both its unique id and its only applied
 * app. ExecuteAsync takes the id value, request object, document parameters and default primary
 * key from the provider object it is given.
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
    public class CouponSubmissionPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.CouponSubmissionPostActionProvider";
        public string FormActionName => "CouponSubmissionPostAction";
        public string Description => "CouponSubmission Post Action Provider";
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.CouponSubmission;
            }
        }

        /// <summary>
        /// The enum value is exposed as an int; the Post value places this provider after the form
        /// is submitted.
        /// </summary>
        public int ActionType => (int)FormActionType.Post;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,
                FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            // The explicit cast throws InvalidCastException when RequestObject is some other type,
            // while a null RequestObject passes through as null.
            dynamic obj = (ExpandoObject)providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            return null;
        }
        /// <summary>
        /// A new one-entry list is built on each read, so a caller that edits it changes no shared
        /// state.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CouponSubmission };
    }
}
