using System.Reflection;

namespace Unibase.Platform.Helpers
{
    /// <summary>Stand-in (Unibase platform): shallow copies: obj.Clone().ShallowClone() copies obj,
    /// obj.Clone().ShallowClone(other) copies other (a member-wise copy: the same field values).</summary>
    public static class CloneExtensions
    {
        public static Cloner<T> Clone<T>(this T source) => new Cloner<T>(source);
    }
}
