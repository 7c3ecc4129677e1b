// Stands in for the host application: its helpers, translations and help topics.
using System.Globalization;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }
    }

    public static class ColorHelper
    {
        /// <summary>An opaque ARGB int from "#rrggbb".</summary>
        public static int ToArgb(string color)
        {
            return unchecked((int)0xFF000000) | int.Parse(color.TrimStart('#'), NumberStyles.HexNumber);
        }
    }
}

namespace Oblatix.ManicTime.Shared.Reporting.ActivityReport
{
    public static class PluginDescriptionExtensions
    {
        /// <summary>The name, then the description when there is one.</summary>
        public static string GetPluginTooltipDescription(this string name, string description)
        {
            return string.IsNullOrEmpty(description) ? name : name + Environment.NewLine + description;
        }

        public static string GetPluginDetailsDescription(this string name, string description)
        {
            return name.GetPluginTooltipDescription(description);
        }
    }
}

namespace Oblatix.ManicTime.Common.Core
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Oblatix.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public static class TranslationKeys
    {
        public const string BtnAddGoogleTimeline = nameof(BtnAddGoogleTimeline);
        public const string Timeline_DefaultTitle = nameof(Timeline_DefaultTitle);
        public const string Settings_Empty = nameof(Settings_Empty);
    }

    public static class WebTopics
    {
        public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
        public const string AuthenticationIssues = nameof(AuthenticationIssues);
    }
}

namespace Oblatix.ManicTime.Common.Localization
{
    /// <summary>Has no translations: every key is given back as it is.</summary>
    public class Translation : ITranslator
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;

        public string GetTranslation(string key)
        {
            return this[key];
        }
    }
}
