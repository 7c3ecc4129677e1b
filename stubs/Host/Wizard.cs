// Stands in for the host application: the wizard in which a plug-in's page adds or edits a timeline.
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Oblatix.ManicTime.Plugins.Timelines;

namespace Oblatix.ManicTime.Client.Main.Views
{
    public class ViewControl : UserControl
    {
    }
}

namespace Oblatix.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Cancel
    }

    public static class ViewHelper
    {
        public static void ShowError(object windowHost, Exception error)
        {
            Console.Error.WriteLine(error?.Message);
        }
    }

    /// <summary>An <see cref="ICommand"/> that runs an action while <see cref="CanExecute"/> is set.</summary>
    public class DelegateCommand(Action execute) : ICommand
    {
        private bool canExecute;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute
        {
            get => this.canExecute;
            set
            {
                this.canExecute = value;
                this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object parameter) => this.CanExecute;

        public void Execute(object parameter)
        {
            execute();
        }
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }

        public List<Timeline> AddedTimelines { get; } = new();

        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline)
        {
            this.AddedTimelines.Add(timeline);
        }

        public void UpdateTimeline(Timeline timeline)
        {
            this.UpdatedTimelines.Add(timeline);
        }
    }

    /// <summary>One page of the host's wizard.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<MessageButtons> CloseRequested;

        public TState State { get; set; }

        public string Name { get; set; }

        public string HelpTopic { get; set; }

        public bool IsRefreshing { get; set; }

        public bool ShowCancelButton { get; set; }

        public object WindowHost { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected abstract void OnCancel();

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnCloseRequested(MessageButtons buttons)
        {
            this.CloseRequested?.Invoke(buttons);
        }
    }
}
