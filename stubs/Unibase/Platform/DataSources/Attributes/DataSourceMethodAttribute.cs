using System;

namespace Unibase.Platform.DataSources.Attributes
{
    /// <summary>Stand-in (Unibase platform): what marks a manager method the host serves, at
    /// package/app/module/method, with the names of its parameters.</summary>
    public abstract class DataSourceMethodAttribute : Attribute
    {
        protected DataSourceMethodAttribute() { }

        protected DataSourceMethodAttribute(string UniqueName, string AppName, string ModuleName, string PackageName,
            string Description, string ApiName, string MethodName, string ParamName1,
            string ParamName2, string ParamName3, string ParamName4, string ParamName5)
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
