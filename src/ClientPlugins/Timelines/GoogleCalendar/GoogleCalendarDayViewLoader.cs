/*
 * Loads calendar events for the day view in the background and reports each timeline through the
 * callback as soon as its events are fetched. Each timeline gets its own callback call with a
 * one-entry dictionary. That call carries either a result, or a null result with the exception, so
 * one failing timeline doesn't stop the others.
 */
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The work runs on a queued worker thread, so BeginLoad returns before any result, and
            // the callback is invoked on that thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // Every timeline is fetched for the same fromLocalTime to toLocalTime window.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            onLoadComplete(
                                new[] { timeline }
                                    .ToDictionary(a => a,
                                        a =>
                                        {
                                            // The cast throws for a timeline of any other type,
                                            // and the catch below reports that timeline alone.
                                            var gTimeline = (GoogleCalendarTimeline)a;
                                            var activities = this.googleCalendarImporter.GetEvents(
                                                gTimeline.TimelineKey,
                                                () => this.timelineEntityFactory.Create<Group>(timeline),
                                                () => this.timelineEntityFactory.Create<Activity>(timeline),
                                                gTimeline.CalendarsToShow,
                                                fromLocalTime,
                                                toLocalTime);
                                            // The result carries the events, an empty folder array
                                            // and null as the third argument.
                                            return new DayViewLoadResult(activities, new Folder[0], null);
                                        }),
                                null);
                        }
                        catch (Exception e)
                        {
                            // Reached if fetching fails or the success callback itself throws. The
                            // timeline is reported with a null result and the error, and the loop
                            // moves on.
                            onLoadComplete(
                                new[] { timeline }
                                    .ToDictionary(a => a,
                                        a => (DayViewLoadResult)null),
                                e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Catches exceptions from outside the per-timeline handling, such as the
                    // callback throwing inside the inner catch. Every timeline is then reported
                    // with a null result and this exception, including timelines already reported.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(a => a,
                            a => (DayViewLoadResult)null),
                        e);
                }
            });
        }
    }
}
