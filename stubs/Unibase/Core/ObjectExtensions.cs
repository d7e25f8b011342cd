namespace Unibase.Core
{
    /// <summary>Stand-in (Unibase platform): conversions of any value.</summary>
    public static class ObjectExtensions
    {
        /// <summary>The value's text, or an empty string for null.</summary>
        public static string ToStringOrEmpty(this object value) => value?.ToString() ?? string.Empty;
    }
}
