using System;

namespace ManicTime.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        /// <summary>The event has a date, not a date and time.</summary>
        public bool IsAllDay { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset EndTime { get; set; }
    }
}
