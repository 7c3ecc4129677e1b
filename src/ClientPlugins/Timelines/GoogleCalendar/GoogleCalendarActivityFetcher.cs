/*
 * Produces a timeline's calendar activities for a range of day numbers, newest first, by asking
 * the importer for one day's events at a time. Each day's bounds come from the app's day-start
 * shift. The importer is given factories so that every group and activity it builds belongs to the
 * requested timeline.
 */
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ManicTimeGrammar;
using Oblatix.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            // Because the method is an iterator, this runs when the first item is requested, and
            // every day in the range uses this one shift.
            DayStartShift dayStartShift = this.globalAppSettings.GetSnapshot(null, false).GetDayStartShift();
            var gTimeline = (GoogleCalendarTimeline)timeline;
            // Walks the days backwards, so for startDate 3 and endDate 5 it fetches days 5, 4,
            // then 3, and it yields nothing when startDate exceeds endDate.
            for (var date = endDate; date >= startDate; date--)
            {
                var startDateTime = date.AsStartDateTime((TimeSpan)dayStartShift);
                var endDateTime = date.AsEndDateTime((TimeSpan)dayStartShift);
                var importEvents = this.googleCalendarImporter.GetEvents(
                    gTimeline.TimelineKey,
                    () => this.timelineEntityFactory.Create<Group>(timeline),
                    () => this.timelineEntityFactory.Create<Activity>(timeline),
                    gTimeline.CalendarsToShow,
                    startDateTime,
                    endDateTime);
                // Orders each day's events latest-ending first, matching the backwards walk over
                // days.
                foreach (var activity in importEvents.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
