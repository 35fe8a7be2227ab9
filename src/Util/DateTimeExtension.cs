/*
 * Tells whether a moment's time of day lies between two times, inclusive, wrapping past midnight
 * when start is not before end.
 */
using System;

namespace Beltaro.FastSeller.Gerador.Util
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// This is a plain static method, not an extension, because the parameter has no this.
        /// </summary>
        public static bool TimeBetween(DateTime datetime, TimeSpan start, TimeSpan end)
        {
            var now = datetime.TimeOfDay;

            if (start < end)
                return start <= now && now <= end;

            // Overnight window: for 22:00–06:00, 23:00 gives !(06<23 && 23<22) = true and 12:00
            // gives false. When start equals end, this branch returns true for every time.
            return !(end < now && now < start);
        }
    }
}
