using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): runs before (ActionType 1) or after (2) a form is saved.
    /// A provider of the older form gives Execute(request, idValue, obj, docParametersList, ref
    /// defaultPKValue) instead of ExecuteAsync; the platform calls that one for it.</summary>
    public interface IFormActionProvider
    {
        UniqueKey UniqueId { get; }
        /// <summary>The provider's class name, by which a form action row names it.</summary>
        string ControllerClass => GetType().FullName;

        Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var older = OlderFormActions.RunAsync(this, request, providerObject);
            if (older != null) return older;
            long defaultPKValue = providerObject.DefaultPKValue;
            var result = Execute(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, ref defaultPKValue);
            providerObject.DefaultPKValue = defaultPKValue;
            return Task.FromResult(new ActionResponse<FormActionResponse>
            {
                Status = result.Status,
                Code = result.Code,
                Message = result.Message,
                PkValue = result.PkValue,
                Result = new FormActionResponse { Obj = result.Result, PkValue = providerObject.DefaultPKValue }
            });
        }

        /// <summary>The older, synchronous form (a provider gives it publicly or as IFormActionProvider.Execute);
        /// a provider that gives neither form has no action to run.</summary>
        ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue) =>
            ActionResponse<ExpandoObject>.CreateErrorResponse("501", GetType().FullName + " gives no action to run.");
    }
}
