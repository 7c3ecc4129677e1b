using CalendarServerStub;
using ClientPlugins.Timelines.GoogleCalendar;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Tests
{
    /// <summary>
    /// The plug-in loaded as the example loads it, reading the sample calendars from the calendar
    /// server stand-in, which answers one event a page so that paging is followed too.
    /// </summary>
    public static class Host
    {
        public static readonly string ContentDir = Directory.CreateTempSubdirectory("calendar-timeline-tests").FullName;

        public static readonly ServiceContainer Container = Start();

        public static GoogleCalendarTimeline SignedInTimeline(params string[] calendarIds)
        {
            var timeline = Program.CreateTimeline(Container, calendarIds);
            CalendarServer.SignIn(ContentDir, timeline.TimelineKey);
            return timeline;
        }

        private static ServiceContainer Start()
        {
            var server = new CalendarServer(Path.Combine(AppContext.BaseDirectory, "sample.json"), pageSize: 1);
            Environment.SetEnvironmentVariable("CALENDAR_API_BASE_URI", server.BaseUri);
            return Program.LoadPlugin(ContentDir);
        }
    }
}
