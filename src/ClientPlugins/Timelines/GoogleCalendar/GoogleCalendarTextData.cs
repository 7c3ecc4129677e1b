/*
 * Holds an integer group colour, a timeline key and an array of calendars to show, each behind a
 * plain get/set property.
 */
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Serializable lets formatters that use this attribute persist the three private fields.
    /// </summary>
    [Serializable]
    public class GoogleCalendarTextData
    {
        private int _groupColor;
        private string _timelineKey;
        private string[] _calendarsToShow;

        public int GroupColor { get { return _groupColor; } set { _groupColor = value; } }
        public string TimelineKey { get { return _timelineKey; } set { _timelineKey = value; } }
        public string[] CalendarsToShow { get { return _calendarsToShow; } set { _calendarsToShow = value; } }
    }
}
