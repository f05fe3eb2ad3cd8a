/*
 * Provides the base for a transfer row in the status popup. It watches six counters on the global
 * transfer state's Stats, and on every change it recomputes the call-to-action and the status icon
 * and text. Those properties raise change notifications for bindings. Subclasses supply the target
 * tab, the icons, the texts and the action. OpenTabCommand publishes an intent that opens the
 * drive window on that tab. ActionCommand runs the subclass action on a thread-pool thread, and a
 * flag keeps the command from executing again while one run is still in progress.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public abstract class TransferStateRowViewModel<TGlobalState>
        : ReactiveLiteObject where TGlobalState : IGlobalTransferState
    {
        #region Fields

        /// <summary>
        /// These icons are shared by every subclass; only TransferringIcon varies per subclass.
        /// </summary>
        protected static readonly ImageType ErroredIcon = ImageType.Error;
        protected static readonly ImageType CompletedIcon = ImageType.CompleteGreen;

        /// <summary>
        /// True while ExecuteAction is awaiting the action; CanExecuteAction reads it.
        /// </summary>
        private bool _isActionExecuting;

        private CallToAction _actionType;
        private ImageType _statusIcon;
        private string _statusText;
        private CompositeDisposable _scope;

        #endregion

        #region Abstract Properties

        protected abstract Screen TabType { get; }
        protected abstract void Action();
        protected abstract ImageType TransferringIcon { get; }
        protected abstract string TransferringText { get; }
        protected abstract string CompletedText { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor computes the initial values itself instead of waiting for a counter
        /// change. The overrides it calls run before the derived constructor body, so they must not
        /// rely on state that the derived constructor sets.
        /// </summary>
        protected TransferStateRowViewModel(TGlobalState globalState, IEventService eventService)
        {
            _scope = new CompositeDisposable();
            GlobalState = globalState;
            EventService = eventService;
            OpenTabCommand = new DelegateCommand(OpenTab);
            ActionCommand = new DelegateCommand(ExecuteAction, CanExecuteAction);

            // Subscribing before the initial refresh means no counter change between the two steps
            // is lost.
            WireObservables();

            RefreshAction();
            RefreshStatusIconAndText();
        }

        #endregion

        #region Properties

        public ICommand OpenTabCommand { get; }
        public ICommand ActionCommand { get; }

        public TGlobalState GlobalState { get; }
        protected IEventService EventService { get; }

        public CallToAction ActionType
        {
            get { return _actionType; }
            private set { this.RaiseAndSetIfChanged(ref _actionType, value); }
        }

        public ImageType StatusIcon
        {
            get { return _statusIcon; }
            protected set { this.RaiseAndSetIfChanged(ref _statusIcon, value); }
        }

        public string StatusText
        {
            get { return _statusText; }
            protected set { this.RaiseAndSetIfChanged(ref _statusText, value); }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Nulling _scope makes any later call skip the subscription teardown; the subscription is
        /// released whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _scope?.Dispose();
            _scope = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Virtual Properties

        /// <summary>
        /// Subclasses override this to open the tab pre-filtered; the default opens it with the All
        /// filter.
        /// </summary>
        protected virtual TransferItemFilter TabFilter => TransferItemFilter.All;

        #endregion

        #region Virtual methods

        protected virtual CallToAction GetActionType()
        {
            // The rule is: offer a retry only when something failed and nothing is still running
            // or queued. For example, Failed 2, InProgress 0, Queued 0 gives RetryErrored, while
            // Failed 2 with Queued 1 gives None.
            if (GlobalState.Stats.FailedCount > 0 && (GlobalState.Stats.InProgressCount + GlobalState.Stats.QueuedCount) == 0) return CallToAction.RetryErrored;
            return CallToAction.None;
        }

        /// <summary>
        /// Sets the properties, so each change raises property-changed notification and bindings
        /// see later updates made here. States that
        /// match no branch leave the values as they were.
        /// </summary>
        protected virtual void UpdateStatusIconAndText()
        {
            var state = GlobalState;

            if (state.Completed() && state.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
            }
            else if (state.Completed() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
            }
            else if (state.Pending())
            {
                StatusIcon = TransferringIcon;
                StatusText = TransferringText;
            }
        }

        #endregion

        #region General Private Methods

        private void RefreshAction()
        {
            ActionType = GetActionType();
        }

        private void RefreshStatusIconAndText()
        {
            UpdateStatusIconAndText();
        }

        #endregion

        #region Private Command Methods

        private void OpenTab(object parameter)
        {
            EventService.Publish(new ShowDriveWindowIntent(TabType, DriveWindowLaunchSource.FromStatusPopup, TabFilter));
        }

        /// <summary>
        /// This rule returns false only while a previous run of the action has not finished.
        /// </summary>
        private bool CanExecuteAction(object arg)
        {
            return !_isActionExecuting;
        }

        private async void ExecuteAction(object obj)
        {
            _isActionExecuting = true;
            // ConfigureAwait(true) resumes on the captured context, so the flag is reset there
            // rather than on the thread-pool thread.
            await System.Threading.Tasks.Task.Run(() =>
            {
                Action();
            }).ConfigureAwait(continueOnCapturedContext: true);
            _isActionExecuting = false;
        }

        #endregion

        #region Event Wiring

        /// <summary>
        /// Any change in any of the six counters triggers a status refresh. ActionType is refreshed
        /// here as well.
        /// </summary>
        private void WireObservables()
        {
            // Each counter stream is reduced to Unit so that all six can be merged into one
            // trigger. The subscription lives in _scope and ends when the object is disposed.
            GlobalState.Stats
                .ObservableForPropertyValue(s => s.CanceledCount).ToUnit()
                .Merge(GlobalState.Stats.ObservableForPropertyValue(s => s.InProgressCount).ToUnit())
                .Merge(GlobalState.Stats.ObservableForPropertyValue(s => s.QueuedCount).ToUnit())
                .Merge(GlobalState.Stats.ObservableForPropertyValue(s => s.FailedCount).ToUnit())
                .Merge(GlobalState.Stats.ObservableForPropertyValue(s => s.SuspendedCount).ToUnit())
                .Merge(GlobalState.Stats.ObservableForPropertyValue(s => s.CompletedCount).ToUnit())
                .Subscribe(_ => { RefreshAction(); UpdateStatusIconAndText(); })
                .WithScope(_scope);
        }

        #endregion
    }
}
