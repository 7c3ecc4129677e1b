// Plays the host application's part: loads the calendar timeline plug-in, makes a timeline for each
// list of calendar ids, then shows their events through the plug-in's day view and activity list,
// read from the calendar server stand-in.
// Usage: Example <data file> <first day> <last day> <calendar ids of a timeline, comma separated>...
using System.Collections.Concurrent;
using CalendarServerStub;
using ClientPlugins.Timelines.GoogleCalendar;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Client.Views.TimelineWizard;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.ManicTime.Shared.Time;

public static class Program
{
    public static void Main(string[] args)
    {
        using var server = new CalendarServer(args[0]);
        Environment.SetEnvironmentVariable("CALENDAR_API_BASE_URI", server.BaseUri);
        var contentDir = Directory.CreateTempSubdirectory("calendar-timeline").FullName;
        var container = LoadPlugin(contentDir);
        var timelines = args.Skip(3).Select(ids => CreateTimeline(container, ids.Split(','))).ToArray();
        CalendarServer.SignIn(contentDir, timelines.Select(t => t.TimelineKey).ToArray());
        var firstDay = DayNumber(DateTime.Parse(args[1]));
        var lastDay = DayNumber(DateTime.Parse(args[2]));
        var dayStartShift = (TimeSpan)container.GetInstance<GlobalAppSettings>().GetSnapshot().GetDayStartShift();

        Console.WriteLine("Day view");
        foreach (var (timeline, result, error) in LoadDayView(container, timelines, firstDay.AsStartDateTime(dayStartShift), lastDay.AsEndDateTime(dayStartShift)))
        {
            Console.WriteLine($"Timeline {string.Join(",", timeline.CalendarsToShow)}");
            if (error != null)
                Console.WriteLine($"  error: {error.GetBaseException().Message}");
            else
                result.Activities.ToList().ForEach(Print);
        }

        Console.WriteLine("Activity list");
        var activityFetcher = container.GetInstance<SourceTypeRegistry>().ActivityFetchers[GoogleCalendarLoaderPlugin.SourceTypeName];
        foreach (var timeline in timelines)
        {
            Console.WriteLine($"Timeline {string.Join(",", timeline.CalendarsToShow)}");
            try
            {
                activityFetcher.Enumerate(timeline, firstDay, lastDay, null, default).ToList().ForEach(Print);
            }
            catch (Exception e)
            {
                Console.WriteLine($"  error: {e.GetBaseException().Message}");
            }
        }
    }

    /// <summary>
    /// Fills the host's container through the plug-in's service configurator, then constructs the
    /// plug-in as the host does.
    /// </summary>
    public static ServiceContainer LoadPlugin(string contentDir)
    {
        var pluginContext = new PluginContext(contentDir, "calendar timeline plug-in");
        var timelineTypeRegistry = new TimelineTypeRegistry();
        var services = new ServiceCollection()
            .AddSingleton(pluginContext)
            .AddSingleton<ITranslator>(Translation.Current)
            .AddSingleton(new GlobalAppSettings())
            .AddSingleton(timelineTypeRegistry)
            .AddSingleton<ITimelineTypeRegistry>(timelineTypeRegistry)
            .AddSingleton<ITimelineFactory>(timelineTypeRegistry)
            .AddSingleton<ITimelineEntityFactory>(timelineTypeRegistry)
            .AddSingleton<SourceTypeRegistry>()
            .AddSingleton<ISourceTypeRegistry>(s => s.GetRequiredService<SourceTypeRegistry>());
        new GoogleCalendarPluginServiceConfigurator(pluginContext).ConfigureServices(services);
        var container = new ServiceContainer(services);
        container.Build<GoogleCalendarLoaderPlugin>();
        return container;
    }

    /// <summary>Makes a timeline through the factory the plug-in registered, as its wizard page does.</summary>
    public static GoogleCalendarTimeline CreateTimeline(ServiceContainer container, string[] calendarIds)
    {
        var timeline = (GoogleCalendarTimeline)container.GetInstance<ITimelineFactory>().Create(GoogleCalendarLoaderPlugin.SourceTypeName, string.Empty);
        timeline.TimelineKey = Guid.NewGuid().ToString();
        timeline.CalendarsToShow = calendarIds;
        return timeline;
    }

    /// <summary>Each callback of the plug-in's day view loader, in the order they come.</summary>
    public static List<(GoogleCalendarTimeline, DayViewLoadResult, Exception)> LoadDayView(
        ServiceContainer container, GoogleCalendarTimeline[] timelines, DateTime from, DateTime to)
    {
        var callbacks = new BlockingCollection<(GoogleCalendarTimeline, DayViewLoadResult, Exception)>();
        container.GetInstance<SourceTypeRegistry>().DayViewLoaders[GoogleCalendarLoaderPlugin.SourceTypeName].BeginLoad(
            timelines.ToDictionary(t => (Timeline)t, t => (object)null), from, to,
            (results, error) => results.ToList().ForEach(r => callbacks.Add(((GoogleCalendarTimeline)r.Key, r.Value, error))));
        return timelines.Select(_ => callbacks.Take()).ToList();
    }

    /// <summary>The host's day number of a date: the days since 0001-01-01.</summary>
    public static int DayNumber(DateTime date)
    {
        return (int)(date.Ticks / TimeSpan.TicksPerDay);
    }

    private static void Print(Activity activity)
    {
        Console.WriteLine($"  {activity.Group.DisplayName} #{activity.Group.Color:X8} {activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm}" +
            $"{(activity.IsActive ? " active" : "")} {activity.DisplayName}");
    }
}
