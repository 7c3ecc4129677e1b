/*
 * Marks the Google Calendar plugin and holds the type names it registers its source and timeline
 * under.
 */
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";

        /// <summary>
        /// Holds the same string as SourceTypeName, so the source and timeline types share one
        /// identifier.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const  string TimelineTypeDisplayNameKey = "ManicTime.Plugin.GoogleCalendar.Name";
    }
}
