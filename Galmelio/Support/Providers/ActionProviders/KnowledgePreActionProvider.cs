/*
 * Form action provider for the Knowledge/Help action that does no work. The
 * FormActionProviderObject overload unpacks its argument and forwards to the five-argument
 * overload, which returns null. AppliedApps is an empty list.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Galmelio.Support.Requests;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class KnowledgePreActionProvider : BaseManager , IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.PreActionProvider";

        public string FormActionName => "Knowledge/Help";

        public string Description => "This is used to get Admin Role ";

        public UniqueKey UniqueId => Actions.KnowledgePreAction;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
                {
                };
            }
        }

        /// <summary>
        /// Returns null without awaiting anything, so callers of either overload get a null
        /// response rather than a success or error response.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList, long defaultPKValue)
        {
            return null;

        }

        /// <summary>
        /// Forwards the provider object's fields one to one, so it returns whatever the other
        /// overload returns.
        /// </summary>
        public Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}
