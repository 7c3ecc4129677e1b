/*
 * Reads a user's Google calendars with read-only OAuth access, keeping saved tokens in a file
 * store keyed by timeline. Each public call authorizes through GetCredentialsAsync, builds a fresh
 * CalendarService, uses it for one request through GoogleApiService and then disposes it. Event
 * queries first load the account's color palette into CalendarColors, which later queries reuse.
 * The calendar list is turned into unchecked list items with WPF brushes.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Google.Apis.Calendar.v3.CalendarService;
using Google.Apis.Calendar.v3.Data;
using CalendarEventGroup = ManicTime.GoogleCalendar.CalendarEventGroup;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ManicTime.GoogleCalendar;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Token store. With the second argument true, keyPath is used as the full folder path
        /// rather than a folder under the user's application data.
        /// </summary>
        FileDataStore store;

        string clientSecret;
        string clientId;

        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            clientSecret = Properties.Resources.t6;
            clientId = Properties.Resources.t7;

            store = new FileDataStore(keyPath, true);
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            ClientSecrets secrets = new ClientSecrets
            {
                ClientId = this.clientId,
                ClientSecret = this.clientSecret
            };

            var scopes = new string[] { Scope.CalendarReadonly };

            try
            {
                // timelineKey is the user key in the store, so each timeline keeps its own saved
                // token. A key with no saved token starts the browser consent flow.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, store).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // The original ArgumentException is not attached, so the caller sees only the
                // resource message.
                throw new Exception(Properties.Resources.t8);
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors are fetched only while this is null. Setting the property back to null makes
            // the next query fetch them again.
            if (this.CalendarColors == null)
            {
                // This opens its own CalendarService, so the first query authorizes twice: once
                // here and once for the events.
                await this.FillCalendarColorsAsync(timelineKey);
            }

            using var calendarService = await this.GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            return await GoogleApiService.GetCalendarEventsAsync(calendarService, from, to, calendarIds, this.CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var calendarService = await this.GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            var result = await GoogleApiService.GetCalendarListAsync(calendarService);

            // Every entry starts unchecked, so any selection is left to the caller.
            return result.Items.Select(a => ConvertToListItem(a)).ToArray();
        }

        async Task FillCalendarColorsAsync(string timelineKey)
        {
            using var calendarService = await this.GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);

            this.CalendarColors = await GoogleApiService.GetColorsAsync(calendarService);
        }

        async Task<CalendarService> GetCalendarServiceAsync(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            return new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = Properties.Resources.t9,
                BaseUri = Environment.GetEnvironmentVariable("CALENDAR_API_BASE_URI"),
            });
        }

        private System.Windows.Media.Color ConvertColor(int argb)
        {
            // The int is packed as AARRGGBB. For example, 0xFF336699 gives A 255, R 0x33, G 0x66
            // and B 0x99, which are copied channel by channel into the WPF color.
            var color = Color.FromArgb(argb);

            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem ConvertToListItem(CalendarListEntry entry)
        {
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = entry.Summary,
                Id = entry.Id,
                Description = entry.Description,
                BackgroundColor = new System.Windows.Media.SolidColorBrush(this.ConvertColor(ColorHelper.ToArgb(entry.BackgroundColor)))
            };
        }
    }
}
