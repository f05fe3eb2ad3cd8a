/*
 * Gives backup-status views a shared set of bindable status properties that derived classes fill
 * in from a transfer state. The constructor subscribes to the state's State property and routes
 * each change into the abstract OnStateChanged. Implementations respond by calling Update,
 * TogglePauseButton and EnableMenuItem, which are the only way to reach the private setters. Each
 * setter raises a change notification only when the value differs, and disposing drops the
 * subscription.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public abstract class BackupItemStatusViewModel : ReactiveLiteObject
    {
        private string _statusText;
        private string _statusSubText;
        private BackupStatusAlertLevel _statusAlertLevel;
        private bool _pauseButtonVisible;
        private bool _scanAndUploadNowItemEnabled;

        /// <summary>
        /// Held so that Dispose can stop the OnStateChanged calls once the view model is torn down.
        /// </summary>
        private readonly IDisposable _stateChangeSubscriptions;

        protected BackupItemStatusViewModel([NotNull] IBackupTransferState state, [NotNull] IAppStatus appStatus)
        {
            WorkersStateMachine = appStatus.WorkersStateMachine;
            // OnStateChanged runs once at subscription with the current State and again on each
            // later change.
            _stateChangeSubscriptions = state.ObservableForPropertyValue(x => x.State)
                .Subscribe(newState =>
                {
                    OnStateChanged(state);
                });
        }

        /// <summary>
        /// The first call comes from the base constructor, so an override runs before the derived
        /// constructor body and must not rely on fields that body sets.
        /// </summary>
        protected abstract void OnStateChanged(IBackupTransferState state);

        [ExcludeFromCodeCoverage]
        protected void Update(string statusText, [CanBeNull] string statusSubText = null, BackupStatusAlertLevel alertLevel = BackupStatusAlertLevel.Normal)
        {
            // Status text is uppercased with the invariant culture, so a null statusText throws
            // here; the sub-text is stored as given and may be null.
            StatusText = statusText.ToUpperInvariant();
            StatusSubText = statusSubText;
            StatusAlertLevel = alertLevel;
        }

        protected void TogglePauseButton(bool visible)
        {
            PauseButtonVisible = visible;
        }

        protected void EnableMenuItem(bool enabled)
        {
            ScanAndUploadNowItemEnabled = enabled;
        }

        public string StatusText
        {
            get => _statusText;
            private set => RaiseAndSetIfChanged(ref _statusText, value);
        }

        [CanBeNull]
        public string StatusSubText
        {
            get => _statusSubText;
            private set => RaiseAndSetIfChanged(ref _statusSubText, value);
        }

        public BackupStatusAlertLevel StatusAlertLevel
        {
            get => _statusAlertLevel;
            private set => RaiseAndSetIfChanged(ref _statusAlertLevel, value);
        }

        public bool PauseButtonVisible
        {
            get => _pauseButtonVisible;
            private set => RaiseAndSetIfChanged(ref _pauseButtonVisible, value);
        }

        public bool ScanAndUploadNowItemEnabled
        {
            get => _scanAndUploadNowItemEnabled;
            private set => RaiseAndSetIfChanged(ref _scanAndUploadNowItemEnabled, value);
        }

        public IWorkersStateMachine WorkersStateMachine { get; }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            // The subscription is released only on an explicit dispose.
            if (disposing)
            {
                _stateChangeSubscriptions?.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}
