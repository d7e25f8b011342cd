/*
 * Form pre-action that stops a follow from being recorded twice. When the form names a contact by
 * CIN, it resolves that contact's version guid and then looks up an existing follower row for the
 * form's userid and followid. If that row matches both ids, an error is returned. Otherwise the
 * guid is written into the form's followguid field when present, and the form object goes back
 * with the default primary key. The public ExecuteAsync only unpacks FormActionProviderObject into
 * the private overload.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Membership;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Security;

using Galmelio.CRM.Contacts.Managers;

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;



using Unibase.Platform.Forms.Requests;

using Unibase.Platform.Helpers;

using Newtonsoft.Json;

using Unibase.Configurations;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class FollowerPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName => "Followers";

        public string Description => "Follower FormAction";

        public UniqueKey UniqueId => Actions.CompanyAction;

        public int ActionType => 1;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            IDictionary<string, object> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var _contactmanager = DependencyConfig.Resolve<IContactManager>();
            IFollowerManager _followermanager = DependencyConfig.Resolve<IFollowerManager>();
            string followguid=string.Empty;
        
            // The form must carry a followid_cin entry. The dictionary indexer throws on a missing
            // key, and a null value throws on ToString.
            if (!string.IsNullOrEmpty(dictObj["followid_cin"].ToString()))
            {

            var contact = await _contactmanager.GetContactByCINAsync(srequest, dictObj["followid_cin"].ToString());
            // A CIN that matches no contact leaves followguid empty instead of failing.
            followguid=contact.Result?.VersionGuid ?? string.Empty;
            // The duplicate lookup uses the form's own userid and followid, both converted with
            // Convert.ToInt64, not the contact just found by CIN.
            var follower = await _followermanager.GetFollowerbyfollowidAsync(srequest,Convert.ToInt64(dictObj["userid"]),Convert.ToInt64(dictObj["followid"]));
                if (follower.Result !=null)
                {
			        // Both ids are compared again against the returned row, so a row that differs
			        // in either id does not block the save.
			        if (Convert.ToInt64(dictObj["followid"])==follower.Result.FollowId &&  Convert.ToInt64(dictObj["userid"])==follower.Result.UserId)
                    {
                       return ActionResponse<FormActionResponse>.CreateErrorResponse("Error","Follower Already Exists");
                    }
                }
            }
		
		    // The value is written only when the form already has a followguid field. It is empty
		    // when followid_cin was blank or unmatched, which overwrites any value the form sent.
		    if (dictObj.ContainsKey("followguid"))
                dictObj["followguid"] = followguid;

            // The response carries the same dictionary, edited in place, together with the
            // caller's default primary key.
            var Returnresponse = new FormActionResponse
            {
                Obj = dictObj as ExpandoObject,
                PkValue = defaultPKValue

            };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
          
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Customers };
    }
}
