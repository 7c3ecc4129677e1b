/*
 * Exercises the plug-in through the one container that Host loads, so every test shares its
 * registries, its sign-in folder and the sample calendar server. Tests build their own timelines
 * with Host.SignedInTimeline and read the results either through Program.LoadDayView, which gives
 * one (timeline, result, error) tuple per timeline, or through the registered activity fetcher.
 * The remaining tests cover credentials kept per timeline key and the add/edit wizard page, which
 * reports progress only through PropertyChanged notifications and is therefore awaited with
 * TaskCompletionSource and a timeout.
 */
using System.Net;
using CalendarServerStub;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.TimelineWizard;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Taken from the plug-in itself so each registry lookup uses the same key the plug-in
        /// registered its parts under.
        /// </summary>
        private const string SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
        private static readonly DateTime December14 = new(2026, 12, 14);
        /// <summary>
        /// Resolved once from the shared container, so every test reads the same registry.
        /// </summary>
        private static readonly SourceTypeRegistry Sources = Host.Container.GetInstance<SourceTypeRegistry>();

        [Fact]
        public void Registration_keeps_every_part_under_the_source_type_name()
        {
            var timelineTypes = Host.Container.GetInstance<TimelineTypeRegistry>();

            Assert.IsType<GoogleCalendarDayViewLoader>(Sources.DayViewLoaders[SourceTypeName]);
            Assert.IsType<GoogleCalendarActivityFetcher>(Sources.ActivityFetchers[SourceTypeName]);
            // The registry holds a factory rather than a page, so it is invoked here to check what
            // it builds.
            Assert.IsType<AddGoogleCalendarTimelineViewModel>(Sources.AddTimelineViewModelFactories[SourceTypeName]());
            Assert.Contains(SourceTypeName, Sources.SourceTypes.Keys);
            // Must hold, since these tests create several timelines of this one type.
            Assert.True(timelineTypes.TimelineTypes[SourceTypeName].AllowMultipleInstances);

            var timeline = Program.CreateTimeline(Host.Container, ["work"]);
            Assert.Same(timelineTypes.TimelineTypes[SourceTypeName], timeline.TimelineType);
            Assert.Equal(["work"], timeline.CalendarsToShow);
            Assert.IsType<SingleGroupActivity>(Host.Container.GetInstance<ITimelineEntityFactory>().Create<Activity>(timeline));
        }

        [Fact]
        public void Day_view_reports_each_timeline_with_its_calendars_events()
        {
            var both = Host.SignedInTimeline("work", "family");
            var family = Host.SignedInTimeline("family");

            // The window is the whole of 14 December, midnight to midnight.
            var callbacks = Program.LoadDayView(Host.Container, [both, family], December14, December14.AddDays(1));

            // Callbacks come back in the order the timelines were passed.
            Assert.Equal([both, family], callbacks.Select(c => c.Item1));
            Assert.All(callbacks, c => Assert.Null(c.Item3));
            var activities = callbacks[0].Item2.Activities;
            // An event with a location is shown as its title, the location in parentheses and a
            // trailing space; one without, such as Review, is its bare title.
            Assert.Equal(["Standup (Room 4) ", "Review", "Dinner (Home) "], activities.Select(a => a.DisplayName));
            // The unchecked cast is needed because these literals exceed int.MaxValue.
            Assert.Equal(("Work", "work", unchecked((int)0xFF7BD148)), (activities[0].Group.DisplayName, activities[0].Group.SourceId, activities[0].Group.Color));
            // Events from one calendar share a single group object, not equal copies.
            Assert.Same(activities[0].Group, activities[1].Group);
            Assert.Equal(("Family", "family", unchecked((int)0xFFFA573C)), (activities[2].Group.DisplayName, activities[2].Group.SourceId, activities[2].Group.Color));
            Assert.Contains("Quarterly numbers", activities[1].TooltipDescription);
            // The second timeline shows only the family calendar, so the work events are absent
            // from it.
            Assert.Equal(["family_dinner"], callbacks[1].Item2.Activities.Select(a => a.SourceId));
        }

        [Fact]
        public void Activity_list_goes_day_by_day_newest_first()
        {
            var timeline = Host.SignedInTimeline("work", "family");
            var firstDay = Program.DayNumber(December14);

            var activities = Sources.ActivityFetchers[SourceTypeName].Enumerate(timeline, firstDay, firstDay + 2, null, default);

            // The release crosses midnight, so it belongs to neither day; the holiday only to its own.
            Assert.Equal(["family_school", "family_holiday", "work_standup2", "family_dinner", "work_review", "work_standup1"],
                activities.Select(a => a.SourceId));
        }

        [Fact]
        public void Import_rules_clamp_timed_events_drop_ones_crossing_a_day_and_spread_all_day_ones()
        {
            var timeline = Host.SignedInTimeline("work", "family");
            // A window that starts at 9:10 on the 15th and ends at midnight, inside a single day.
            var from = new DateTime(2026, 12, 15, 9, 10, 0);
            var to = new DateTime(2026, 12, 16);

            var activities = Program.LoadDayView(Host.Container, [timeline], from, to).Single().Item2.Activities;

            // Only these two events touch the window.
            Assert.Equal(["work_standup2", "family_holiday"], activities.Select(a => a.SourceId));
            var standup = activities[0];
            // The standup is cut to begin at the window's 9:10 and keeps its own end at 9:15;
            // timed events are not active.
            Assert.Equal(("Standup (Room 4) ", from, from.AddMinutes(5), false), (standup.DisplayName, standup.StartTime, standup.EndTime, standup.IsActive));
            var holiday = activities[1];
            // The all-day holiday fills the whole window, 9:10 to midnight, and is marked active.
            Assert.Equal(("Holiday", from, to, true), (holiday.DisplayName, holiday.StartTime, holiday.EndTime, holiday.IsActive));
        }

        [Fact]
        public void Day_view_reports_a_failing_timeline_and_still_loads_the_others()
        {
            // The server knows no calendar with this id, so it answers 404.
            var unknown = Host.SignedInTimeline("nosuch");
            var work = Host.SignedInTimeline("work");

            var callbacks = Program.LoadDayView(Host.Container, [unknown, work], December14, December14.AddDays(1));

            // The failing timeline still gets its callback, with no result and the error.
            Assert.Equal((unknown, null), (callbacks[0].Item1, callbacks[0].Item2));
            // GetBaseException unwraps any exception wrapped around the server's 404.
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<GoogleApiException>(callbacks[0].Item3.GetBaseException()).HttpStatusCode);
            // The failure does not stop the next timeline, whose calendar gives its 2 events.
            Assert.Equal((work, 2, null), (callbacks[1].Item1, callbacks[1].Item2.Activities.Length, callbacks[1].Item3));
        }

        [Fact]
        public async Task Sign_in_is_kept_per_timeline_key()
        {
            // Reads the same content folder that SignedInTimeline stored the sign-in into.
            var service = new GoogleCalendarService(Host.ContentDir);
            var signedIn = Host.SignedInTimeline("work");

            // The token source cancels after 10 seconds so a missing sign-in cannot hang the test.
            var credential = await service.GetCredentialsAsync(signedIn.TimelineKey, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);

            // The credential is stored under the timeline key as user id and carries the server's
            // token.
            Assert.Equal((signedIn.TimelineKey, CalendarServer.Token), (credential.UserId, credential.Token.AccessToken));
            // Another key has no sign-in of its own: it would have to ask, and here it is cancelled.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.GetCredentialsAsync("other", new CancellationToken(true)));
        }

        [Fact]
        public async Task Add_timeline_page_enables_sign_in_and_shows_each_failure_once()
        {
            // The factory's return value is cast to reach the page's own members.
            var page = (AddGoogleCalendarTimelineViewModel)Sources.AddTimelineViewModelFactories[SourceTypeName]();
            // A state with no EditedTimeline makes this the page for adding a timeline, unlike the
            // edit page below.
            page.State = new TimelineEditorWizardState();
            // Sign-in stays disabled until the view has loaded.
            Assert.False(page.AuthorizeCommand.CanExecute);

            page.OnViewLoaded(false);

            Assert.True(page.AuthorizeCommand.CanExecute);

            // This machine opens no browser, so the sign-in fails; the page must not ask again for the calendar list.
            var errorsShown = 0;
            // The header notification is taken as the end of the attempt, and the number of error
            // notifications seen by then becomes the result; TrySetResult keeps only the first.
            var finished = new TaskCompletionSource<int>();
            page.PropertyChanged += (_, e) =>
            {
                errorsShown += e.PropertyName == "ConnectionStatusErrorVisible" ? 1 : 0;
                if (e.PropertyName == "ConnectionStatusHeaderVisible")
                    finished.TrySetResult(errorsShown);
            };
            page.AuthorizeCommand.Execute(null);
            // Exactly one error is shown, and the 10-second wait keeps a stalled page from
            // blocking the run.
            Assert.Equal(1, await finished.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(page.ConnectionSuccessful);

            // An edited timeline whose stored sign-in the server no longer accepts shows the failed calendar list.
            var edited = Host.SignedInTimeline("work");
            // A fresh issue time and an hour of life make the replaced token look unexpired, so it
            // is sent as-is and the server refuses it; the true argument makes the data store use
            // the content folder as given.
            await new FileDataStore(Host.ContentDir, true).StoreAsync(edited.TimelineKey, new TokenResponse { AccessToken = "revoked", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow });
            var editPage = (AddGoogleCalendarTimelineViewModel)Sources.AddTimelineViewModelFactories[SourceTypeName]();
            // Setting EditedTimeline makes the page load that timeline's calendars with its stored
            // sign-in.
            editPage.State = new TimelineEditorWizardState { EditedTimeline = edited };
            var failed = new TaskCompletionSource();
            editPage.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "ConnectionStatusErrorVisible")
                    failed.TrySetResult();
            };
            editPage.OnViewLoaded(false);
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The page keeps the server's 401 as its Error.
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<GoogleApiException>(editPage.Error).HttpStatusCode);
        }
    }
}
