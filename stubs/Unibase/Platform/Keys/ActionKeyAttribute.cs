using System;

namespace Unibase.Platform.Keys
{
    /// <summary>Stand-in (Unibase platform): names a screen action a provider answers to, by its key
    /// path; the stand-in host reaches providers by their UniqueKey, so it only keeps the path.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ActionKeyAttribute : Attribute
    {
        public ActionKeyAttribute(string key) { Key = key; }

        public string Key { get; }
    }
}
