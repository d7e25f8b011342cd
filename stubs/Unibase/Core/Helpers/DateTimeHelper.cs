using System;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): date helpers: the date part of a time, and the platform's empty date.</summary>
    public static class DateTimeHelper
    {
        public static DateOnly ToDate(DateTime dateTime) => DateOnly.FromDateTime(dateTime);

        /// <summary>The date that stands for "no date" (DateOnly's minimum).</summary>
        public static DateOnly GetMinDate() => DateOnly.MinValue;
    }
}
