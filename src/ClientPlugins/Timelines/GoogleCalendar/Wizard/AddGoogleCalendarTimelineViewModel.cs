/*
 * Drives a single-page wizard that adds or edits a Google Calendar timeline. For a new timeline
 * the authorize command fetches an OAuth credential under a random per-page key and then loads the
 * calendar list. For an existing timeline the list is loaded on view load under the timeline's
 * stored key, with its saved calendars pre-checked. Moving next saves the timeline on the UI
 * dispatcher and needs at least one checked calendar. The credential, cancellation source and
 * calendar list are shared state between these steps.
 */
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private const int DefaultUpdateIntervalMinutes = 60;

        /// <summary>
        /// Generated once per page instance. For a new timeline the same string keys the credential
        /// request and the list request, and is stored as TimelineKey, the key used for existing
        /// timelines.
        /// </summary>
        private readonly string googleCredentialUserKey = Guid.NewGuid().ToString();

        private readonly ITimelineFactory timelineFactory;

        private readonly GoogleCalendarService googleCalendarService;

        /// <summary>
        /// Null until authorization returns a credential, and reset to null when it fails; a new
        /// timeline cannot be saved while it is null.
        /// </summary>
        private UserCredential credential;

        /// <summary>
        /// Non-null only while an authorization request is running, which is how OnCancel knows
        /// there is something to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand AuthorizeCommand { get; private set; }

        private string title;
        public string Title
        {
            get => title;
            set 
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set 
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;
                // Change notifications go out under these two names, not under this property's own
                // name.
                OnPropertyChanged("ConnectionStatusHeaderVisible");
                OnPropertyChanged("ConnectionStatusErrorVisible");
            }
        }

        private Exception error;
        public Exception Error 
        {
            get => error;
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged("ConnectionStatusErrorVisible");
                // Any change, including back to null, is passed to ViewHelper.ShowError.
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        private GoogleCalendarListItem[] calendarList;
        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        private bool calendarListVisible;
        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set 
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        private string connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic; 
            set 
            {
                if (connectionErrorHelpTopic == value)
                    return;

                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // False only for a new timeline that has no credential yet; editing an existing
                // timeline without an error gives true.
                if (State.EditedTimeline == null && credential == null)
                    return false;

                return Error == null;
            }
        }

        public AddGoogleCalendarTimelineViewModel(
            ITimelineFactory timelineFactory,
            GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current[TranslationKeys.BtnAddGoogleTimeline];
            Title = Translation.Current[TranslationKeys.BtnAddGoogleTimeline];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OpenAuthorizationPage);
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        /// <summary>
        /// Any exception from loading the list is stored in Error rather than thrown, because
        /// nothing can catch it from an async void method.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            bool isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                Title = !string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? State.EditedTimeline.DisplayName
                    : Translation.Current[TranslationKeys.Timeline_DefaultTitle];

                try
                {
                    await WaitForGoogleCalendarList();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            // Runs after the list load finishes, so the authorize command is only enabled for a
            // new timeline.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        private async void OpenAuthorizationPage()
        {
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;

                // A fresh source is made for each attempt; the finally block clears it so a later
                // cancel does nothing.
                cancellationTokenSource = new CancellationTokenSource();
                // If this throws, the field is not assigned, so a cancelled attempt keeps the
                // earlier credential.
                await GetGoogleCredentials(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                credential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                cancellationTokenSource = null;
            }

            try
            {
                // Without a credential the list would authorize again and reopen the sign-in.
                if (credential != null)
                    await WaitForGoogleCalendarList();
            }
            catch (Exception ex)
            {
                Error = ex;
            }

            // IsLastPage is always true; the notification makes bindings read it again after
            // authorization.
            OnPropertyChanged(nameof(IsLastPage));
            ConnectionStatusVisible = true;
        }

        private async Task<bool> GetGoogleCredentials(CancellationToken cancellationToken)
        {
            // The credential is kept in the field and checked by the caller, not through the
            // returned flag.
            credential = await googleCalendarService.GetCredentialsAsync(googleCredentialUserKey, cancellationToken);
            return credential != null;
        }

        private async Task WaitForGoogleCalendarList()
        {
            GoogleCalendarListItem[] list;
            // The cast throws if the edited timeline is some other type; null means a new
            // timeline.
            GoogleCalendarTimeline timeline = (GoogleCalendarTimeline)State.EditedTimeline;
            if (timeline == null)
                list = await googleCalendarService.GetCalendarList(googleCredentialUserKey);
            else
                list = await googleCalendarService.GetCalendarList(timeline.TimelineKey);

            CalendarList = list;

            // Only when editing: items whose Id is in the saved CalendarsToShow start checked.
            if (timeline?.CalendarsToShow != null)
                CalendarList.Each(u =>
                {
                    if (timeline.CalendarsToShow.Contains(u.Id))
                        u.IsChecked = true;
                });

            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // SaveTimelineOnDispatcher starts on a pool thread, which then runs SaveTimeline on
            // the UI dispatcher, so the awaiting UI thread stays free while the save is marshalled
            // back to it.
            return await Task.Factory.StartNew(SaveTimelineOnDispatcher);
        }

        private bool SaveTimeline()
        {
            // Hidden before validation and shown again only when the save fails on an empty
            // selection.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline timeline;
            if (State.EditedTimeline == null)
            {
                // Without a credential a new timeline cannot be built, so this returns false and
                // shows no message.
                if (credential == null)
                    return false;

                // Created as an empty timeline of this plugin's source type; source and key are
                // then filled in here.
                timeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarLoaderPlugin.SourceTypeName, String.Empty);
                timeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
                timeline.SourceAddress = "";
                timeline.TimelineKey = googleCredentialUserKey;
            }
            else
                timeline = (GoogleCalendarTimeline)State.EditedTimeline;

            // An empty title falls back to the default timeline title.
            timeline.DisplayName = !String.IsNullOrEmpty(Title) ? Title : Translation.Current[TranslationKeys.Timeline_DefaultTitle];
            // Reset to 60 minutes on every save, including edits.
            timeline.UpdateInterval = TimeSpan.FromMinutes(DefaultUpdateIntervalMinutes);

            // A null list counts as empty. For example, with calendars A checked, B unchecked and
            // C checked, A and C are kept in list order.
            var selectedCalendars = (CalendarList ?? new GoogleCalendarListItem[0]).Where(u => u.IsChecked).ToArray();
            // At least one calendar must be checked, and none is when the list failed to load.
            // Otherwise the error is shown and the page stays open.
            if (!selectedCalendars.Any())
            {
                Error = new ArgumentException(Translation.Current[TranslationKeys.Settings_Empty]);
                ConnectionStatusVisible = true;
                return false;
            }
            timeline.CalendarsToShow = selectedCalendars.Select(u => u.Id).ToArray();

            // The same choice as above: add when nothing was being edited, otherwise update in
            // place.
            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // There is no further page, so this page ends the wizard.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Acts only while authorization is pending; at other times cancel does nothing here.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();

                // Closes the wizard with Cancel, while the awaiting authorization ends with
                // OperationCanceledException.
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool SaveTimelineOnDispatcher()
        {
            // Invoke blocks this pool thread until the save finishes on the UI thread and then
            // returns its result.
            return Application.Current.Dispatcher.Invoke(SaveTimelineOnDispatcherInner);
        }

        private bool SaveTimelineOnDispatcherInner()
        {
            return SaveTimeline();
        }
    }
}
