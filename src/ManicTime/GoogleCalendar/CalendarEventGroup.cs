namespace ManicTime.GoogleCalendar
{
    /// <summary>One calendar's events for a period.</summary>
    public class CalendarEventGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>The calendar's colour from the palette, as an ARGB int.</summary>
        public int Color { get; set; }

        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
