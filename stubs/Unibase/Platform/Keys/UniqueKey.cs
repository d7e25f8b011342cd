namespace Unibase.Platform.Keys
{
    /// <summary>Stand-in (Unibase platform): the name of a provider, form, app or action:
    /// Company_ModuleType_Module_App_Type_Name. The host finds providers by it.</summary>
    public class UniqueKey
    {
        public UniqueKey(string company, ModuleType moduleType, string module, string app, UniqueType uniqueType, string name)
        {
            Company = company;
            ModuleType = moduleType;
            Module = module;
            App = app;
            UniqueType = uniqueType;
            Name = name;
        }

        public string Company { get; }
        public ModuleType ModuleType { get; }
        public string Module { get; }
        public string App { get; }
        public UniqueType UniqueType { get; }
        public string Name { get; }

        public override string ToString() => $"{Company}_{ModuleType}_{Module}_{App}_{UniqueType}_{Name}";

        public override bool Equals(object obj) => obj is UniqueKey k && k.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }
}
