/*
 * Runs after a contact address form save and sets the address's city from a submitted city name.
 * It reads the nested RequestObj dictionary and acts only when that dictionary has a cityname key.
 * It then looks the city up by name and returns an error response if none is found. Otherwise it
 * updates cityid on the galmeliocrm_contactaddress row whose contactaddressid is the form's
 * default primary key.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Places.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using System;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class UpdateCityPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "City Update";
        public string Description => " City Update Post Action";
        public UniqueKey UniqueId => Actions.CityUpdatePostActionProvider;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.CityUpdatePostActionProvider }; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;
            var dictObj = (IDictionary<string, dynamic>)obj;
            // The as cast yields null when RequestObj is not a dictionary, and the ContainsKey
            // call below then throws.
            IDictionary<string, dynamic> requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;
            ICityManager _cityManager = DependencyConfig.Resolve<ICityManager>();
            var srequest = SelectRequest.FromRequest(request);

            // Without a cityname key nothing is updated, and the success response is still
            // returned.
            if (requestObj.ContainsKey("cityname"))
            {
                string CityName = (requestObj["cityname"]).ToString();
                var cityInfo = await _cityManager.GetCityByNameAsync(srequest, CityName);
                if (cityInfo.Result == null)
                {
                    // Error code 1 carries the submitted name so the caller sees which city was
                    // not found; no update is made.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City " + CityName + " Not Found");
                }
                // Example: a cityname of Pune that resolves to CityId 42 sets cityid 42 on the
                // address row whose id is defaultPKValue.
                Dictionary<string, dynamic> _values = new Dictionary<string, dynamic>() { { "cityid", cityInfo.Result.CityId } };
                var update_qry = new Update("galmeliocrm_contactaddress")
                    .Values(_values)
                    .Where(Exp.Eq("contactaddressid", defaultPKValue));

                await _repository.ExecuteAsync(request, update_qry);
            }
            FormActionResponse returnresponse = new FormActionResponse();

            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
        }
    }
}
