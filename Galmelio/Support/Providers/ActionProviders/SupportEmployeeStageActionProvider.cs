/*
 * Pushes support-user records to an external integration when an employee's stage changes.
 * OnChangedAsync loads the new stage and continues only if its RefStatusId is 5. It then finds the
 * employee by the document's version guid and that employee's identity user. It calls the
 * "supportuser_getsupportuser" service with that user's id and sends each returned row to
 * "supportuser_updatesupportuser". Both calls share one ExecuteService instance, with its payload
 * replaced before each call. OnChangingAsync returns null, so nothing runs before the change.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Infos;
using System.Collections.Generic;
using Unibase.Platform.Integrations.Requests;
using System.Dynamic;
using Unibase.Platform.Integrations.Managers;
using Unibase.Core.Helpers;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class SupportEmployeeStageActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// Uses the runtime type, so a subclass reports its own assembly-qualified name.
        /// </summary>
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "SupportEmployeeStage";       
        public string Description => "SupportEmployeeStageActionProvider";      
        public int ActionType => 2;       
        public UniqueKey UniqueId => Actions.SupportEmployeeStage;

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj) 
        {
            await Task.Delay(0);

            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            IUserManager userManager=DependencyConfig.Resolve<IUserManager>();
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
            IIdentityManager identityManager=DependencyConfig.Resolve<IIdentityManager>();

            // One SelectRequest built from the action request serves all the manager lookups
            // below.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            int stagestatus = 5;

            var newStageInfo = await stageManager.GetStageAsync(srequest, obj.NewId);
            var oldStageInfo = await stageManager.GetStageAsync(srequest,obj.OldId);
            var employeeinfo=await contactManager.GetEmployeeByGuidAsync(srequest,obj.Versionguid.ToString());

            // If the new stage is not found or its RefStatusId is not 5, the method skips every
            // integration call and still returns Success. For example, moving to a stage with
            // RefStatusId 3 goes straight to the final return.
            if(newStageInfo.Result!=null && newStageInfo.Result.RefStatusId==stagestatus)
            {
                // The employee's UnibaseId links the contact record to its identity user.
                var userInfo=await identityManager.GetUserAsync(srequest,employeeinfo.Result.UnibaseId);

                if(userInfo.Result != null)
                {
                    IIntegratorManager integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
                    ExecuteService executeService = new ExecuteService();
                    // The lookup payload has a single member, contactid, set to the identity
                    // user's UserId.
                    dynamic user = new ExpandoObject();
                    user.contactid = userInfo.Result.UserId;
                    executeService.PayLoad = user;

                    var userresult=await integrationmgr.ExecuteRequestByServiceCodeAsync(request,"supportuser_getsupportuser",executeService) as ActionResponse;
                    
                    // The integration's error message is passed on under code "1".
                    if (userresult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse.CreateErrorResponse("1", userresult.Message);
                    }

                    // The lookup result is turned into a string and parsed as a JSON array, giving
                    // one dictionary per support-user row.
                    List<Dictionary<string, object>> Response = JsonHelper.DeserializeJson(userresult.Result.ToString(), typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;

                    for (int i = 0; i < Response.Count; i++)
                    {
                        // Each field falls back to an empty string when its key is missing or
                        // null. Source keys are renamed: contactname becomes username and
                        // emailaddress becomes email.
                        IDictionary<string, object> obje = new ExpandoObject();
                        obje["unibaseid"] =(Response[i].ContainsKey("unibaseid") && Response[i]["unibaseid"] != null) ? Response[i]["unibaseid"].ToString():string.Empty;
                        obje["username"] = (Response[i].ContainsKey("contactname") && Response[i]["contactname"] != null) ? Response[i]["contactname"].ToString() : string.Empty; 
                        obje["phonenumber"] = (Response[i].ContainsKey("phonenumber") && Response[i]["phonenumber"] != null) ? Response[i]["phonenumber"].ToString() : string.Empty;
                        obje["email"] = (Response[i].ContainsKey("emailaddress") && Response[i]["emailaddress"] != null) ? Response[i]["emailaddress"].ToString() : string.Empty;
                        obje["stagename"] = (Response[i].ContainsKey("stagename") && Response[i]["stagename"] != null) ? Response[i]["stagename"].ToString() : string.Empty;
                        // Each update call sends only the current row, because this replaces the
                        // payload left by the previous call.
                        executeService.PayLoad = obje as ExpandoObject;
                        var result = await integrationmgr.ExecuteRequestByServiceCodeAsync(request, "supportuser_updatesupportuser", executeService) as ActionResponse;

                        // The first failed update stops the loop. Updates already sent for earlier
                        // rows stay in place.
                        if (result.Status == ResponseStatus.Error)
                        {
                            return ActionResponse.CreateErrorResponse("1", result.Message);
                        }
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Success");
            
        }
        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Task.Delay(0) completes at once, so this returns null synchronously and gives no
            // response for the changing phase.
            await Task.Delay(0);
            return null;
        }
    }
    
}
