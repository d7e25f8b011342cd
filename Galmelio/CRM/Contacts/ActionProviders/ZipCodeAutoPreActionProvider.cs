using System;
using System.Collections.Generic;
using Unibase.Dependency;
using System.Dynamic;
using Unibase.Core.Helpers;
using Unibase.Core;
using Unibase.Platform.Data;
using Newtonsoft.Json;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Form action that takes the JSON list in a submission's "PinCode" field, saves its first
    /// entry through the zip code form, and writes the zip code and its id back onto the submitted
    /// object. When PinCode is absent or holds an empty list, the object is returned unchanged as a
    /// success.
    /// </summary>
    public class ZipCodeAutoPreActionProvider: BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "ZipCodeAutoPreAction";
        public string Description => "ZipCode Auto Pre Action";
        public UniqueKey UniqueId => Actions.ZipCodeAutoPreActionProvider;
        public int ActionType => 1;
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CityAutoPreActionProvider };


        /// <summary>
        /// The result carries the same request object, possibly with zipcode and zipcodeid added,
        /// and the provider's default primary key value.
        /// </summary>
        public async System.Threading.Tasks.Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            try
            {
                // Get object (default gets) from provider object object;
                object currentIdValue = providerObject.IdValue;
                ExpandoObject actionDynamicObject = providerObject.RequestObject;
                List<DocParameter> docParameters = providerObject.DocParametersList;
                long defaultPkValue = providerObject.DefaultPKValue;
                // Viewing the ExpandoObject as a dictionary lets keys be tested with ContainsKey
                // and set by name. Writes through obj change the same object that is later placed
                // in the response.
                IDictionary<string, dynamic> obj = actionDynamicObject;
                var db = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
                var cityManager = Unibase.Dependency.DependencyConfig.Resolve<ICityManager>();
                var formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
                SelectRequest selectRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);

                var connectionInfo = GetConnectionAsync(request);
                // Get ZipCode details
                if (obj.ContainsKey("PinCode"))
                {

                    // PinCode holds JSON text for a list of City entries, and only the first entry
                    // is read.
                    string cityDetailsJson = obj["PinCode"].ToString();
                    List<City> cityDetails = JsonHelper.DeserializeJson<List<City>>(cityDetailsJson);
                    if (cityDetails.Count > 0)
                    {
                        string cityCode = cityDetails[0].CityCode;
                        string cityName = cityDetails[0].CityName;
                        string zipCode = cityDetails[0].ZipCode;
                        string poName = cityDetails[0].POName;
                        long cityID = 0;
                        long zipcodeId = 0; 
                        // cityid stays 0 when the submission has no such key. A value that is not
                        // a whole number makes Convert.ToInt64 throw, which leaves the method
                        // through the rethrow below.
                        if (obj.ContainsKey("cityid"))
                            cityID = Convert.ToInt64(obj["cityid"].ToString());
                        // A non-empty zip code is looked up by value in the zip codes table to
                        // find its id. An empty zip code ends the action with an error response
                        // before any form is loaded or saved.
                        if (zipCode != "")
                        {
                            Select select = new Select()
                            .From("Galmeliocrm_ZipCodes")
                            .Where("zipcode", zipCode)
                                .Columns("zipcodeid"); ;
                            zipcodeId = await db.ExecuteScalarAsync<long>(connectionInfo, select.ToString(), InstructionType.Sql, select.GetParameters(SqlDialect.Default()));
                        }
                        else
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Zipcode- '" + zipCode + "' not found");

                        string zipcodeFormName = "Galmelio_crm_zipcodes_CreateZipCodesform";
                        long zc_formId = 0;
                        // The zip code form is resolved by name on every call. If no form comes
                        // back, the action returns an error and nothing is saved.
                        var z_form = await formManager.GetFormAsync(selectRequest, zipcodeFormName);
                        if (z_form.Result != null)
                            zc_formId =z_form.Result.FormId; //get zipcode formid here
                        else
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "City Form Not Found");

                        // The save payload carries the city name and id, the zip code, the post
                        // office name and the id from the lookup. cityremoteid is always sent as
                        // "0".
                        dynamic endFieldsZC = new ExpandoObject();
                        endFieldsZC.cityid_cityname = cityName;
                        endFieldsZC.cityid = cityID;
                        endFieldsZC.zipcode = zipCode;
                        endFieldsZC.cityremoteid = "0";
                        endFieldsZC.zipcodeid = zipcodeId;
                        endFieldsZC.poname = poName;
                        var saveResponse = await formManager.SaveDynFormAsync(request, zc_formId, endFieldsZC);
                        // A failed save stops the action and passes the form manager's message
                        // back to the caller.
                        if (saveResponse.Status == ResponseStatus.Error)
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", saveResponse.Message);

                        // The save result is parsed as the zip code id. If it is not a number,
                        // TryParse sets zipcodeId to 0, replacing the value from the lookup.
                        long.TryParse(saveResponse.Result.ToString(), out zipcodeId);

                        // Both keys are added or overwritten on the submitted object, so the
                        // caller receives them through the response's Obj.
                        obj["zipcode"] = zipCode;
                        obj["zipcodeid"] = zipcodeId;
                    }
                }

                FormActionResponse formActionResponse = new FormActionResponse();
                formActionResponse.Obj = obj as ExpandoObject;
                // PkValue is the provider's DefaultPKValue, not the saved zip code id.
                formActionResponse.PkValue = defaultPkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
            }catch(Exception ex)
            {
                // Exceptions, including JSON and number conversion failures, reach the caller
                // unchanged instead of becoming error responses.
                throw;
            }
        }
    }
}
