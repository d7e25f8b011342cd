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
