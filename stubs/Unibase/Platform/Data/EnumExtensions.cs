using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the column of an Info's Property name (the name in lower case, as the
    /// tables name their columns).</summary>
    public static class EnumExtensions
    {
        public static string DbColumnName(this Enum property) => property.ToString().ToLowerInvariant();
    }
}
