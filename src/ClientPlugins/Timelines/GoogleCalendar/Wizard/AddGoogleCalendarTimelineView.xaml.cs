/*
 * Code-behind for the wizard view that adds this timeline; its layout is declared in the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ClientPlugins.Timelines.GoogleCalendar;
using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	/// <summary>
	///     Interaction logic for AddGoogleCalendarTimelineView.xaml
	/// </summary>
	public partial class AddGoogleCalendarTimelineView
	{
		public AddGoogleCalendarTimelineView()
		{
			// Builds the controls declared in the XAML; without it the view would show nothing.
			InitializeComponent();
		}
	}
}
