using System.Reflection;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the actions of form action providers of the older forms, which
    /// give no ExecuteAsync(request, FormActionProviderObject) of their own: ExecuteAsync(request, dynamic
    /// providerObject), Execute(FormActionRequest, Request), ActionExecute(ProviderObject, Request),
    /// RunAction(FormProviderObject, SelectRequest) and PostSaveFormActionProviderAsync(SelectRequest,
    /// ProviderObject). The platform runs the one the provider gives with the save's record, form and
    /// documents; null when it gives none.</summary>
    public static class OlderFormActions
    {
        public static Task<ActionResponse<FormActionResponse>> RunAsync(object provider, ActionRequest request, FormActionProviderObject providerObject)
        {
            var type = provider.GetType();
            var flags = BindingFlags.Public | BindingFlags.Instance;
            var method = type.GetMethod("ExecuteAsync", flags, null, new[] { typeof(ActionRequest), typeof(object) }, null);
            if (method != null)
                return (Task<ActionResponse<FormActionResponse>>)method.Invoke(provider, new object[] { request, new DynamicProviderObject(providerObject) });
            method = type.GetMethod("Execute", flags, null, new[] { typeof(FormActionRequest), typeof(Request) }, null);
            if (method != null)
                return (Task<ActionResponse<FormActionResponse>>)method.Invoke(provider, new object[] { new FormActionRequest(providerObject), request });
            method = type.GetMethod("ActionExecute", flags, null, new[] { typeof(ProviderObject), typeof(Request) }, null);
            if (method != null)
                return (Task<ActionResponse<FormActionResponse>>)method.Invoke(provider, new object[] { Copy<ProviderObject>(providerObject), request });
            var run = type.GetMethod("RunAction", flags, null, new[] { typeof(FormProviderObject), typeof(SelectRequest) }, null);
            if (run != null)
                return (Task<ActionResponse<FormActionResponse>>)run.Invoke(provider, new object[] { Copy<FormProviderObject>(providerObject), SelectRequest.FromRequest(request) });
            var postSave = type.GetMethod("PostSaveFormActionProviderAsync", flags, null, new[] { typeof(SelectRequest), typeof(ProviderObject) }, null);
            if (postSave != null)
                return (Task<ActionResponse<FormActionResponse>>)postSave.Invoke(provider, new object[] { SelectRequest.FromRequest(request), Copy<ProviderObject>(providerObject) });
            return null;
        }

        /// <summary>Runs a form's action provider as the form save does: a provider of the form that reads its request
        /// and posted form from itself is given them first, and its PerformAction(), when it has one, runs in place of
        /// ExecuteAsync (the host's form route and FormManager's save).</summary>
        public static Task<ActionResponse<FormActionResponse>> ExecuteAsync(IFormActionProvider provider, ActionRequest request, FormActionProviderObject providerObject)
        {
            if (provider is BaseFormActionProvider withFields) { withFields.request = request; withFields.providerObject = providerObject; }
            return provider.GetType().GetMethod("PerformAction", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null)?.Invoke(provider, null) as Task<ActionResponse<FormActionResponse>>
                ?? provider.ExecuteAsync(request, providerObject);
        }

        private static T Copy<T>(FormActionProviderObject source) where T : FormActionProviderObject, new()
        {
            var copy = new T();
            ((FormActionProviderObject)copy).IdValue = source.IdValue;
            copy.RequestObject = source.RequestObject;
            ((FormActionProviderObject)copy).DocParametersList = source.DocParametersList;
            copy.DefaultPKValue = source.DefaultPKValue;
            copy.FormId = source.FormId;
            copy.InstalledAppId = source.InstalledAppId;
            return copy;
        }
    }
}
