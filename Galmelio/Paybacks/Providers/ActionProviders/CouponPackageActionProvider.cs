/*
 * Implements the Actions.CouponPackage form action as a pass-through: ExecuteAsync takes the
 * request object and the default key from the provider object and returns them in a success
 * response without changing anything. The identity properties give the action name CouponPackage
 * and action type 1, the same type as the coupon incentive provider.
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

using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Linq.Expressions;
using Galmelio.CRM;
using Unibase.Platform.Apps.Requests;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CouponPackageActionProvider : BaseFormActionProvider,IFormActionProvider
    { 
        public string ControllerClass
        {
            get { return "Galmelio.Paybacks.Providers.ActionProviders.CouponPackageActionProvider"; }
        }

        public string FormActionName
        {
            get { return "CouponPackage"; }
        }

        public string Description
        {
            get { return "CouponPackage Action Provider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.CouponPackage; }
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
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The as casts give null rather than throwing: a request object that is not a
            // dictionary gives null here, and a dictionary that is not an ExpandoObject gives a
            // null Obj two lines below.
            var dictObj = obj as IDictionary<string, object>;
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            // The key echoed back is DefaultPKValue as handed in, not one read from the request
            // object.
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }

        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.CouponPackage }; }
        }        
    }
}
