using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a property that is no column of the table; rows are
    /// mapped by column name, so such a property is simply never filled from one.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyAttribute : Attribute
    {
    }
}
