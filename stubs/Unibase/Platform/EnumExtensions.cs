using System;

namespace Unibase.Platform
{
    /// <summary>Stand-in (Unibase platform): an enum member's value as a long.</summary>
    public static class EnumExtensions
    {
        public static long ToLong(this Enum value) => Convert.ToInt64(value);
    }
}
