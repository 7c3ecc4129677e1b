/*
 * Turns Google Calendar events into timeline activities for one requested time range. GetEvents
 * fetches the event groups for the given timeline key, range and calendar ids. Each calendar
 * becomes one new group. Each of that calendar's events that passes the interval check becomes an
 * activity attached to that group, and its times are clipped to the range. The result is every
 * calendar's activities flattened into one array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService googleCalendarService;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            this.googleCalendarService = googleCalendarService;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// createGroup and createActivity are factories, called once per calendar and once per kept
        /// event. from and to also bound the activity times.
        /// </summary>
        public Activity[] GetEvents(
                string timelineKey,
                Func<Group> createGroup,
                Func<Activity> createActivity,
                string[] calendarIds,
                DateTime from,
                DateTime to)
        {
            return googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds)
                .Result
                .SelectMany(CreateActivities)
                .ToArray();

            // Runs once per calendar, so the day start shift is read from a fresh settings
            // snapshot for each group rather than once per call.
            IEnumerable<Activity> CreateActivities(CalendarEventGroup eventGroup)
            {
                var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

                // The single group object is captured by CreateActivity, so every activity from
                // this calendar shares it, and its SourceId feeds the activity ids.
                var group = createGroup();
                group.DisplayName = group.DisplayKey = eventGroup.Title;
                group.SourceId = eventGroup.Id;
                group.Color = eventGroup.Color;

                // All-day events are always kept. Other events are dropped if they start before
                // the shifted start day of from, or end after the shifted start day of to, with
                // event times converted from unshifted first.
                bool IsInInterval(CalendarEvent calendarEvent)
                {
                    if (calendarEvent.IsAllDay)
                        return true;

                    var start = calendarEvent.StartTime;
                    var fromDate = from.AsStartDate(dayStartShift);
                    if (fromDate > start.DateTime.FromUnshiftedDateTime()) return false;

                    var end = calendarEvent.EndTime;
                    var toDate = to.AsStartDate(dayStartShift);
                    if (toDate < end.DateTime.FromUnshiftedDateTime()) return false;

                    return true;
                }

                Activity CreateActivity(CalendarEvent calendarEvent)
                {
                    var result = createActivity();
                    // Example: group SourceId "cal1" and event Id "e7" give "cal1_e7".
                    result.SourceId = $"{group.SourceId}_{calendarEvent.Id}"; //These "exist" across all calendars, so we must include the calendar id;
                    // Example: Summary "Standup" with Location "Room 2" gives "Standup (Room 2) ",
                    // trailing space included; an empty or null location leaves just the summary.
                    result.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location}) ");
                    var description = calendarEvent.Description;
                    result.Group = group;
                    result.TooltipDescription = result.DisplayName.GetPluginTooltipDescription(description);
                    result.DetailsDescription = result.DisplayName.GetPluginDetailsDescription(description);
                    
                    // All-day events cover the whole requested range and are the only case where
                    // IsActive is set here.
                    if (calendarEvent.IsAllDay)
                    {
                        result.StartTime = from;
                        result.EndTime = to;
                        result.IsActive = true;
                    }
                    else
                    {
                        // Clips the event to the range: with from 09:00 and an event from 08:00 to
                        // 10:00, start becomes 09:00; with to 11:00, the end stays 10:00.
                        result.StartTime = from > calendarEvent.StartTime.DateTime
                            ? from
                            : calendarEvent.StartTime.DateTime;
                        result.EndTime = to < calendarEvent.EndTime.DateTime
                            ? to
                            : calendarEvent.EndTime.DateTime;
                    }

                    return result;
                }

                return eventGroup.CalendarEvents.Where(IsInInterval).Select(CreateActivity);
            }
        }
    }
}
