using System;
using Unibase.Platform.Data;

namespace Unibase.Platform.Helpers
{
    /// <summary>Stand-in (Unibase platform): rounds amounts half away from zero, to the given places or
    /// to the request's "roundoff" setting (2 when not set).</summary>
    public static class RoundHelper
    {
        public static decimal AwayFromZero(this decimal value, int decimals = 2) =>
            Math.Round(value, decimals, MidpointRounding.AwayFromZero);

        public static decimal AwayFromZero(BaseRequest request, decimal value)
        {
            int roundoff = request?.Identity?.GetSetting<int>("roundoff") ?? 0;
            return AwayFromZero(value, roundoff == 0 ? 2 : roundoff);
        }

        public static decimal AwayFromZero(BaseRequest request, decimal value, int decimals) => AwayFromZero(value, decimals);
    }
}
