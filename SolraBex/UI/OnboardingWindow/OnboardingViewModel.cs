/*
 * Drives an onboarding session. Show records the state, picks the page for it and returns a task
 * that stays pending until the user advances or exits. Next asks the current page's OnNext and
 * completes that task with true once the page agrees; Exit completes it with whether the state is
 * Completed. The sync page's IsSyncEnabled is mirrored into the Sync flag of a local AppMode,
 * which SaveSettings writes back to customer settings together with the latest onboarding version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Commands;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [ExcludeFromCodeCoverage]
    public class OnboardingViewModel : ReactiveLiteObject
    {
        private OnboardingState _onboardingState;
        private readonly ICustomerSettings _customerSettings;
        private readonly CompositeDisposable _scope;
        private AppMode _appMode;
        /// <summary>
        /// Recreated by every Show, so Next and Exit only complete the task from the latest Show,
        /// and both do nothing before the first Show.
        /// </summary>
        private TaskCompletionSource<bool> _showTcs;
        private readonly IOnboardingInfo _onboardingInfo;
        /// <summary>
        /// Shared across instances; it always answers true, so Next on any state other than
        /// SetupSync finishes the session at once.
        /// </summary>
        private static readonly PlaceholderPage DefaultPage = new PlaceholderPage();

        public OnboardingViewModel(ICustomerSettings customerSettings, IOnboardingInfo onboardingInfo, SyncOnboardingPageViewModel syncPage)
        {
            _scope = new CompositeDisposable();
            _customerSettings = customerSettings ?? throw new System.ArgumentNullException(nameof(customerSettings));
            _onboardingInfo = onboardingInfo ?? throw new System.ArgumentNullException(nameof(onboardingInfo));
            SyncPage = syncPage ?? throw new System.ArgumentNullException(nameof(syncPage));
            CurrentPage = DefaultPage;

            // A working copy: changes stay local until SaveSettings.
            _appMode = _customerSettings.AppMode;

            ExitCommand = new DelegateCommand(Exit, x => true);
            NextCommand = new DelegateCommand(Next, x => true);

            // Each change to IsSyncEnabled flips the Sync flag; the subscription lives in _scope
            // and ends in Dispose.
            SyncPage.ObservableForPropertyValue(prop => prop.IsSyncEnabled).Subscribe(ToggleSyncMode).WithScope(_scope);
        }

        public OnboardingState OnboardingState
        {
            get => _onboardingState;
            set => this.RaiseAndSetIfChanged(ref _onboardingState, value);
        }
        public OnboardingPageViewModel CurrentPage { get; private set; }
        public SyncOnboardingPageViewModel SyncPage { get; }
        public AppMode AppMode
        {
            get => _appMode;
            set => this.RaiseAndSetIfChanged(ref _appMode, value);
        }
        public ICommand NextCommand { get; }
        public ICommand ExitCommand { get; }
        public StartupContext Context { get; set; }

        public Task<bool> Show(OnboardingState state)
        {
            _showTcs = new TaskCompletionSource<bool>();

            OnboardingState = state;
            CurrentPage = GetPage(state);
            // The page's answer is neither awaited nor checked.
            CurrentPage.OnSelected();            

            return _showTcs.Task ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.OnboardingWindow.OnboardingViewModel::Show(Amazon.CloudDrive.UI.OnboardingWindow.OnboardingState)' is null.");
        }

        public void SaveSettings()
        {
            _customerSettings.OnboardingVersion = _onboardingInfo.LatestOnboardingVersion;
            _customerSettings.AppMode = AppMode;
        }

        protected override void Dispose(bool disposing)
        {
            _scope?.Dispose();
            // The injected sync page is disposed together with this view model.
            SyncPage.Dispose();            

            base.Dispose(disposing);
        }

        private void ToggleSyncMode(bool enabled)
        {
            // Only the Sync bit is added or cleared; all other AppMode flags are kept.
            AppMode = enabled ? AppMode | AppMode.Sync : AppMode & ~AppMode.Sync;
        }

        private void Next(object parameter)
        {
            // A false answer leaves the Show task pending, so the session stays on the current
            // page.
            CurrentPage.OnNext().ContinueWith(t =>
            {
                if (t.Result)
                {
                    // TrySetResult means only the first Next or Exit sets the result; later
                    // attempts are ignored.
                    _showTcs?.TrySetResult(true);
                }
            });
        }

        private void Exit(object parameter)
        {
            // For example, exiting while the state is SetupSync completes the Show task with
            // false.
            _showTcs?.TrySetResult(OnboardingState == OnboardingState.Completed);
        }

        private OnboardingPageViewModel GetPage(OnboardingState onboardingState)
        {
            // Only SetupSync has a real page; every other state, including Completed, gets the
            // placeholder.
            switch (onboardingState)
            {
                case OnboardingState.SetupSync:
                    return SyncPage;
                default:
                    return DefaultPage;
            }
        }

        private class PlaceholderPage : OnboardingPageViewModel
        {
            public override Task<bool> OnNext() => Task.FromResult(true) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.OnboardingWindow.OnboardingViewModel/PlaceholderPage::OnNext()' is null.");
            public override Task<bool> OnSelected() => Task.FromResult(true) ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.OnboardingWindow.OnboardingViewModel/PlaceholderPage::OnSelected()' is null.");
        }
    }
}
