/*
 * Copies a customer's tag data into the tenant that owns the related organization when this form
 * action runs. ExecuteAsync reads the record's "assaignedtenantid_globalcin" value, looks up the
 * organization by that global CIN and takes its assigned tenant id. It then generates an admin
 * identity for that tenant, finds the "Galmelio_Platform_Crm_Customer Tags_portability" form and
 * saves a new dynamic record there. Each failed step returns an error response with code "1";
 * otherwise it returns success with the provider's default primary key.
 */
using Unibase.Platform.Keys;
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Common.Managers;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Forms.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CustomerTags_PrimaryPreAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "CustomerTags_primary";
            }
        }

        public string Description
        {
            get
            {
                return "Update Customer Tags";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.CustomerTags_primary;
            }
        }

        public int ActionType
        {
            get { return 1; }
        }

        /// <summary>
        /// Restricts this action to the Actions.Customers app key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.Customers };
            }
        }

        public async System.Threading.Tasks.Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var Id = providerObject.IdValue;
            var reqObj = providerObject.RequestObject;
            var pkValue = providerObject.DefaultPKValue;

            var optionsRequest = SelectRequest.FromRequest(request);
            // Treats the submitted record as a string-keyed dictionary so its fields can be read
            // by name below.
            IDictionary<string, dynamic> refData = reqObj;

            var _contactManager = DependencyConfig.Resolve<IContactManager>();
            var _userManager = DependencyConfig.Resolve<IUserManager>();
            var _formManager = DependencyConfig.Resolve<IFormManager>();


            var DIN = new SelectResponse<Organization>();
            long tenantId = 0;

            // A missing key or a null value fails here, before any lookup runs.
            dynamic globalcin = refData["assaignedtenantid_globalcin"].ToString();

            DIN = await _contactManager.GetOrganizationByGlobalCINAsync(optionsRequest, globalcin);

            if (DIN.Result != null)
            {
                tenantId = DIN.Result.AssaignedTenantId;
                // A tenant id of zero skips the identity, form and save steps entirely, and
                // control still reaches the success response at the end.
                if (tenantId != 0)
                {
                    //Generate Identity
                    var identity = await _userManager.GenerateAdminAuthenticationAsync(tenantId);
                    if (identity != null)
                    {
                        // This request carries only the generated identity, so the form lookup and
                        // save run as that tenant's admin rather than as the caller.
                        ActionRequest actionRequest = new ActionRequest { Identity = identity };
                        var selectRequest = SelectRequest.FromRequest(actionRequest);


                        // The form is looked up by name in the target tenant, and its FormId is
                        // used for the save.
                        var formresp = await _formManager.GetFormAsync(selectRequest, "Galmelio_Platform_Crm_Customer Tags_portability");
                        if (formresp.Result != null)
                        {
                            dynamic exppando = new ExpandoObject();
                            exppando.globalcin = refData["globalcin"].ToString();
                            exppando.cin = refData["cin"].ToString();
                            // TagControl is copied as is, without ToString, so its value keeps its
                            // original shape, unlike the three string fields.
                            exppando.TagControl = refData["TagControl"];
                            exppando.contactid = refData["contactid"].ToString();

                            var resp = await _formManager.SaveDynFormAsync(actionRequest, formresp.Result.FormId, exppando);
                            // Only an Error status stops the action; any other status falls
                            // through to the success response.
                            if (resp.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", resp.Message);
                            }
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", formresp.Message);
                        }

                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Generate Identity failed for Tenant - " + tenantId.ToString());
                    }
                }
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "DIN Not Found");
            }

            // No object is returned, only the primary key value taken from the provider object.
            var result = new FormActionResponse { Obj = null, PkValue = pkValue };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", result);
        }
    }
}
