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

        /// <summary>The older form's number of the key: the id of the installed app of its unique name
        /// (unibase_installedapps, the first by id); 0 when none is installed.</summary>
        public long Id
        {
            get
            {
                var id = Unibase.Data.Db.ScalarAsync(null, "SELECT installedappid FROM unibase_installedapps WHERE uniquename = @name ORDER BY installedappid LIMIT 1",
                    new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("name", ToString()) }).GetAwaiter().GetResult();
                return id == null || id is System.DBNull ? 0 : System.Convert.ToInt64(id);
            }
        }

        /// <summary>The older form compares a number with a key: the number is the key's (Id).</summary>
        public static bool operator ==(long id, UniqueKey key) => key is not null && key.Id == id;
        public static bool operator !=(long id, UniqueKey key) => !(id == key);

        public override bool Equals(object obj) => obj is UniqueKey k && k.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
    }
}
