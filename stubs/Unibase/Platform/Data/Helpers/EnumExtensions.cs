using System;

namespace Unibase.Platform.Data.Helpers
{
    /// <summary>Stand-in (Unibase platform): the column name of a table definition's Property member.</summary>
    public static class EnumExtensions
    {
        public static string PropertyName(this Enum property) => property.ToString().ToLowerInvariant();
    }
}
