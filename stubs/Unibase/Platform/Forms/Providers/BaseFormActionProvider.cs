using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the form action providers (itself one, so a provider
    /// that derives from it alone is run as one), with a manager's data access; a provider may give its
    /// name, key and action type by overriding.</summary>
    public class BaseFormActionProvider : BaseManager, IFormActionProvider
    {
        /// <summary>The provider's class name, by which a form action row names it.</summary>
        public virtual string ControllerClass => GetType().FullName;
        public virtual string FormActionName => null;
        public virtual string Description => null;
        public virtual UniqueKey UniqueId => null;
        public virtual int ActionType => 0;
        public virtual List<UniqueKey> AppliedApps => null;
        /// <summary>The older form's builders of the form object: the named values as an object, and a JSON
        /// object's values merged into the form object (each value replacing the one of its name).</summary>
        public System.Dynamic.ExpandoObject CreateExpando(List<Unibase.Platform.Data.Helpers.Obj> values)
        {
            IDictionary<string, object> e = new System.Dynamic.ExpandoObject();
            foreach (var v in values) e[v.Name] = v.Value;
            return (System.Dynamic.ExpandoObject)e;
        }

        public System.Dynamic.ExpandoObject ToExpando(string json, System.Dynamic.ExpandoObject obj)
        {
            IDictionary<string, object> target = obj ?? new System.Dynamic.ExpandoObject();
            var values = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(json) as IDictionary<string, object>;
            if (values != null)
                foreach (var v in values) target[v.Key] = v.Value;
            return (System.Dynamic.ExpandoObject)target;
        }

        /// <summary>Whether a failure of the provider may be passed over (the save goes on).</summary>
        public virtual bool isOptional => false;

        /// <summary>The form save's request and posted form, as a provider of the older form reads them
        /// (the platform sets them before it runs the provider).</summary>
        public ActionRequest request { get; set; }
        public FormActionProviderObject providerObject { get; set; }

        /// <summary>The platform's call: a provider written against the older FormProviderObject form gets it
        /// in that form (the id kept back from it).</summary>
        public virtual async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            if (providerObject is FormProviderObject older) return await ExecuteAsync(request, older);
            var copy = new FormProviderObject
            {
                IdValue = providerObject.IdValue, RequestObject = providerObject.RequestObject, DocParametersList = providerObject.DocParametersList,
                DefaultPKValue = providerObject.DefaultPKValue, FormId = providerObject.FormId, InstalledAppId = providerObject.InstalledAppId
            };
            var result = await ExecuteAsync(request, copy);
            providerObject.DefaultPKValue = copy.DefaultPKValue;
            return result;
        }

        /// <summary>The action of a provider that gives no ExecuteAsync: its action of an older form
        /// (RunAction, PostSaveFormActionProviderAsync, or Execute over the form's values), else none: the
        /// form's values go on unchanged.</summary>
        public virtual Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormProviderObject providerObject) =>
            OlderFormActions.RunAsync(this, request, providerObject)
            ?? Execute(request, providerObject.RequestObject, providerObject.DefaultPKValue.ToString());

        /// <summary>The older form of the action, over the form's values and the record's key (as text); by
        /// default the values go on unchanged.</summary>
        public virtual Task<ActionResponse<FormActionResponse>> Execute(ActionRequest request, System.Dynamic.ExpandoObject obj, string defaultPKValue) =>
            Task.FromResult(ActionResponse<FormActionResponse>.CreateSuccessResponse("success",
                new FormActionResponse { Obj = obj, PkValue = long.TryParse(defaultPKValue, out var pk) ? pk : 0 }));

        /// <summary>The older form's load step (the form's values before it is saved); one that adds
        /// nothing hands the values on unchanged.</summary>
        public virtual Task<ActionResponse<FormActionResponse>> LoadAsync(FormActionProvider providerObject, Request request) =>
            Task.FromResult(ActionResponse<FormActionResponse>.CreateSuccessResponse("success",
                new FormActionResponse { Obj = providerObject.RequestObject as System.Dynamic.ExpandoObject, PkValue = providerObject.DefaultPKValue }));
    }
}
