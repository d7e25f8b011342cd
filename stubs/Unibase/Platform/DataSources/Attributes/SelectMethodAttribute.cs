using System;

namespace Unibase.Platform.DataSources.Attributes
{
    /// <summary>Stand-in (Unibase platform): marks a manager method that the host serves as a read,
    /// at package/app/module/method.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SelectMethodAttribute : DataSourceMethodAttribute
    {
        public SelectMethodAttribute() { }

        public SelectMethodAttribute(string apiName) { ApiName = apiName; }

        /// <summary>The positional form (unique name, app, module, package, description) and the form
        /// with named arguments; arguments not given leave their property unset.</summary>
        public SelectMethodAttribute(string UniqueName = null, string AppName = null, string ModuleName = null, string PackageName = null,
            string Description = null, string ApiName = null, string MethodName = null, string ParamName1 = null,
            string ParamName2 = null, string ParamName3 = null, string ParamName4 = null, string ParamName5 = null)
            : base(UniqueName, AppName, ModuleName, PackageName, Description, ApiName, MethodName, ParamName1, ParamName2, ParamName3, ParamName4, ParamName5) { }
    }
}
