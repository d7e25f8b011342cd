using System;

namespace Unibase.Platform.DataSources.Attributes
{
    /// <summary>Stand-in (Unibase platform): marks a manager method that the host serves as an action,
    /// at package/app/module/method.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionMethodAttribute : Attribute
    {
        public ActionMethodAttribute() { }

        public ActionMethodAttribute(string apiName) { ApiName = apiName; }

        /// <summary>The positional form (unique name, app, module, package, description) and the form
        /// with named arguments; arguments not given leave their property unset.</summary>
        public ActionMethodAttribute(string UniqueName = null, string AppName = null, string ModuleName = null, string PackageName = null,
            string Description = null, string ApiName = null, string MethodName = null, string ParamName1 = null,
            string ParamName2 = null, string ParamName3 = null, string ParamName4 = null, string ParamName5 = null)
        {
            this.UniqueName = UniqueName; this.AppName = AppName; this.ModuleName = ModuleName; this.PackageName = PackageName;
            this.Description = Description; this.ApiName = ApiName; this.MethodName = MethodName; this.ParamName1 = ParamName1;
            this.ParamName2 = ParamName2; this.ParamName3 = ParamName3; this.ParamName4 = ParamName4; this.ParamName5 = ParamName5;
        }

        public string ApiName { get; set; }
        public string AppName { get; set; }
        public string Description { get; set; }
        public string UniqueName { get; set; }
        public string MethodName { get; set; }
        public string ModuleName { get; set; }
        public string PackageName { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public string ParamName3 { get; set; }
        public string ParamName4 { get; set; }
        public string ParamName5 { get; set; }
        public string ParamName6 { get; set; }
        public string ParamName7 { get; set; }
        public string ParamName8 { get; set; }
        public bool HasIdValue { get; set; }
        public bool EnableLog { get; set; }
    }
}
