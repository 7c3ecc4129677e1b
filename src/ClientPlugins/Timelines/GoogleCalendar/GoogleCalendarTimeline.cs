/*
 * Extends the base timeline with two settings, a group colour and a list of calendars to show,
 * each stored in the inherited Properties bag under its own key.
 */
using System;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
		: Timeline(timelineType, typeName, genericTypeName, getDefaultDisplayName)
	{
		public int GroupColor
		{
			get => GetPropertyValueOrDefault<int>("GroupColor");
			set => Properties["GroupColor"] = value;
		}

		/// <summary>
		/// The getter and setter must use the same key string, or a stored list would not be read
		/// back.
		/// </summary>
		public string[] CalendarsToShow
		{
			get => GetPropertyValueOrDefault<string[]>("CalendarsToShow");
			set => Properties["CalendarsToShow"] = value;
		}
	}
}
