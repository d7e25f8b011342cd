using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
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

        Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var execute = GetType().GetMethod("Execute", new[] { typeof(ActionRequest), typeof(object), typeof(ExpandoObject), typeof(List<DocParameter>), typeof(long).MakeByRefType() });
            if (execute == null) throw new NotImplementedException(GetType().FullName + ".ExecuteAsync");
            var args = new object[] { request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue };
            ActionResponse<ExpandoObject> result;
            try { result = (ActionResponse<ExpandoObject>)execute.Invoke(this, args); }
            catch (TargetInvocationException ex) when (ex.InnerException != null) { throw ex.InnerException; }
            providerObject.DefaultPKValue = (long)args[4];
            return Task.FromResult(new ActionResponse<FormActionResponse>
            {
                Status = result.Status,
                Code = result.Code,
                Message = result.Message,
                PkValue = result.PkValue,
                Result = new FormActionResponse { Obj = result.Result, PkValue = providerObject.DefaultPKValue }
            });
        }
    }
}
