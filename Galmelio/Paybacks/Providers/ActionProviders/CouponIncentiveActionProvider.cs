/*
 * Identifies a form action provider for the Actions.CouponIncentive key, with action type 1 and
 * the action name CouponIncentive, and implements ExecuteAsync by reading the id value, request
 * object, document parameters and default key from the provider object.
 */
using System;
using System.Xml;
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
using Unibase.Platform.Apps.Requests;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponIncentiveActionProvider : BaseFormActionProvider,IFormActionProvider
    { 
        public string ControllerClass
        {
            // Holds the class's full type name as a literal, so renaming the class or namespace
            // leaves this value unchanged unless it is edited too.
            get { return "Galmelio.Paybacks.Providers.ActionProviders.CouponIncentiveActionProvider"; }
        }

        public string FormActionName
        {
            get { return "CouponIncentive"; }
        }

        public string Description
        {
            get { return "CouponIncentive Action Provider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.CouponIncentive; }
        }

        public int ActionType {
            get { return 1; }
        }
        
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {                      
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue; 
            return null;
        }

        public List<UniqueKey> AppliedApps
        {
            // A new single-item list is built on each get, holding the same key that UniqueId
            // returns.
            get { return new List<UniqueKey>() { Actions.CouponIncentive }; }
        }        
    }
}
