/*
 * Registers a Google Calendar timeline source with the host when the plugin is constructed. A
 * calendar service is created from the plugin content directory and registered. The constructor
 * also registers a timeline factory, timeline type, entity factory, day-view loader, activity
 * fetcher, add-timeline view model factory and source type, all keyed by the same source type
 * name.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Views.TimelineWizard;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.ObjectBuilding;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// This string keys every source and timeline registration below; the timeline type name
        /// has the same value.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(Oblatix.ManicTime.Shared.Ioc.IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            var googleCalendarService = new GoogleCalendarService(pluginContext.ContentDir);
            // Left null here; the factory lambda below captures this variable rather than its
            // value, so only timelines created after the assignment at the TimelineType
            // construction see a non-null type.
            TimelineType timelineType = null;

            timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(SourceTypeName,
                () => new GoogleCalendarTimeline(timelineType, SourceTypeName, TimelineTypeName, t => t.TimelineType.GetDefaultDisplayName()));

            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            var googleCalendarDayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            // The display name is a delegate, so the translation is looked up each time the name
            // is read, not fixed when the plugin loads.
            timelineType = new TimelineType(pluginContext.Spec, SourceTypeName, () => translator.GetTranslation(NameTranslationKey))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimeline(timelineType);
            serviceRegistry.RegisterInstance(googleCalendarService);

            timelineTypeRegistry.RegisterTimelineEntityFactory(SourceTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, googleCalendarDayViewLoader);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());

            // Passes the locator's GetInstance as a method group, so the view model is resolved
            // when the host calls the factory, not here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);

            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation("Source.Name.Google"), "/Resources/timelines/google.png")
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon32Path("/Resources/timelines/google_32.png")
                .WithGetDescription(() => translator.GetTranslation("Source.Description.Google")));
        }
    }
}
