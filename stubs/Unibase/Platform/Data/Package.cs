namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the class (and assembly) of a provider.</summary>
    public class Package
    {
        public Package(string className, string assemblyName = null)
        {
            ClassName = className;
            AssemblyName = assemblyName;
        }

        public string ClassName { get; }
        public string AssemblyName { get; }

        public override string ToString() => ClassName;
    }
}
