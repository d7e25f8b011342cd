/*
 * Registers an employee's photo with a face-recognition integration service when an employee form
 * action runs. ExecuteAsync reads the employee id and optional photo URL from the
 * "galmeliocrm_employees" document parameters and resolves the platform user to get an EllanoId.
 * If a photo URL is present, it loads that file, names it by the EllanoId, and posts it to the
 * "facerecognization_register" service. It then returns the incoming request object and
 * primary-key value unchanged. The properties identify the action to the form framework, and
 * UniqueId and AppliedApps both use Actions.UploadUserImage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Data.Common;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Configurations;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.Files;
using Unibase.Core.Helpers.Files.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.GPS;
using System.Text.Json.Nodes;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Integrations.Managers;
using Unibase.Dependency;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UploadUserImagePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            // Uses GetType rather than a fixed type, so a subclass would report its own
            // assembly-qualified name.
            get { return this.GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "Upload User Image Post"; }
        }

        public string Description
        {
            get { return "Upload User Image PostActionProvider"; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.UploadUserImage; }
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                List<UniqueKey> appKeys = new List<UniqueKey>()
                {
                    Actions.UploadUserImage
                };
                return appKeys;
            }
        }
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        /// <summary>
        /// Only an integration error produces a failure response; a missing photo URL or an unknown
        /// user still ends in success.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
             long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);
           IDictionary<string, object> dictObj = obj;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            
            // Precondition: the parameters must hold a "galmeliocrm_employees" entry, because Find
            // returns null otherwise and the next line dereferences it.
            DocParameter employeesinfo = docParametersList.Find(x => x.DocType == "galmeliocrm_employees");
            // Convert.ToInt64 accepts a string or boxed number, so "42" gives 42, and a null value
            // gives 0, which skips the user lookup below.
            long userid = Convert.ToInt64(employeesinfo.Parameters["employeeid"]);
            var _usermanager = DependencyConfig.Resolve<IIdentityManager>();
            var _fileHelper = DependencyConfig.Resolve<IFileHelper>();
            string ellanoid = "";
            // An id of 0 means there is no platform user to look up, so ellanoid keeps its
            // initial value.
            if (userid != 0)
            {
                SelectResponse<User> userdata=await _usermanager.GetUserAsync(srequest, userid);
                // When no user is found, the photo is still sent, under the initial ellanoid
                // value.
                if(userdata.Result!=null)
                ellanoid = userdata.Result.UnibaseId;
            }
            string  photourl ="";
            // The photo URL is optional; when the key is absent or its value is empty, nothing is
            // sent to the face service.
            if (employeesinfo.Parameters.ContainsKey("photourl"))
            {
                photourl = employeesinfo.Parameters["photourl"].ToString();
            }
            string    currenturl = ConfigurationRegistry.Configuration["currenturl"];
            Unibase.Core.Helpers.Files.Requests.File imageFileObj = new Unibase.Core.Helpers.Files.Requests.File();
            
            if (!String.IsNullOrEmpty(photourl))
            {

                // The photo is read back through the file helper, so photourl must be a path that
                // helper can resolve.
                Unibase.Core.Helpers.Files.Infos.File fileinfo = await _fileHelper.GetFileInfoAsync(photourl);
                imageFileObj.FileData = fileinfo.FileData;
                // The face service keys the registration by file name, so the photo is stored
                // under the user's EllanoId, not the employee id.
                imageFileObj.FileName = ellanoid;
                imageFileObj.FileType = fileinfo.FileType;
                // The configured "currenturl" setting goes in FilePath.
                imageFileObj.FilePath = currenturl;

                var executeService = new Unibase.Platform.Integrations.Requests.ExecuteService();
                string imageObj = JsonSerializer.Serialize(imageFileObj);
                // The serialize-then-deserialize round trip turns the typed File into an
                // ExpandoObject with the same fields, which is the form PayLoad takes.
                ExpandoObject expObj = JsonHelper.DeserializeJson(imageObj, typeof(ExpandoObject)) as ExpandoObject;
                executeService.PayLoad = expObj;
                string finalJson = JsonSerializer.Serialize(executeService.PayLoad);
                var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
                var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "facerecognization_register", executeService);
                // Only the Error status stops the action; any other status counts as a successful
                // registration.
                if (result.Status == ResponseStatus.Error)
                {
                    // The integration's own message is passed on under the code "404" whatever the
                    // underlying cause.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", result.Message);
                }
            }
        
            
            // Returns the request object and DefaultPKValue exactly as received, since this action
            // only has a side effect on the face service.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
                formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
            
        }
    }

}
