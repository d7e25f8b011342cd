/*
 * Checks, once a contact document's stage has changed, that the organization found by the
 * document's version guid has at least one grouped tag (LoB) and a default address. If either is
 * missing, it returns an error response that names what is missing. The managers are resolved from
 * the dependency container on each call, and all the work is in OnChangedAsync.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CustomerAddressAndLoBValidationsStageChangePostActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "CustomerAddressAndLoBValidationsStageChange";

        public string Description => "Customer Address And LoB Validations Stage Change";

        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.AddressAndLoBValidation;

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {

            //Get address and lob through Versionguid
                string Versionguid= obj.Versionguid;
                
            // Converts the incoming action request into a select request so that the same request
            // context is passed to every manager lookup below.
            var srequest = (SelectRequest)SelectRequest.FromRequest(request);

            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            ITagManager _tagManager = DependencyConfig.Resolve<ITagManager>();
            IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();

            long OrganizationId = 0;
            // The organization is looked up by the document's version guid; when none is found,
            // every check is skipped and the method falls through to the success response.
            var orgInfo = await _organizationManager.GetOrganizationByGuidAsync(srequest, Versionguid);
                if (orgInfo.Result != null)
                {
                    OrganizationId = orgInfo.Result.OrganizationId;

                    // Both lookups pass the organization id as the contact id, so the tags and the
                    // default address checked are the organization's own.
                    var groupWiseTagsInfo = await _tagManager.GetGroupWiseTagAsync(srequest, OrganizationId);
                    var addressInfo = await _addressManager.GetDefaultAddressByContactIdAsync(srequest, OrganizationId);

                    // The combined case is tested first so that a record missing both gets a
                    // single message; for example, no tags and no address gives "Address & LoB Not
                    // Found", while no tags with an address present gives "LoB Not Found".
                    if (addressInfo.Result == null && groupWiseTagsInfo.Result.Count == 0)
                    {
                        return  ActionResponse.CreateErrorResponse("1", "Address & LoB Not Found");

                    }
                    if (groupWiseTagsInfo.Result.Count == 0)
                    {
                        return ActionResponse.CreateErrorResponse("1", "LoB Not Found");
                    }
                    if (addressInfo.Result == null)
                    {
                        return ActionResponse.CreateErrorResponse("1", "Address Not Found");
                    }
                }
           
            return  ActionResponse.CreateSuccessResponse("Success");
        }

        public async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
