using System.Text.RegularExpressions;

namespace Unibase.Helpers.RegexHelper
{
    /// <summary>Stand-in (Unibase platform): pattern checks on text.</summary>
    public static class RegexHelper
    {
        /// <summary>Whether the text holds at least one digit.</summary>
        public static bool HasNumber(string text) => text != null && Regex.IsMatch(text, @"\d");
    }
}
