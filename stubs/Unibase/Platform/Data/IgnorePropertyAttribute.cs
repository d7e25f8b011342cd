using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a member of an Info or request that is no column of
    /// its table (a list or value the code fills itself).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyAttribute : Attribute
    {
    }
}
