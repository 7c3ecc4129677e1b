/*
 * Registers the Google Calendar services with the dependency injection container, each as a
 * singleton, so one instance is shared by everything that resolves it.
 */
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // The calendar service is built right away from the plugin's content directory,
            // because the container cannot supply that path itself.
            services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
            // The container builds these three on first request and fills their constructor
            // dependencies from the same collection.
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddSingleton<GoogleCalendarImporter>();
        }
    }
}
