using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a member that is no column: the repository neither
    /// reads nor writes it.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyAttribute : Attribute
    {
    }
}
