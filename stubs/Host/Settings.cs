// Stands in for the host application: its settings and its day numbers, shifted by the day start.
using Oblatix.ManicTime.Shared.DayStartShifting;

namespace Oblatix.ManicTime.Shared.DayStartShifting
{
    /// <summary>How long after midnight the host's days begin.</summary>
    public readonly struct DayStartShift(TimeSpan shift)
    {
        private readonly TimeSpan shift = shift;

        /// <summary>The host's setting: zero unless set.</summary>
        public static DayStartShift Current { get; set; }

        public static explicit operator TimeSpan(DayStartShift dayStartShift) => dayStartShift.shift;
    }

    public static class DayStartShiftExtensions
    {
        /// <summary>The date whose shifted day holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, DayStartShift dayStartShift)
        {
            return (time - (TimeSpan)dayStartShift).Date;
        }

        /// <summary>A clock time put on the scale of the shifted days.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time)
        {
            return time - (TimeSpan)DayStartShift.Current;
        }
    }
}

namespace Oblatix.ManicTime.Shared.Time
{
    /// <summary>Day numbers count the days since 0001-01-01, one a day.</summary>
    public static class DayNumberExtensions
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift)
        {
            return new DateTime(day * TimeSpan.TicksPerDay) + dayStartShift;
        }

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift)
        {
            return (day + 1).AsStartDateTime(dayStartShift);
        }
    }
}

namespace Oblatix.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        /// <summary>The settings now.</summary>
        public GlobalAppSettings GetSnapshot(object scope = null, bool refresh = false)
        {
            return this;
        }

        public DayStartShift GetDayStartShift()
        {
            return DayStartShift.Current;
        }
    }
}
