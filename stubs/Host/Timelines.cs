// Stands in for the host application: its timelines, activities and the registries that a plug-in
// fills, keyed by source type name for the host to use.
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.ManicTimeGrammar;

namespace Oblatix.ManicTime.Plugins.Timelines
{
    public class TimelineType(object spec, string name, Func<string> getName)
    {
        public object Spec => spec;

        public string Name => name;

        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            this.AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName()
        {
            return getName();
        }
    }

    public class Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
    {
        private string displayName;

        public TimelineType TimelineType => timelineType;

        public string TypeName => typeName;

        public string GenericTypeName => genericTypeName;

        public string TimelineKey { get; set; }

        public string DisplayName
        {
            get => this.displayName ?? getDefaultDisplayName(this);
            set => this.displayName = value;
        }

        public string SourceTypeName { get; set; }

        public string SourceAddress { get; set; }

        public TimeSpan UpdateInterval { get; set; }

        public Dictionary<string, object> Properties { get; } = new();

        public T GetPropertyValueOrDefault<T>(string name)
        {
            return this.Properties.TryGetValue(name, out var value) ? (T)value : default;
        }
    }

    public interface ITimelineFactory
    {
        Timeline Create(string sourceTypeName, string sourceAddress);
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Oblatix.ManicTime.Plugins
{
    public class SourceType(string name, Func<string> getName, string iconPath)
    {
        public string Name => name;

        public Func<string> GetName => getName;

        public string IconPath => iconPath;

        public string HelpTopic { get; private set; }

        public string Icon32Path { get; private set; }

        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            this.HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            this.Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            this.GetDescription = getDescription;
            return this;
        }
    }
}

namespace Oblatix.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string DisplayName { get; set; }

        public string DisplayKey { get; set; }

        public string SourceId { get; set; }

        public int Color { get; set; }
    }
}

namespace Oblatix.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }

        public string DisplayName { get; set; }

        public Group Group { get; set; }

        public string TooltipDescription { get; set; }

        public string DetailsDescription { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsActive { get; set; }
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Oblatix.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Oblatix.ManicTime.Shared.ManicTimeGrammar
{
    /// <summary>How the host shows the nodes of a listing; a plug-in only hands it on.</summary>
    public enum DefaultNodeBehavior
    {
    }
}

namespace Oblatix.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Oblatix.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
    {
        public Activity[] Activities => activities;

        public Folder[] Folders => folders;

        public object Timestamp => timestamp;
    }
}

namespace Oblatix.ManicTime.Client.Views.TimelineWizard
{
    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);

        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);

        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory);

        void RegisterSourceType(SourceType sourceType);
    }

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();

        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public Dictionary<string, SourceType> SourceTypes { get; } = new();

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader)
        {
            this.DayViewLoaders[sourceTypeName] = loader;
        }

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher)
        {
            this.ActivityFetchers[sourceTypeName] = fetcher;
        }

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory)
        {
            this.AddTimelineViewModelFactories[sourceTypeName] = factory;
        }

        public void RegisterSourceType(SourceType sourceType)
        {
            this.SourceTypes[sourceType.Name] = sourceType;
        }
    }
}

namespace Oblatix.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory<T>(string sourceTypeName, Func<T> factory) where T : Timeline;

        void RegisterTimeline(TimelineType timelineType);

        void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity);
    }

    /// <summary>Makes timelines and their activities through what the plug-ins registered.</summary>
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();

        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();

        public Dictionary<string, Func<Activity>> ActivityFactories { get; } = new();

        public void RegisterTimelineFactory<T>(string sourceTypeName, Func<T> factory) where T : Timeline
        {
            this.TimelineFactories[sourceTypeName] = factory;
        }

        public void RegisterTimeline(TimelineType timelineType)
        {
            this.TimelineTypes[timelineType.Name] = timelineType;
        }

        public void RegisterTimelineEntityFactory(string timelineTypeName, Func<Activity> createActivity)
        {
            this.ActivityFactories[timelineTypeName] = createActivity;
        }

        public Timeline Create(string sourceTypeName, string sourceAddress)
        {
            var timeline = this.TimelineFactories[sourceTypeName]();
            timeline.SourceAddress = sourceAddress;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class
        {
            return typeof(T) == typeof(Activity)
                ? (T)(object)this.ActivityFactories[timeline.TypeName]()
                : Activator.CreateInstance<T>();
        }
    }
}
