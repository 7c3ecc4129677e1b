/*
 * Wraps the Calendar API calls the plug-in makes: the calendar list, the calendar palette, and the
 * events of chosen calendars over a period. GetCalendarEventsAsync fetches each calendar's list
 * entry and every page of its events in turn. It turns each event into a CalendarEvent with times
 * in the machine's local zone. It turns each calendar into a CalendarEventGroup, coloured from the
 * palette the caller passes in, in the shape GetColorsAsync returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.GoogleCalendar
{
    /// <summary>The calls that the plugin makes to the calendar server.</summary>
    public static class GoogleApiService
    {
        /// <summary>
        /// A single request, so only the first page of entries the server returns comes back;
        /// following NextPageToken is left to the caller.
        /// </summary>
        public static Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            return service.CalendarList.List().ExecuteAsync();
        }

        /// <summary>
        /// Only the calendar part of the palette is kept, keyed by colour id;
        /// GetCalendarEventsAsync looks up each calendar's ColorId in it.
        /// </summary>
        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
        {
            return (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;
        }

        /// <summary>
        /// Calendars are fetched one after another, so groups come back in the order of
        /// calendarIds. An id the server rejects makes its request throw, and a ColorId missing
        /// from colors throws KeyNotFoundException; either ends the whole call with no groups
        /// returned.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            var groups = new List<CalendarEventGroup>();
            foreach (var calendarId in calendarIds)
            {
                var calendar = await service.CalendarList.Get(calendarId).ExecuteAsync().ConfigureAwait(false);
                var calendarEvents = new List<CalendarEvent>();
                var request = service.Events.List(calendarId);
                request.TimeMin = from;
                request.TimeMax = to;
                // Recurring events come expanded into their single occurrences.
                request.SingleEvents = true;
                // Each page's NextPageToken is put on the same request, and the null token of the
                // last page ends the loop.
                do
                {
                    var events = await request.ExecuteAsync().ConfigureAwait(false);
                    calendarEvents.AddRange(events.Items.Select(ToCalendarEvent));
                    request.PageToken = events.NextPageToken;
                }
                while (request.PageToken != null);

                // The palette's Background is a "#rrggbb" string, which ColorHelper turns into an
                // opaque ARGB int.
                groups.Add(new CalendarEventGroup
                {
                    Id = calendarId,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToArgb(colors[calendar.ColorId].Background),
                    CalendarEvents = calendarEvents.ToArray()
                });
            }

            return groups.ToArray();
        }

        /// <summary>
        /// An all-day event's Start carries Date and no date-time, and that is what sets IsAllDay.
        /// </summary>
        private static CalendarEvent ToCalendarEvent(Event item)
        {
            return new CalendarEvent
            {
                Id = item.Id,
                Summary = item.Summary,
                Location = item.Location,
                Description = item.Description,
                IsAllDay = item.Start.Date != null,
                StartTime = ToLocalTime(item.Start),
                EndTime = ToLocalTime(item.End)
            };
        }

        /// <summary>
        /// An all-day date has no offset and is read at midnight in the local zone. A date-time
        /// keeps its offset and is then moved to the local zone; for example, 10:00 at +02:00
        /// becomes 08:00 at +00:00 on a machine set to UTC.
        /// </summary>
        private static DateTimeOffset ToLocalTime(EventDateTime time)
        {
            return DateTimeOffset.Parse(time.Date ?? time.DateTimeRaw, CultureInfo.InvariantCulture).ToLocalTime();
        }
    }
}
